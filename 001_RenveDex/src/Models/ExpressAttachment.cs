/*
 * Implements IAttachment from JSON read by Json.NET under camelCase keys.
 */
using Newtonsoft.Json;

namespace RenveDex.Models
{
    /// <summary>
    /// An attachment described by the web app in JSON; it carries no thumbnail.
    /// </summary>
    public class ExpressAttachment : IAttachment
    {
        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Always null and left out of JSON, so any code that reads attachments of this kind has to
        /// handle a missing thumbnail.
        /// </summary>
        [JsonIgnore]
        public byte[] ThumbnailBits { get { return null; } }

        [JsonProperty("messageId")]
        public string MessageID { get; set; }

        [JsonProperty("isRoomAttachment")]
        public bool IsRoomAttachment { get; set; }

        [JsonProperty("conversationId")]
        public string ConversationID { get; set; }
    }
}
