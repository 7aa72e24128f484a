/*
 * Body for the profile service's devices/self resource, carrying the device token and a nested
 * capabilities object. Only the serialized names reach the JSON, so the keys are DeviceToken and
 * CapabilitiesV2.
 */
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;
using RenveDex.Managers;

namespace RenveDex.Models
{
    [ResourceInfo("devices/self", 
        ServiceEndpoint = Endpoint.PROFILE)]
    public class DeviceUpgradeRequest : EvmevoModel
    {
        [SerializeTo("DeviceToken")]
        public string DeviceToken { get; set; }

        [SerializeTo("CapabilitiesV2")]
        public Capabilities Capabilities { get; set; }
    }

    public class Capabilities : EvmevoModel
    {
        [SerializeTo("CCP")]
        public string CCP { get; set; }

        [SerializeTo("ClientVersionNumber")]
        public string ClientVersionNumber { get; set; }
    }
}
