/*
 * Sends a requested meeting-link name and reads back the links and passcode the server assigns.
 * Name is the only property marked SerializeTo, so a create request carries just that field. The
 * static checks sort a rejected request: each one needs an unprocessable-entity error plus its own
 * code under its own key.
 */
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// The personalized meeting link of a profile: Name goes out on create; the links and the
    /// passcode come back.
    /// </summary>
    [ResourceInfo("/vanity_names", ServiceEndpoint = Endpoint.CCP, RemoteType = "vanity_name")]
    public class VanityName : EvmevoModel
    {
        /// <summary>
        /// Three of the codes are filed under the name key. The conference-bridge code is filed
        /// under its own key.
        /// </summary>
        private const string NameKey = "name";
        private const string ConferenceBridgeKey = "conference_bridge";
        private const int TooShortCode = 2001;
        private const int InvalidSyntaxCode = 2002;
        private const int TakenCode = 2003;
        private const int ConferenceBridgeDisabledCode = 2004;

        /// <summary>
        /// This is both sent and read back, so the server's answer replaces the name that was
        /// requested.
        /// </summary>
        [DeserializeFrom("name")]
        [SerializeTo("name")]
        public string Name { get; set; }

        [DeserializeFrom("profile_id")]
        public string ProfileId { get; set; }

        [DeserializeFrom("passcode")]
        public string Passcode { get; set; }

        [DeserializeFrom("vanity_url")]
        public string VanityUrl { get; set; }

        [DeserializeFrom("display_vanity_url")]
        public string DisplayVanityUrl { get; set; }

        [DeserializeFrom("display_vanity_url_prefix")]
        public string DisplayVanityUrlPrefix { get; set; }

        [DeserializeFrom("meeting_join_url")]
        public string MeetingJoinUrl { get; set; }

        public static bool IsVanityNameTooShortError(IEvmevoRepositoryError error)
        {
            return error.IsUnprocessableEntityError() && error.HasErrorCodeForKey(TooShortCode, NameKey);
        }

        public static bool IsVanityNameInvalidSyntaxError(IEvmevoRepositoryError error)
        {
            return error.IsUnprocessableEntityError() && error.HasErrorCodeForKey(InvalidSyntaxCode, NameKey);
        }

        public static bool IsVanityNameTakenEror(IEvmevoRepositoryError error)
        {
            return error.IsUnprocessableEntityError() && error.HasErrorCodeForKey(TakenCode, NameKey);
        }

        public static bool IsVanityNameConferenceBridgeDisabledError(IEvmevoRepositoryError error)
        {
            // Unlike the other checks, this one looks under ConferenceBridgeKey. The same code
            // filed under the name key returns false.
            return error.IsUnprocessableEntityError() && error.HasErrorCodeForKey(ConferenceBridgeDisabledCode, ConferenceBridgeKey);
        }
    }
}
