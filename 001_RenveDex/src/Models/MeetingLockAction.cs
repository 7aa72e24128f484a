/*
 * Locks or unlocks a meeting at the CCP endpoint. The URL is /meetings/{Meeting.Id}/lock when
 * IsLocked is true and /unlock otherwise, and the response fills Meeting.
 */
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using System;

namespace RenveDex.Models
{
    [ResourceInfo("/meetings/{id}/{action}", URLParameterBindings = new string[] { "id", "Meeting.Id", "action", "Action" }, ServiceEndpoint = Endpoint.CCP)]
    public class MeetingLockAction : EvmevoModel
    {
        // Derived only from IsLocked and has no setter.
        public string Action
        {
            get
            {
                if (IsLocked) { return "lock"; }
                else { return "unlock"; }
            }
        }

        public bool IsLocked { get; set; }

        [DeserializeFrom("/")]
        public Meeting Meeting { get; set; }
    }
}
