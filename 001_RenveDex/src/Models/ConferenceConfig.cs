/*
 * Holds a REST URL read from the "/RestUrl" key; nothing is sent.
 */
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    public class ConferenceConfig : EvmevoModel
    {
        [DeserializeFrom("/RestUrl")]
        public string RestUrl { get; set; }
    }
}
