namespace RenveDex.Events
{
    /// <summary>
    /// Resets the sign-in window after a failed automatic sign-in.
    /// </summary>
    public class ResetLoginWindowEvent : EvmevoBaseEvent
    {
    }
}
