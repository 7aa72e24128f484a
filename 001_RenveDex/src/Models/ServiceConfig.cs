/*
 * Groups the per-service sections of the client configuration. Each section is read from a
 * top-level key and, through JsonProperty, written back under the same key, so JSON produced by
 * Newtonsoft keeps the shape it was read with. ServiceConfigRequest fetches a fresh config from
 * the profile endpoint, where the sections sit under a ServiceConfig key.
 */
using Newtonsoft.Json;

using RenveDex.Models.Serialization;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Managers;

using RenveDex.ViewModels;
using System.Windows;


namespace RenveDex.Models
{
    public class ServiceConfig : EvmevoModel
    {
        /// <summary>
        /// The property names differ from the keys, so JsonProperty keeps names such as Media in
        /// written JSON.
        /// </summary>
        [JsonProperty("Media")]
        [DeserializeFrom("/Media")]
        public MediaConfig MediaConfig { get; set; }

        [JsonProperty("Messaging")]
        [DeserializeFrom("/Messaging")]
        public MessagingConfig MessagingConfig { get; set; }

        [JsonProperty("Push")]
        [DeserializeFrom("/Push")]
        public PushConfig PushConfig { get; set; }

        [JsonProperty("Conference")]
        [DeserializeFrom("/Conference")]
        public ConferenceConfig ConferenceConfig { get; set; }

        [JsonProperty("Contacts")]
        [DeserializeFrom("/Contacts")]
        public ContactConfig ContactConfig { get; set; }

        [JsonProperty("Presence")]
        [DeserializeFrom("/Presence")]
        public PresenceConfig PresenceConfig { get; set; }

        [JsonProperty("Profile")]
        [DeserializeFrom("/Profile")]
        public ProfileConfig ProfileConfig { get; set; }

        [JsonProperty("Feature")]
        [DeserializeFrom("/Feature")]
        public FeatureConfig FeatureConfig { get; set; }
        
    }

    [ResourceInfo("client-service-configs", ServiceEndpoint = Endpoint.PROFILE)]
    public class ServiceConfigRequest : EvmevoModel
    {
        [DeserializeFrom("ServiceConfig")]
        public ServiceConfig ServiceConfig { get; set; }
    }
}
