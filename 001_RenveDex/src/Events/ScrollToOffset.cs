namespace RenveDex.Events
{
    /// <summary>
    /// Scrolls the conversation view so that the message with this id shows with its header.
    /// </summary>
    public class ScrollToOffset : EvmevoBaseEvent
    {
        public string UniqueId { get; set; }
    }
}
