using RenveDex.ViewModels;

namespace RenveDex.Events
{
    /// <summary>
    /// A room was added to, moved in or removed from the room list.
    /// </summary>
    public class RoomListChangedEvent : EvmevoBaseEvent
    {
        public enum ChangeAction
        {
            None,
            Added,
            Removed,
            Updated
        }

        public ChangeAction Action { get; set; }
        public int Position { get; set; }
        public RoomViewModel RoomVM { get; set; }
    }
}
