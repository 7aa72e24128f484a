/*
 * Posts a profile id to rejected_contact_suggestions; Profile_Id is its only serialized field.
 */
namespace RenveDex.Models
{
    using Attributes;
    using Serialization;

    [ResourceInfo("/rejected_contact_suggestions")]
    public class RejectedContactSuggestion : EvmevoModel
    {
        [SerializeTo("profile_id")]
        public string Profile_Id { get; set; }
    }
}
