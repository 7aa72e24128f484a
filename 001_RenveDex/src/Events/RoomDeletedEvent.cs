using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// A room was deleted.
    /// </summary>
    public class RoomDeletedEvent : EvmevoBaseEvent
    {
        public ChatRoom Room { get; set; }
    }
}
