namespace RenveDex.Events
{
    /// <summary>
    /// Sign-out has finished.
    /// </summary>
    public class LogoutCompletedEvent : EvmevoBaseEvent
    {
    }
}
