using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// Contact autocomplete match; QueryString has no attribute and is set by the client.
    /// </summary>
    [ResourceInfo("/auto_completes", ServiceEndpoint = Endpoint.CONTACT)]
    public class ContactSelectFilterResult : EvmevoModel
    {
        /// <summary>
        /// Query string which was used to retrieve this contact.
        /// </summary>
        public string QueryString { get; set; }

        /// <summary>
        /// Identifier of a present profile.
        /// </summary>
        [DeserializeFrom("id")]
        public string ProfileId { get; set; }

        /// <summary>
        /// Email address associated with this filter.
        /// </summary>
        [DeserializeFrom("email")]
        public string Email { get; set; }

        /// <summary>
        /// Full name of a profile, or a custom name provided by the user.
        /// </summary>
        [DeserializeFrom("full_name")]
        public string FullName { get; set; }
    }
}
