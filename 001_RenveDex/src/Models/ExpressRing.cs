/*
 * JSON ring request naming a meeting and whether ringing is forced.
 */
using Newtonsoft.Json;

namespace RenveDex.Models
{
    public class ExpressRing
    {
        [JsonProperty("meetingId")]
        public string MeetingID { get; set; }
        
        [JsonProperty("forceRing")]
        public bool ForceRing { get; set; }
    }
}
