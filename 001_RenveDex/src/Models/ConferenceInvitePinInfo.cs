/*
 * Conference ID and PIN of an invite, each mapped to the same key for both serialization and
 * deserialization.
 */
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    public class ConferenceInvitePinInfo : EvmevoModel
    {
        [SerializeTo("ConferenceId"), DeserializeFrom("ConferenceId")]
        public string ConferenceId { get; set; }

        [SerializeTo("ConferencePin"), DeserializeFrom("ConferencePin")]
        public string ConferencePin { get; set; }
    }
}
