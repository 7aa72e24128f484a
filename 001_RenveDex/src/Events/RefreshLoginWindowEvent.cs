namespace RenveDex.Events
{
    /// <summary>
    /// Refreshes the sign-in window.
    /// </summary>
    public class RefreshLoginWindowEvent : EvmevoBaseEvent
    {
    }
}
