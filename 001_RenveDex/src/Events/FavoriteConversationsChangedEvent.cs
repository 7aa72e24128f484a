using System.Collections.Generic;
using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// The list of favourite conversations changed.
    /// </summary>
    public class FavoriteConversationsChangedEvent : EvmevoBaseEvent
    {
        public List<TextConversation> Conversations { get; set; }
    }
}
