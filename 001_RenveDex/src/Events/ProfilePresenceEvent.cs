using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// The presence of a profile changed.
    /// </summary>
    public class ProfilePresenceEvent : EvmevoBaseEvent
    {
        public Presence ProfilePresenceUpdate { get; set; }
    }
}
