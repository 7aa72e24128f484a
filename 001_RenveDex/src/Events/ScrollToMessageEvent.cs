namespace RenveDex.Events
{
    /// <summary>
    /// Scrolls the conversation view to the message with this id.
    /// </summary>
    public class ScrollToMessageEvent : EvmevoBaseEvent
    {
        public string UniqueId { get; set; }
    }
}
