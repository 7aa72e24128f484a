namespace RenveDex.Events
{
    /// <summary>
    /// A profile started typing in a conversation.
    /// </summary>
    public class TypingIndicatorOnEvent : EvmevoBaseEvent
    {
        public string ConversationId { get; set; }
        public string ProfileId { get; set; }
    }
}
