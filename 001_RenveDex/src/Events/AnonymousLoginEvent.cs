using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Sent once an anonymous (join by PIN) session has been acquired.
    /// </summary>
    public class AnonymousLoginEvent : EvmevoBaseEvent
    {
        public AnonymousSession AnonymousSession { get; set; }
        public bool NeedQuitAppAfterLeaveCall { get; set; }
    }
}
