/*
 * Newtonsoft JSON of a signed-in session: profile ID, name, email, device ID and token, three
 * channel names and a presence value.
 */
using Newtonsoft.Json;

namespace RenveDex.Models
{
    public class ExpressSession
    {
        [JsonProperty("profileId")]
        public string ProfileId { get; set; }
        
        [JsonProperty("fullName")]
        public string FullName { get; set; }
        
        [JsonProperty("primaryEmail")]
        public string PrimaryEmail { get; set; }

        /// <summary>
        /// These three keys start with a capital and their properties with lowercase, the reverse
        /// of the other fields; renaming a key changes the JSON.
        /// </summary>
        [JsonProperty("ProfileChannel")]
        public string profileChannel { get; set; }

        [JsonProperty("PresenceChannel")]
        public string presenceChannel { get; set; }

        [JsonProperty("DeviceChannel")]
        public string deviceChannel { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
        
        [JsonProperty("deviceToken")]
        public string DeviceToken { get; set; }

        /// <summary>
        /// Typed as object, so Newtonsoft fills it with whatever JSON shape arrives.
        /// </summary>
        [JsonProperty("presence")]
        public object Presence { get; set; }
    }
}
