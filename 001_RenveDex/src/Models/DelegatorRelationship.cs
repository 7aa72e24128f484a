/*
 * One principal-to-delegator link at the legacy relationships resource on CCP, with both IDs and
 * the delegator profile mapped under identical keys in both directions.
 */
using RenveDex.Models.Attributes;
using RenveDex.Managers;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    [ResourceInfo("/legacy/delegators/relationships", ServiceEndpoint = Endpoint.CCP)]
    public class DelegatorRelationship : EvmevoModel
    {
        /// <summary>
        /// Leaves all three properties null.
        /// </summary>
        public DelegatorRelationship()
        {
        }

        public DelegatorRelationship(string principalProfileId, Profile delegatorProfile)
        {
            PrincipalProfileId = principalProfileId;
            DelegatorProfile = delegatorProfile;
            // A null profile leaves DelegatorProfileId null. Otherwise the ID is copied once, so a
            // later change to the profile's Id is not reflected here.
            if (delegatorProfile != null)
            {
                DelegatorProfileId = delegatorProfile.Id;
            }
        }

        /// <summary>
        /// Unique identifier of the principal ( profile which is being delegated to )
        /// </summary>
        [DeserializeFrom("PrincipalProfileId")]
        [SerializeTo("PrincipalProfileId")]
        public string PrincipalProfileId { get; set; }

        /// <summary>
        /// Unique identifier of the delegator
        /// </summary>
        [DeserializeFrom("DelegatorProfileId")]
        [SerializeTo("DelegatorProfileId")]
        public string DelegatorProfileId { get; set; }

        /// <summary>
        /// Profile of the delegator
        /// </summary>
        [DeserializeFrom("DelegatorProfile")]
        [SerializeTo("DelegatorProfile")]
        public Profile DelegatorProfile { get; set; }
}
}
