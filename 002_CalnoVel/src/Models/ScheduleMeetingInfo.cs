/*
 * Describes the scheduling details of one profile, read from a path-specific endpoint. The class
 * attribute tells the repository where to send requests and which model properties fill the URL,
 * while DeserializeFrom attributes map the JSON response keys onto the string and dial-in
 * properties.
 */
using System.Collections.Generic;
using CalnoVel.Managers;
using CalnoVel.Models.Attributes;
using CalnoVel.Models.Serialization;
using Endpoint = RenveDex.Managers.Endpoint;
using ScheduleMeetingInfoPath = RenveDex.Models.ScheduleMeetingInfoPath;

namespace CalnoVel.Models
{

    /// <summary>
    /// Binding pairs are given as placeholder name then property path: profile_id comes from
    /// Profile.Id and path comes from Path. Both must be set before the model is handed to a
    /// repository.
    /// </summary>
    [ResourceInfo("/schedule_meeting_support/{profile_id}/{path}",
        ServiceEndpoint = Endpoint.CCP,
        URLParameterBindings = new[] { "profile_id", "Profile.Id", "path", "Path" })]
    public class ScheduleMeetingInfo : EvmevoModel
    {
        ScheduleMeetingInfoPath _path;
        #region public methods

        // Path and Profile have no DeserializeFrom key; they are set by the caller and used for
        // URL expansion.
        public ScheduleMeetingInfoPath Path
        {
            get { return _path;}
            set { _path = value; }
        }

        public Profile Profile { get; set; }

        [DeserializeFrom("scheduling_address")]
        public string SchedulingAddress { get; set; }

        [DeserializeFrom("delegate_scheduling_email")]
        public string DelegateSchedulingEmail { get; set; }

        [DeserializeFrom("bridge_passcode")]
        public string BridgePasscode { get; set; }

        [DeserializeFrom("bridge_screenshare_url")]
        public string BridgeScreenshareUrl { get; set; }

        [DeserializeFrom("toll_dialin")]
        public string TollDialin { get; set; }

        [DeserializeFrom("toll_free_dialin")]
        public string TollFreeDialIn { get; set; }

        [DeserializeFrom("international_dialin_info_url")]
        public string InternationalDialinInfoUrl { get; set; }

        [DeserializeFrom("display_vanity_url")]
        public string DisplayVanityUrl { get; set; }

        [DeserializeFrom("display_vanity_url_prefix")]
        public string DisplayVanityUrlPrefix { get; set; }

        [DeserializeFrom("meeting_join_url")]
        public string MeetingJoinUrl { get; set; }

        [DeserializeFrom("meeting_id_for_display")]
        public string MeetingIdForDisplay { get; set; }

        [DeserializeFrom("vanity_url")]
        public string VanityUrl { get; set; }

        [DeserializeFrom("vanity_name")]
        public string VanityName { get; set; }

        // Maps the international_dialin_info array onto a list of DialIn entries.
        [DeserializeFrom("international_dialin_info")]
        public List<DialIn> DialIns { get; set; }

        public bool HasPremiumPotsEnabled => true;

        // False for both a null and an empty vanity_url.
        public bool HasVanityUrl => !string.IsNullOrEmpty(VanityUrl);

        #endregion
    }

}
