using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// Posting a PIN finds the meeting it belongs to; the reply carries that meeting.
    /// </summary>
    [ResourceInfo("/pin_joins", ServiceEndpoint = Managers.Endpoint.CCP, RemoteType = "pin_join")]
    public class PinJoins : EvmevoModel
    {
        [SerializeTo("pin")]
        public string Pin { get; set; }

        [DeserializeFrom("meeting")]
        public Meeting Meeting { get; set; }
    }
}
