using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// A member of a chat room and the role the member holds there.
    /// </summary>
    public class Membership : EvmevoModel
    {
        [DeserializeFrom("member_id")]
        public string MemberId { get; set; }

        [DeserializeFrom("profile_id")]
        public string ProfileId { get; set; }

        [DeserializeFrom("display_name")]
        public string DisplayName { get; set; }

        [DeserializeFrom("role")]
        public MembershipRole Role { get; set; }

        public ChatRoom ChatRoom { get; set; }
    }
}
