using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// The user declined the call of this meeting.
    /// </summary>
    public class DeclinedCallEvent : EvmevoBaseEvent
    {
        public Meeting Meeting { get; set; }
    }
}
