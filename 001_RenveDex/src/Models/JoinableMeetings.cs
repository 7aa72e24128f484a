/*
 * Wrapper whose meetings array in a reply deserializes into a Meeting list; its resource path is
 * empty.
 */
using System.Collections.Generic;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    [ResourceInfo("")]
    public class JoinableMeetings : EvmevoModel
    {
        [DeserializeFrom("meetings")]
        public List<Meeting> Meetings { get; set; }
    }
}
