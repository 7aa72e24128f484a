/*
 * Reachability configuration fetched from the root path of the REACHABILITY endpoint, mapping both
 * the newer keys and the older ones grouped under Old.
 */
namespace RenveDex.Models
{
    using System.Collections.Generic;
    using Attributes;
    using Serialization;
    using Managers;
    using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

    [ResourceInfo("/", ServiceEndpoint = Endpoint.REACHABILITY)]
    public class ReachabilityConfig : EvmevoModel
    {
        /// <summary>
        /// "Audio" here is a different key from the lowercase "audio" list below; JsonProperty
        /// gives Newtonsoft the same name.
        /// </summary>
        [DeserializeFrom("Audio")]
        [JsonProperty("Audio")]
        public AudioReachabilityConfig AudioConfig { get; set; }

        [DeserializeFrom("ScreenWebsocketUrl")]
        public string ScreenWebsocketUrl { get; set; }

        #region Old
        [DeserializeFrom("audio")]
        public List<AudioReachabilityConfig> AudioReachabilityConfig { get; set; }

        [DeserializeFrom("audio_ws_url")]
        public string AudioWebsocketUrl { get; set; }

        [DeserializeFrom("screen")]
        public List<string> ScreenReachability { get; set; }

        [DeserializeFrom("push")]
        public List<string> PushReachability { get; set; }
        #endregion
    }
}
