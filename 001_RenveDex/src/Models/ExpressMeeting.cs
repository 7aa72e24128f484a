/*
 * Meeting summary mapped by Newtonsoft from "id", "title" and "type" onto differently named
 * properties.
 */
using Newtonsoft.Json;

namespace RenveDex.Models
{
    public class ExpressMeeting
    {
        [JsonProperty("id")]
        public string MeetingID { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("type")]
        public string MeetingType { get; set; }
    }
}
