/*
 * Holds a profile's settings exchanged with the CCP endpoint, whose URL carries the profile id
 * plus this client's static id and type as query parameters. Setting values are read from nested
 * "settings/..." paths but written back as flat keys. The whitelist token, manual availability and
 * privacy mask are only read.
 */
namespace RenveDex.Models
{
    using Attributes;
    using System.Collections.Generic;
    using Serialization;
    using Managers;
    using Helpers;

    /// <summary>
    /// Bindings come in placeholder/property-path pairs: profile_id is taken from Profile.Id, while
    /// ClientStaticID and ClientType come from the same-named properties.
    /// </summary>
    [ResourceInfo("/profile_settings/{profile_id}?client_static_id={ClientStaticID}&client_type={ClientType}", URLParameterBindings = new string[] { "profile_id", "Profile.Id", "ClientStaticID", "ClientStaticID", "ClientType", "ClientType" },  ServiceEndpoint = Endpoint.CCP, RemoteType = "settings")]
    public class ProfileSettings : EvmevoModel
    {
        private const string clientType = "WindowsDevice";

        // Both boolean settings start false, and ClientStaticID is filled from the device token at
        // construction.
        public ProfileSettings()
        {
            this.InviteUnregisteredAttendeesSetting = false;
            this.UsePersonalizedPINSetting = false;
            this.ClientStaticID = SystemHelper.Instance.GetDeviceToken();
        }

        [DeserializeFrom("settings/invite_unregistered_attendees_setting")]
        [SerializeTo("invite_unregistered_attendees_setting")]
        public bool InviteUnregisteredAttendeesSetting { get; set; }

        [DeserializeFrom("settings/use_personalized_pin_setting")]
        [SerializeTo("use_personalized_pin_setting")]
        public bool UsePersonalizedPINSetting { get; set; }

        [DeserializeFrom("settings/preferred_dialin_iso")]
        [SerializeTo("preferred_dialin_iso")]
        public string PreferredDialinIso { get; set; }

        [DeserializeFrom("settings/preferred_dialin_city_code")]
        [SerializeTo("preferred_dialin_city_code")]
        public string PreferredDialinCityCode { get; set; }

        [DeserializeFrom("settings/preferred_dialin_toll_free")]
        [SerializeTo("preferred_dialin_toll_free")]
        public bool PreferredDialinTollFree { get; set; }

        [SerializeTo("client_static_id")]
        public string ClientStaticID { get; set; }

        // Read-only and fixed to the clientType constant, so every instance reports the same
        // client type.
        [SerializeTo("client_type")]
        public string ClientType { get { return clientType; } }

        [DeserializeFrom("client_whitelist_token")]
        public string ClientWhitelistToken { get; set; }

        // Required = false marks features as optional when serializing.
        [DeserializeFrom("features")]
        [SerializeTo("features", Required = false)]
        public List<string> Features { get; set; }

        [DeserializeFrom("manual_availability")]
        public Profile.ManualAvailabilityEnum ManualAvailability { get; set; }

        [DeserializeFrom("privacy_mask")]
        public int PrivacyMask { get; set; }

        /// <summary>
        /// These are available but only if you retrieve this model through Profile.LoadProfileSettings
        /// </summary>
        public Profile Profile { get; set; }
    }
}
