namespace RenveDex.Events
{
    /// <summary>
    /// Scrolls the conversation view to its top.
    /// </summary>
    public class ScrollToHomeEvent : EvmevoBaseEvent
    {
    }
}
