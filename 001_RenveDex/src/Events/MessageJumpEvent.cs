namespace RenveDex.Events
{
    /// <summary>
    /// The conversation view is about to jump to this message.
    /// </summary>
    public class MessageJumpEvent : EvmevoBaseEvent
    {
        public string MessageId { get; set; }
    }
}
