using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// A room was created.
    /// </summary>
    public class RoomCreatedEvent : EvmevoBaseEvent
    {
        public ChatRoom Room { get; set; }
    }
}
