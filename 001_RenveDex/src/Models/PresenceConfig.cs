/*
 * Presence section of the service config, holding its REST URL.
 */
using Newtonsoft.Json;

using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    public class PresenceConfig : EvmevoModel
    {
        [DeserializeFrom("/RestUrl")]
        public string RestUrl { get; set; }
    }
}
