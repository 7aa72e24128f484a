using System.Collections.Generic;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// The participant list pushed on a call's roster channel; a higher Revision is newer.
    /// </summary>
    public class Roster : EvmevoModel
    {
        [DeserializeFrom("revision")]
        public int? Revision { get; set; }

        [DeserializeFrom("participations")]
        public List<RosterParticipation> Participations { get; set; }
    }
}
