namespace RenveDex.Events
{
    /// <summary>
    /// Sent when the application loses focus.
    /// </summary>
    public class ApplicationDeactivatedEvent : EvmevoBaseEvent
    {
    }
}
