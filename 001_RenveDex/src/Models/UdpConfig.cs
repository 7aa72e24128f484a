/*
 * Holds a UDP host and an integer Mode, each read from a key of the same name.
 */
using Newtonsoft.Json;

using RenveDex.Models.Serialization;


namespace RenveDex.Models
{
    public class UdpConfig : EvmevoModel
    {
        [DeserializeFrom("Host")]
        public string Host { get; set; }

        [DeserializeFrom("Mode")]
        public int Mode { get; set; }
    }
}
