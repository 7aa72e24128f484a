/*
 * Holds one attendee's entry for a meeting, filled from a remote payload. It finds the attendee's
 * profile by matching ProfileId against the meeting's attendee list.
 */
using RenveDex.ViewModels;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using RenveDex.Views;
using System.Windows;

namespace RenveDex.Models
{
    public class Attendance : EvmevoModel
    {
       [DeserializeFrom("attendance_id")]
        public long AttendanceId { get; set; }

       [DeserializeFrom("bridge_lockable?")]
        public bool IsBridgeLockable { get; set; }

       /// <summary>
       /// Kept as a string so GetProfile can compare it with each attendee's Id using string
       /// equality.
       /// </summary>
       [StringDeserializeFrom("profile_id")]
        public string ProfileId { get; set; }

        [DeserializeFrom("preferred_dialin")]
        public string PreferredDialin { get; set; }

        [DeserializeFrom("passcode")]
        public string Passcode { get; set; }

        public Profile GetProfile(Meeting meeting)
        {
            // Returns the first attendee whose Id equals ProfileId, or null when no attendee
            // matches.
            return meeting.Attendees.Find(x => x.Id == ProfileId);
        }
    }
}
