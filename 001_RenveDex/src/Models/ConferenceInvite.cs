using System.Collections.Generic;
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// Invite template request. Organizer, pin type, preferred dial-ins and the VTC flag go out;
    /// the full dial-in list, invite text and scheduling addresses come back. ConferencePinInfo
    /// goes both ways.
    /// </summary>
    [ResourceInfo("/templates/conference_invite", ServiceEndpoint = Endpoint.CCP)]
    public class ConferenceInvite : EvmevoModel
    {
        /// <summary>
        /// This is the organizer of the pin.
        /// </summary>
        [SerializeTo("OrganizerProfileId")]
        public string OrganizerProfileId { get; set; }

        /// <summary>
        /// Contains the type of the pin.
        /// </summary>
        [SerializeTo("ConferencePinType")]
        public string ConferencePinType { get; set; }

        /// <summary>
        /// Contains the pin for the conference.
        /// </summary>
        [SerializeTo("ConferencePinInfo"), DeserializeFrom("ConferencePinInfo")]
        public ConferenceInvitePinInfo ConferencePinInfo { get; set; }

        /// <summary>
        /// Contains a collection of preferred dialins ( dialins which user selected previously ).
        /// </summary>
        [SerializeTo("PreferredDialins")]
        public List<ConferenceInviteDialin> PreferredDialins { get; set; }

        /// <summary>
        /// Contains all possible dialins.
        /// </summary>
        [DeserializeFrom("Dialins")]
        public List<ConferenceInviteDialin> Dialins { get; set; }

        /// <summary>
        /// VTC ( video teleconferencing ) info.
        /// </summary>
        [SerializeTo("ShowVTCInfo")]
        public bool ShowVTCInfo { get; set; }

        /// <summary>
        /// Contains the invite text.
        /// </summary>
        [DeserializeFrom("InviteText")]
        public string InviteText { get; set; }

        /// <summary>
        /// Contains the system email addresses.
        /// </summary>
        [DeserializeFrom("SchedulingEmailAddresses")]
        public List<string> SchedulingEmailAddresses { get; set; }
    }
}
