using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// A roster entry: the participation with the profile fields the roster sends flat, since its
    /// Profile may be missing.
    /// </summary>
    public class RosterParticipation : CallParticipation
    {
        [DeserializeFrom("profile_id")]
        public string ProfileId { get; set; }

        [DeserializeFrom("full_name")]
        public string FullName { get; set; }

        [DeserializeFrom("email")]
        public string Email { get; set; }

        [DeserializeFrom("has_email")]
        public bool? HasEmail { get; set; }

        [DeserializeFrom("can_be_messaged")]
        public bool? CanBeMessaged { get; set; }

        [DeserializeFrom("admin")]
        public bool? IsRosterParticipantAdmin { get; set; }

        public bool IsAdmin
        {
            get { return IsRosterParticipantAdmin == true; }
        }

        /// <summary>
        /// Matches on the profile id, which the roster always sends.
        /// </summary>
        public new bool Equals(CallParticipation other)
        {
            if (other == null)
            {
                return false;
            }
            var otherId = other is RosterParticipation ? ((RosterParticipation)other).ProfileId : (other.Profile != null ? other.Profile.Id : null);
            return !string.IsNullOrEmpty(ProfileId) && ProfileId == otherId;
        }
    }
}
