/*
 * Fetches scheduling details for a profile from the CCP endpoint. The URL is built from Profile.Id
 * and Path, so both must be set before a request is made. The response fills the scheduling
 * addresses, bridge passcode, dial-in numbers, join and vanity URLs, and a list of international
 * dial-ins. Two derived flags then summarize what is available.
 */
using System;
using System.Collections.Generic;

using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;
using RenveDex.Managers;

namespace RenveDex.Models
{
    [ResourceInfo("/schedule_meeting_support/{profile_id}/{path}", URLParameterBindings = new string[] { "profile_id", "Profile.Id", "path", "Path" }, ServiceEndpoint = Endpoint.CCP)]
    public class ScheduleMeetingInfo : EvmevoModel
    {
        ScheduleMeetingInfoPath _path;
        // Supplies the {path} segment of the URL.
        public ScheduleMeetingInfoPath Path { get { return _path; } set { _path = value; } }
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

        // Fills DialIns from the international_dialin_info key, which is separate from the
        // international_dialin_info_url key behind InternationalDialinInfoUrl.
        [DeserializeFrom("international_dialin_info")]
        public List<DialIn> DialIns { get; set; }

        public bool HasPremiumPotsEnabled
        {
            get
            {
                // True only when both the toll-free number and the info URL are non-empty. For
                // example, a toll-free number with a null info URL gives false.
                return !String.IsNullOrEmpty(this.TollFreeDialIn) && !String.IsNullOrEmpty(this.InternationalDialinInfoUrl);
            }
        }

        public bool HasVanityUrl
        {
            get
            {
                // Only VanityUrl is checked. DisplayVanityUrl and VanityName do not affect the
                // result.
                return !String.IsNullOrEmpty(this.VanityUrl);
            }
        }
    }
}
