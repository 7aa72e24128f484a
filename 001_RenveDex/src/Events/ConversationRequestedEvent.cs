using RenveDex.ViewModels;

namespace RenveDex.Events
{
    /// <summary>
    /// Asks for a conversation with these profile ids, carrying over a draft from the requesting tab.
    /// </summary>
    public class ConversationRequestedEvent : EvmevoBaseEvent
    {
        public ConversationRequestedEvent(string[] receivers)
        {
            Receivers = receivers;
        }

        public string[] Receivers { get; private set; }
        public ConversationViewModel ConversationVM { get; set; }
        public string DraftAttachment { get; set; }
        public string DraftChat { get; set; }
        public bool SkipActivatingMainView { get; set; }
    }
}
