using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Tells the meeting that the user is running late; five minutes unless set.
    /// </summary>
    public class RunningLateEvent : EvmevoBaseEvent
    {
        public Meeting Meeting { get; set; }
        public int RunningLateSeconds { get; set; } = 300;
    }
}
