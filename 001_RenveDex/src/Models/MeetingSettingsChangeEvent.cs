/*
 * Carries a meeting settings change read from a payload: the meeting id, a klass tag, and three
 * flags.
 */
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    class MeetingSettingsChangeEvent : EvmevoModel
    {
        [DeserializeFrom("klass")]
        public string Class { get; set; }

        [DeserializeFrom("meeting_id")]
        public string MeetingID { get; set; }

        /// <summary>
        /// Keys containing a slash are read from the nested settings object.
        /// </summary>
        [DeserializeFrom("settings/disable_attendee_unmute")]
        public bool DisableAttendeeUnmute { get; set; }

        [DeserializeFrom("settings/disable_record_meeting")]
        public bool DisableRecordMeeting { get; set; }

        [DeserializeFrom("settings/disable_remote_mute")]
        public bool DisableRemoteMute { get; set; }
    }
}
