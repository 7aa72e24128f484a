/*
 * Wrapper for the list read from the same legacy relationships resource under the
 * "DelegatorRelationships" key; nothing is sent.
 */
using System.Collections.Generic;
using RenveDex.Models.Attributes;
using RenveDex.Managers;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// The bindings array holds two entries, both "PrincipalProfileId"; how they are applied is up
    /// to ResourceInfo's consumer.
    /// </summary>
    [ResourceInfo("/legacy/delegators/relationships", ServiceEndpoint = Endpoint.CCP, URLParameterBindings = new string[] { "PrincipalProfileId", "PrincipalProfileId" })]
    public class DelegatorRelationships : EvmevoModel
    {
        public DelegatorRelationships()
        {
        }

        /// <summary>
        /// List of delegator relationships
        /// </summary>
        [DeserializeFrom("DelegatorRelationships")]
        public List<DelegatorRelationship> Relationships { get; set; }
    }
}
