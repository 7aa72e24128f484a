using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// The user was removed from a room.
    /// </summary>
    public class RoomRemovedEvent : EvmevoBaseEvent
    {
        public ChatRoom Room { get; set; }
    }
}
