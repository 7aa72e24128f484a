using Newtonsoft.Json;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// An audio relay host to probe and the transport mode to probe it with.
    /// </summary>
    public class AudioReachabilityConfig : EvmevoModel
    {
        [DeserializeFrom("host")]
        [JsonProperty("host")]
        public string Host { get; set; }

        [DeserializeFrom("mode")]
        [JsonProperty("mode")]
        public int Mode { get; set; }
    }
}
