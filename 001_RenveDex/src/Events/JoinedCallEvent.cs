using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// The user joins the call of this meeting. Clicked is false only for a call that rings by itself.
    /// </summary>
    public class JoinedCallEvent : EvmevoBaseEvent
    {
        public bool AddCaller { get; set; }
        public bool Answered { get; set; }
        public bool Clicked { get; set; } = true;
        public bool IsFromSwitchToDialin { get; set; }
        public Meeting Meeting { get; set; }
        public bool UseMyAudio { get; set; }
    }
}
