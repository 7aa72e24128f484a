/*
 * Contact suggestion models: ContactSuggestion carries two suggestion lists from the CONTACT
 * endpoint, while SentInvites and RejectedContactSuggestions reuse SuggestedContact's fields under
 * their own resource paths.
 */
using System.Collections.Generic;

namespace RenveDex.Models
{
    using Attributes;
    using Serialization;

    [ResourceInfo("/contact_suggestions", ServiceEndpoint=Managers.Endpoint.CONTACT)]
    public class ContactSuggestion: EvmevoModel
    {
        [DeserializeFrom("suggestions")]
        public List<SuggestedContact> Suggestions { get; set; }

        [DeserializeFrom("others")]
        public List<SuggestedContact> Others { get; set; }
    }

    [ResourceInfo("/sent_invites")]
    public class SentInvites : SuggestedContact
    {
    }

    [ResourceInfo("/rejected_contact_suggestions", ServiceEndpoint=Managers.Endpoint.CONTACT)]
    public class RejectedContactSuggestions : SuggestedContact
    {
    }
}
