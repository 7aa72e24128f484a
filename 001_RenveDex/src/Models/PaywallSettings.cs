using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// Setting for features that when disabled, display a paywall upon access
    /// </summary>
    public class PaywallSettings : EvmevoModel
    {
        /// <summary>
        /// A true flag means the feature is disabled and shows a paywall when used.
        /// </summary>
        [DeserializeFrom("disable_install_plugin")]
        public bool DisableInstallPlugin { get; set; }

        [DeserializeFrom("disable_schedule_meeting")]
        public bool DisableScheduleMeeting { get; set; }

        [DeserializeFrom("disable_vanity_url")]
        public bool DisableVanityUrl { get; set; }
    }
}
