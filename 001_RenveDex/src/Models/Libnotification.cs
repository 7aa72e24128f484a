/*
 * Newtonsoft JSON of a notification and its nested message data, with every key prefixed by an
 * underscore; timestamps stay strings rather than parsed dates.
 */
using System;
using RenveDex.Managers;
using Newtonsoft.Json;

namespace RenveDex.Models
{
    public class Libnotification
    {
        [JsonProperty("_id")]
        public string Id { get; set; }
        
        [JsonProperty("_type")]
        public string Type { get; set; }
        
        [JsonProperty("_title")]
        public string Title { get; set; }
        
        [JsonProperty("_content")]
        public string Content { get; set; }

        [JsonProperty("_createdOn")]
        public string CreatedOn { get; set; }

        /// <summary>
        /// Nested object under "_data"; stays null when the key is absent.
        /// </summary>
        [JsonProperty("_data")]
        public NotificationData Data { get; set; }
    }
    
    /// <summary>
    /// Message payload inside a notification: sender, content, conversation and room IDs, creation
    /// and update times, and flags for system messages and mentions.
    /// </summary>
    public class NotificationData
    {
        [JsonProperty("_id")]
        public string Id { get; set; }

        [JsonProperty("_sender")]
        public string Sender { get; set; }

        [JsonProperty("_content")]
        public string Content { get; set; }

        [JsonProperty("_createdOn")]
        public string CreatedOn { get; set; }

        [JsonProperty("_updatedOn")]
        public string UpdatedOn { get; set; }

        [JsonProperty("_isSystemMessage")]
        public bool IsSystemMessage { get; set; }

        [JsonProperty("_conversationId")]
        public string ConversationId { get; set; }

        [JsonProperty("_roomId")]
        public string RoomId { get; set; }

        [JsonProperty("_hasMentions")]
        public bool HasMentions { get; set; }
    }
}
