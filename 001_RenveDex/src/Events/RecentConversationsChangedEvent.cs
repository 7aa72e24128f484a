using System.Collections.Generic;
using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// The list of recent conversations changed.
    /// </summary>
    public class RecentConversationsChangedEvent : EvmevoBaseEvent
    {
        public List<TextConversation> Conversations { get; set; }
    }
}
