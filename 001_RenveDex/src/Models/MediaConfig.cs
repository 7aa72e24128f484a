/*
 * Media section of the service config. Its Reachability object maps to ReachabilityConfig both
 * when read and when written.
 */
using Newtonsoft.Json;

using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    public class MediaConfig : EvmevoModel
    {

        [DeserializeFrom("/Reachability")]
        [JsonProperty("Reachability")]
        public ReachabilityConfig ReachabilityConfig { get; set; }
    }
}
