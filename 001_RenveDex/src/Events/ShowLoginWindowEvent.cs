namespace RenveDex.Events
{
    /// <summary>
    /// Shows the sign-in window for manual sign-in.
    /// </summary>
    public class ShowLoginWindowEvent : EvmevoBaseEvent
    {
    }
}
