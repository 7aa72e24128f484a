namespace RenveDex.Events
{
    /// <summary>
    /// A profile stopped typing in a conversation.
    /// </summary>
    public class TypingIndicatorOffEvent : EvmevoBaseEvent
    {
        public string ConversationId { get; set; }
        public string ProfileId { get; set; }
    }
}
