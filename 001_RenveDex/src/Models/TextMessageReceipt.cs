/*
 * One profile's state for a message; a profile_id that is not a JSON string is converted to a
 * string.
 */
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    public class TextMessageReceipt : EvmevoModel
    {
        [StringDeserializeFrom("profile_id")]
        public string ProfileId { get; set; }

        [DeserializeFrom("state")]
        public MessageState State { get; set; }
    }
}
