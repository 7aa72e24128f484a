/*
 * Newtonsoft JSON shape of a meeting invite: the PIN type as an EMeetingPINType, the invite text
 * and the scheduling email addresses.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RenveDex.Models
{
    public class ExpressMeetingInvite
    {
        [JsonProperty("pinType")]
        public EMeetingPINType PINType { get; set; }

        [JsonProperty("inviteText")]
        public string InviteText { get; set; }

        [JsonProperty("schedulingEmailAddresses")]
        public List<string> SchedulingEmailAddresses { get; set; }
    }
}
