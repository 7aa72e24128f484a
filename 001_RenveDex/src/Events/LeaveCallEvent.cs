namespace RenveDex.Events
{
    /// <summary>
    /// Leaves the current call.
    /// </summary>
    public class LeaveCallEvent : EvmevoBaseEvent
    {
    }
}
