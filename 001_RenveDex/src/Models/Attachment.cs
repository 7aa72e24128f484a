/*
 * Builds the attachment model in one of two ways. A local file path gives the MIME type and byte
 * length, read from disk. A native attachment_t received with a message gives a relative download
 * URL, built from the conversation and message ids, and its thumbnail bytes, copied into managed
 * memory. Received attachments also record their message, their conversation and whether that
 * conversation is a room, and that flag picks the URL form.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using RenveDex.Chat;
using RenveDex.Helpers;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// A file sent with a message. A local file to be sent has only FileName (its full path);
    /// a received one also has the relay-relative Url it is downloaded from.
    /// </summary>
    public class Attachment : EvmevoModel, IAttachment
    {
        public Attachment()
        {
        }

        /// <summary>
        /// Reads the file when the object is built, so the path must exist. ContentType comes from
        /// the file extension through MimeMapping, and Url stays null because nothing here assigns
        /// it.
        /// </summary>
        public Attachment(string filePath)
        {
            FileName = filePath;
            ContentType = MimeMapping.GetMimeMapping(filePath);
            Size = (int)new FileInfo(filePath).Length;
        }

        [DeserializeFrom("content_type")]
        public string ContentType { get; set; }

        [DeserializeFrom("file_name")]
        public string FileName { get; set; }

        [DeserializeFrom("content_length")]
        public int Size { get; set; }

        [DeserializeFrom("url")]
        public string Url { get; set; }

        public byte[] ThumbnailBits { get; private set; }

        public string MessageID { get; private set; }

        public bool IsRoomAttachment { get; private set; }

        public string ConversationID { get; private set; }

        /// <summary>
        /// Matches the prefix without regard to case, so both "image/png" and "IMAGE/JPEG" count as
        /// images, and a null ContentType does not.
        /// </summary>
        public bool IsImage
        {
            get { return ContentType != null && ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// conversationId is the room id when isRoomAttachment is set.
        /// </summary>
        public static Attachment CreateInstance(attachment_t attachment, string messageId, string conversationId, bool isRoomAttachment)
        {
            // For room r1 and message m1 the Url becomes
            // /chat_rooms/r1/chat_room_messages/m1/attachment. Otherwise it takes the
            // text_conversations/text_messages form with the same two ids.
            var result = new Attachment
            {
                FileName = NativeHelper.StringFromNativeUtf8(attachment.file_name),
                ContentType = attachment.content_type,
                Size = (int)attachment.content_length,
                MessageID = messageId,
                ConversationID = conversationId,
                IsRoomAttachment = isRoomAttachment,
                Url = isRoomAttachment
                    ? string.Format("/chat_rooms/{0}/chat_room_messages/{1}/attachment", conversationId, messageId)
                    : string.Format("/text_conversations/{0}/text_messages/{1}/attachment", conversationId, messageId)
            };
            // The thumbnail is copied only when the native buffer pointer is set and its length is
            // above zero. In every other case ThumbnailBits stays null.
            var thumbnail = attachment.thumbnail;
            if (thumbnail.bits != IntPtr.Zero && thumbnail.length > 0)
            {
                result.ThumbnailBits = new byte[thumbnail.length];
                Marshal.Copy(thumbnail.bits, result.ThumbnailBits, 0, (int)thumbnail.length);
            }
            return result;
        }
    }
}
