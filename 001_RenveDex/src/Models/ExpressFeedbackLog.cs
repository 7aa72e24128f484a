/*
 * Newtonsoft JSON payload for a feedback log: the file travels as a base64 string beside the
 * context ID, meeting ID, file name and comments.
 */
using Newtonsoft.Json;

namespace RenveDex.Models
{
    public class ExpressFeedbackLog
    {
        [JsonProperty("contextID")]
        public string ContextID { get; set; }

        [JsonProperty("meetingID")]
        public string MeetingID { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("base64BinaryData")]
        public string Base64BinaryData { get; set; }

        [JsonProperty("comments")]
        public string Comments { get; set; }
    }
}
