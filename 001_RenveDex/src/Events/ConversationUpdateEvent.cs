using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// A conversation was updated on the chat service.
    /// </summary>
    public class ConversationUpdateEvent : EvmevoBaseEvent
    {
        public TextConversation Conversation { get; set; }
    }
}
