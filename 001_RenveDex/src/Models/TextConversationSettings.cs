/*
 * Carries the participant limit the server sends for conversations.
 */
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    public class TextConversationSettings : EvmevoModel
    {
        [DeserializeFrom("participant_limit")]
        public int ParticipantLimit { get; set; }
    }
}
