using System;
using System.IO;
using RenveDex.Chat;
using RenveDex.Managers;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// What text and room messages share: sender, content, attachment and, for search results,
    /// where the hit lives (parent) and which message it is (target).
    /// </summary>
    public class AbstractMessage : EvmevoModel, IAttachable
    {
        [DeserializeFrom("client_uuid")]
        [SerializeTo("client_uuid")]
        public string ClientUUID { get; set; }

        [DeserializeFrom("content")]
        [SerializeTo("content")]
        public string Content { get; set; }

        [DeserializeFrom("profile_id")]
        public string ProfileId { get; set; }

        [DeserializeFrom("profile")]
        public Profile Profile { get; set; }

        [DeserializeFrom("attachment")]
        public Attachment Attachment { get; set; }

        [DeserializeFrom("system_message?")]
        public bool IsSystemMessage { get; set; }

        public bool IsResult { get; set; }

        public bool IsFirst { get; set; }

        public bool IsLast { get; set; }

        public string DisplayName { get; set; }

        public string ParentId { get; set; }

        public resource_type_t ParentType { get; set; }

        public string TargetId { get; set; }

        public resource_type_t TargetType { get; set; }

        public string ProfileFullName
        {
            get { return Profile != null ? Profile.FullName : null; }
        }

        public bool IsOwnMessage
        {
            get
            {
                var me = UserManager.Instance.GetUser();
                return me != null && ProfileId == me.Id;
            }
        }

        public bool IsAttachmentOnly
        {
            get { return HasAttachmentOnly(Content, Attachment); }
        }

        /// <summary>
        /// True when an attachment is sent with no text of its own, or with only its file name.
        /// </summary>
        public static bool HasAttachmentOnly(string content, Attachment attachment)
        {
            return attachment != null && (string.IsNullOrWhiteSpace(content)
                || (attachment.FileName != null && content.Trim() == Path.GetFileName(attachment.FileName)));
        }
    }
}
