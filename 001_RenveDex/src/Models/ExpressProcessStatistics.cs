/*
 * Per-process statistics in JSON: name, unsigned ID, CPU percentage as a double, private bytes as
 * an unsigned 64-bit count, and whether a call is active.
 */
using Newtonsoft.Json;

namespace RenveDex.Models
{
    public class ExpressProcessStatistics
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public uint Id { get; set; }

        [JsonProperty("percentCPU")]
        public double PercentCPU { get; set; }

        [JsonProperty("privateBytes")]
        public ulong PrivateBytes { get; set; }

        [JsonProperty("onACall")]
        public bool OnACall { get; set; }
    }
}
