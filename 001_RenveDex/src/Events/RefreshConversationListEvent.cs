using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Moves a conversation up in the list, selecting it if asked.
    /// </summary>
    public class RefreshConversationListEvent : EvmevoBaseEvent
    {
        public TextConversation Conversation { get; set; }
        public bool RequiresSelection { get; set; }
    }
}
