namespace RenveDex.Events
{
    /// <summary>
    /// Opens meeting scheduling.
    /// </summary>
    public class ScheduleCallEvent : EvmevoBaseEvent
    {
    }
}
