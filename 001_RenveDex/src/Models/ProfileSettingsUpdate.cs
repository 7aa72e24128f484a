/*
 * Wraps a profile settings change. Its paywall_settings object fills PaywallSettings.
 */
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    public class ProfileSettingsUpdate : EvmevoModel
    {
        // actual profile setting info
        [DeserializeFrom("paywall_settings")]
        public PaywallSettings PaywallSettings { get; set; }
    }
}
