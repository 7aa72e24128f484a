/*
 * TURN credentials requested at the root of the TURN endpoint: only the meeting ID is sent, and a
 * username, password, time-to-live and URI list come back.
 */
using System.Collections.Generic;
using RenveDex.Models.Attributes;
using RenveDex.Managers;
using RenveDex.Models.Serialization;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace RenveDex.Models
{
    [ResourceInfo("/", ServiceEndpoint = Endpoint.TURN)]
    public class TurnSession : EvmevoModel
    {
        [SerializeTo("meetingId")]
        public string MeetingId { get; set; }

        [DeserializeFrom("username")]
        public string Username { get; set; }

        [DeserializeFrom("password")]
        public string Password { get; set; }

        /// <summary>
        /// Has no mapping attribute, unlike every other field here.
        /// </summary>
        public string SignalingUrl { get; set; }

        [DeserializeFrom("ttl")]
        public long Ttl { get; set; }

        [DeserializeFrom("uris")]
        public List<string> Uris { get; set; }
    }
}
