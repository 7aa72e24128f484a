namespace RenveDex.Events
{
    /// <summary>
    /// Joins the listed meeting with this id, or the one held in this room.
    /// </summary>
    public class JoinMeetingByIdEvent : EvmevoBaseEvent
    {
        public string MeetingId { get; set; }
        public string MeetingRoomId { get; set; }
    }
}
