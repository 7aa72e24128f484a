/*
 * Holds the feature switches granted to a profile, with one boolean per feature read from keys
 * such as attachments or screen_sharing. Each flag starts false until the payload sets it.
 */
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    public class ProfilePermissions : EvmevoModel
    {
        [DeserializeFrom("attachments")]
        public bool EnableAttachments { get; set; }

        [DeserializeFrom("contacts")]
        public bool EnableContacts { get; set; }

        [DeserializeFrom("hyperlinks")]
        public bool EnableHyperlinks { get; set; }

        [DeserializeFrom("messaging")]
        public bool EnableMessaging { get; set; }

        [DeserializeFrom("screen_sharing")]
        public bool EnableScreenSharing { get; set; }

        [DeserializeFrom("start_meeting")]
        public bool EnableStartMeeting { get; set; }

        [DeserializeFrom("video_sharing")]
        public bool EnableVideoSharing { get; set; }
    }
}
