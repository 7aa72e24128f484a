using System;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// A meeting of the signed-in user that is about to start or running; Attendance is the
    /// user's own attendance and carries the PIN to join with.
    /// </summary>
    [ResourceInfo("/upcoming_meetings",
        ServiceEndpoint = Managers.Endpoint.CCP,
        RemoteType = "meetings")]
    public class UpComingMeetings : Meeting
    {
        [DeserializeFrom("start_at")]
        public DateTime? StartAt { get; set; }

        [DeserializeFrom("started_at")]
        public DateTime? StartedAt { get; set; }

        [DeserializeFrom("attendance")]
        public Attendance Attendance { get; set; }
    }
}
