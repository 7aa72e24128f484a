using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// A call rings in; shows the incoming-call popup.
    /// </summary>
    public class IncomingCallEvent : EvmevoBaseEvent
    {
        public Meeting Meeting { get; set; }
        public bool PlayAudio { get; set; }
    }
}
