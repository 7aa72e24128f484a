using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// The user placed a call for this meeting.
    /// </summary>
    public class OutgoingCallEvent : EvmevoBaseEvent
    {
        public Meeting Meeting { get; set; }
    }
}
