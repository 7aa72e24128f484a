using System.Collections.Generic;
using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Runs a search from the search box; SearchItem is a contact, a room, a recent search or the text.
    /// </summary>
    public class MessageSearchEvent : EvmevoBaseEvent
    {
        public object SearchItem { get; set; }
        public string SearchingContent { get; set; }
        public List<MatchedItem> TransferMatchedItemList { get; set; }
    }
}
