using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// A conversation message arrived (new or edited).
    /// </summary>
    public class IncomingChatEvent : EvmevoBaseEvent
    {
        public TextConversation Conversation { get; set; }
        public bool IsNew { get; set; }
        public bool IsNoisy { get; set; }
        public string Name { get; set; }
        public TextMessage ReceivedMessage { get; set; }
        public string Sender { get; set; }
    }
}
