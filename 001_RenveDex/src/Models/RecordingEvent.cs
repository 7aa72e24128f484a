/*
 * Recording event for a call, holding the action, the performer's id and the time; every property
 * is only deserialized, so instances come from the service rather than being sent.
 */
using System;

namespace RenveDex.Models
{
    using Attributes;

    using Serialization;

    [ResourceInfo("/send_recording", RemoteType="recording_event")]
    public class RecordingEvent: EvmevoModel
    {
        [DeserializeFrom("call_id")]
        public string CallId { get; set; }

        [DeserializeFrom("action")]
        public RecordingActions Action { get; set; }

        [DeserializeFrom("performed_by_id")]
        public string PerformedBy { get; set; }

        [DeserializeFrom("performed_at")]
        public DateTime PerformedAt { get; set; }
    }
}
