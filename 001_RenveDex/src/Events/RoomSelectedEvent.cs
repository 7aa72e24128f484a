using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Opens this room.
    /// </summary>
    public class RoomSelectedEvent : EvmevoBaseEvent
    {
        public ChatRoom Room { get; set; }
    }
}
