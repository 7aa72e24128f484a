using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// A device the signed-in user has used; IsMobile tells phones and tablets apart.
    /// </summary>
    [ResourceInfo("/clients", ServiceEndpoint = Managers.Endpoint.CCP, RemoteType = "client")]
    public class Client : EvmevoModel
    {
        [DeserializeFrom("mobile?")]
        public bool IsMobile { get; set; }
    }
}
