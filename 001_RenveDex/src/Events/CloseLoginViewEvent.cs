namespace RenveDex.Events
{
    /// <summary>
    /// Closes the sign-in window.
    /// </summary>
    public class CloseLoginViewEvent : EvmevoBaseEvent
    {
    }
}
