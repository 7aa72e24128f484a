using System.Collections.Generic;
using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// The list of open rooms changed.
    /// </summary>
    public class OpenRoomsUpdatedEvent : EvmevoBaseEvent
    {
        public List<ChatRoom> Rooms { get; set; }
    }
}
