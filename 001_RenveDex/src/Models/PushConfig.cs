/*
 * Push section of the service config. It holds the push service record and the reachability and
 * websocket URLs, each read from a top-level key.
 */
using Newtonsoft.Json;

using RenveDex.Models.Serialization;


namespace RenveDex.Models
{
    public class PushConfig : EvmevoModel
    {
        [DeserializeFrom("/PushServiceRecord")]
        public string PushServiceRecord { get; set; }

        [DeserializeFrom("/ReachabilityUrl")]
        public string ReachabilityUrl { get; set; }

        [DeserializeFrom("/WebsocketUrl")]
        public string WebsocketUrl { get; set; }
    }
}
