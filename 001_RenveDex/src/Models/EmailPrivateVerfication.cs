/*
 * Posted to an email's verification_messages resource, with EmailId filling the {id} placeholder.
 */
namespace RenveDex.Models
{
    using Attributes;

    [ResourceInfo(
        "/emails/{id}/verification_messages",
        URLParameterBindings = new string[] { "id", "EmailId" })]
    public class EmailPrivateVerfication : EvmevoModel
    {
        public string EmailId { get; set; }
    }
}
