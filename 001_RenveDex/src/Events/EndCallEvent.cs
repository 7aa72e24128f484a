namespace RenveDex.Events
{
    /// <summary>
    /// Ends the current call.
    /// </summary>
    public class EndCallEvent : EvmevoBaseEvent
    {
    }
}
