/*
 * Describes an anonymous session created at "/anonymous_sessions" on the CCP endpoint. The
 * passcode, full name and device fields are sent. The identity session, principal profile, meeting
 * and juggernaut connection details are read back. A static helper recognizes the repository error
 * for a locked meeting PIN.
 */
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    [ResourceInfo("/anonymous_sessions", ServiceEndpoint = Endpoint.CCP, RemoteType = "anonymous_session")]
    public class AnonymousSession : EvmevoModel
    {
        [DeserializeFrom("Session")]
        public IdentitySession Session { get; set; }

        [DeserializeFrom("principal")]
        public Profile Principal { get; set; }

        [DeserializeFrom("meeting")]
        public Meeting Meeting { get; set; }

        [SerializeTo("passcode")]
        public string Passcode { get; set; }

        [SerializeTo("full_name")]
        public string FullName { get; set; }

        [SerializeTo("device_platform")]
        public string DevicePlatform { get; set; }

        [SerializeTo("device_id")]
        public string DeviceId { get; set; }

        [DeserializeFrom("juggernaut_host")]
        public string JuggernautHost { get; set; }

        [DeserializeFrom("juggernaut_port")]
        public int JuggernautPort { get; set; }

        [DeserializeFrom("juggernaut_secure")]
        public bool IsJuggernautSecure { get; set; }

        [DeserializeFrom("juggernaut_uri")]
        public string JuggernautUri { get; set; }

        [DeserializeFrom("juggernaut_session_uuid")]
        public string JuggernautSessionUuid { get; set; }

        /// <summary>
        /// Determine whether the given error means that PIN is locked for the meeting
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        public static bool IsMeetingPINLockedError(IEvmevoRepositoryError error)
        {
            // True only for an unprocessable-entity error that also carries code 4001 under the
            // "meeting" key; any other status or key gives false.
            return error.IsUnprocessableEntityError() && error.HasErrorCodeForKey(4001, "meeting");
        }
    }
}
