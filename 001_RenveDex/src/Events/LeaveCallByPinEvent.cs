namespace RenveDex.Events
{
    /// <summary>
    /// Leaves the call joined by PIN.
    /// </summary>
    public class LeaveCallByPinEvent : EvmevoBaseEvent
    {
    }
}
