/*
 * Newtonsoft JSON pairing a meeting PIN type with the PIN under "meetingPin".
 */
using Newtonsoft.Json;

namespace RenveDex.Models
{
    public class ExpressMeetingPIN
    {
        [JsonProperty("meetingPinType")]
        public EMeetingPINType PINType { get; set; }

        [JsonProperty("meetingPin")]
        public string PinID { get; set; }
    }
}
