/*
 * Same fields as ContactSelectFilterResult, but fetched from "/contact_auto_completes" on the
 * CONTACT endpoint.
 */
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    [ResourceInfo("/contact_auto_completes", ServiceEndpoint = Endpoint.CONTACT)]
    public class ContactSelectFilterResultForRegistered : ContactSelectFilterResult
    {
    }
}
