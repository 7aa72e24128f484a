using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// A room was updated.
    /// </summary>
    public class RoomUpdatedEvent : EvmevoBaseEvent
    {
        public ChatRoom Room { get; set; }
    }
}
