/*
 * Models a chat room message. Four CreateInstance factories build it from different sources: a
 * push notification, a native room message, a message the user composes locally, and a native
 * search result. The native factories decode UTF-8 content and parse the creation date, falling
 * back to DateTime.MinValue. They attach an attachment only when its file name is non-empty, and
 * convert native mentions through GetRoomMentions, which turns UTF-8 byte offsets into character
 * offsets. Equality prefers the server Id and falls back to ClientUUID. That lets a locally
 * composed message, which has only a ClientUUID, equal another instance carrying the same
 * ClientUUID.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using RenveDex.Models;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;
using RenveDex.Models.Repositories;
using RenveDex.Managers;
using RenveDex.Helpers;
using System.Collections.Generic;
using RenveDex.ViewModels;

namespace RenveDex.Models
{
    [ResourceInfo("/chat_rooms/{room_id}/chat_room_messages", RemoteType = "chat_room_message", URLParameterBindings = new string[] { "room_id", "ChatRoom.Id" })]
    [KnownType(typeof(MessageChatRoomResults))]
    public class ChatRoomMessage : AbstractMessage, IEquatable<ChatRoomMessage>
    {
        // Every factory goes through this constructor, so State starts as Sent unless a caller
        // changes it afterwards.
        public ChatRoomMessage()
        {
            State = MessageState.Sent;
        }

        // Returns null if the notification, its LibNotification, or its Data is missing. The
        // Profile built here holds only the sender id and the notification title as FullName, and
        // CreatedAt is left at its default.
        public static ChatRoomMessage CreateInstance(ExpressNotification notification)
        {
            if (notification == null || notification.LibNotification == null || notification.LibNotification.Data == null)
            {
                return null;
            }
            var libnotification = notification.LibNotification;
            var message = new ChatRoomMessage
            {
                Id = libnotification.Id,
                ClientUUID = string.Empty,
                Content = notification.FormattedContent,
                ProfileId = libnotification.Data.Sender,
                RoomId = libnotification.Data.RoomId,
                IsSystemMessage = libnotification.Data.IsSystemMessage,
                IsCurrentMentioned = libnotification.Data.HasMentions,
                Profile = new Profile
                {
                    Id = libnotification.Data.Sender,
                    FullName = libnotification.Title,
                },
            };
            return message;
        }

        // A flag counts as true only when it equals 1. The caller supplies clientUUID, so it can
        // carry the UUID of a locally composed copy and make the two equal through the ClientUUID
        // fallback.
        public static ChatRoomMessage CreateInstance(Chat.room_message_t roomMessage, string clientUUID)
        {
            var message = new ChatRoomMessage();
            message.Id = roomMessage.message_id;
            message.ClientUUID = clientUUID;
            message.Content = Helpers.NativeHelper.StringFromNativeUtf8(roomMessage.content);
            message.ProfileId = roomMessage.sender.profile_id;
            message.RoomId = roomMessage.room_id;
            message.IsSystemMessage = roomMessage.is_system_message == 1;
            message.IsCurrentMentioned = roomMessage.is_mentioned == 1;
            message.Profile = RenveDex.Models.Profile.CreateInstance(roomMessage.sender);
            DateTime createOn;
            // An unparsable or missing date yields DateTime.MinValue instead of throwing.
            message.CreatedAt = DateTime.TryParse(roomMessage.created_on_date, out createOn) ? createOn : DateTime.MinValue;
            // This must run after Content is decoded, because GetRoomMentions re-encodes that same
            // text to map byte offsets.
            message.ChatRoomMentions = ChatRoomMessage.GetRoomMentions(roomMessage.room_id, roomMessage.message_id, message.Content, roomMessage.mentions_list);
            var attachment = roomMessage.attachment;
            // An attachment is created only when its decoded file name is non-empty.
            if (!string.IsNullOrEmpty(Helpers.NativeHelper.StringFromNativeUtf8(attachment.file_name)))
            {
                message.Attachment = RenveDex.Models.Attachment.CreateInstance(attachment, roomMessage.message_id, roomMessage.room_id, true);
            }
            return message;
        }

        // This message has no server Id yet, only a fresh GUID as ClientUUID, so until an Id
        // arrives, equality falls back to that GUID. When HasAttachmentOnly returns true for the
        // content and attachment, Content is stored as an empty string. CreatedAt is local time.
        public static ChatRoomMessage CreateInstance(string roomId, string profileId, string content, RenveDex.Models.Attachment attachment = null, List<ChatRoomMention> mentions = null)
        {
            return new ChatRoomMessage
            {
                ClientUUID = Guid.NewGuid().ToString(),
                RoomId = roomId,
                ProfileId = profileId,
                Content = ChatRoomMessage.HasAttachmentOnly(content, attachment) ? string.Empty : content,
                Attachment = attachment,
                ChatRoomMentions = mentions,
                CreatedAt = DateTime.Now
            };
        }

        // RoomId comes from parent_id, and IsResult marks the message as a search hit. ClientUUID
        // and IsSystemMessage are not set here.
        public static ChatRoomMessage CreateInstance(Chat.search_message_result_t searchMessage)
        {
            var message = new ChatRoomMessage();
            message.Id = searchMessage.message_id;
            message.ProfileId = searchMessage.sender.profile_id;
            message.RoomId = searchMessage.parent_id;
            message.Content = Helpers.NativeHelper.StringFromNativeUtf8(searchMessage.content);;
            message.IsCurrentMentioned = searchMessage.is_mentioned == 1;
            message.IsResult = true;
            DateTime createOn;
            message.CreatedAt = DateTime.TryParse(searchMessage.created_on_date, out createOn) ? createOn : DateTime.MinValue;
            var attachment = searchMessage.attachment;
            if (!string.IsNullOrEmpty(Helpers.NativeHelper.StringFromNativeUtf8(attachment.file_name)))
            {
                message.Attachment = RenveDex.Models.Attachment.CreateInstance(attachment, searchMessage.message_id, searchMessage.parent_id, true);
            }
            message.Profile = RenveDex.Models.Profile.CreateInstance(searchMessage.sender);
            message.ChatRoomMentions = ChatRoomMessage.GetRoomMentions(searchMessage.parent_id, searchMessage.message_id, message.Content, searchMessage.mentions_list);
            return message;
        }

        // Walks a native array of mentions_count mention_t structs, starting at mentions.mentions
        // and stepping by their marshalled size. start_index and length are byte offsets into the
        // UTF-8 form of content, and they are converted to character counts. For example, in "é
        // @Al" the é takes 2 bytes, so a mention at byte 3 with length 3 gives index 2 and length
        // 3. The method returns an empty list when the pointer is zero or content is empty.
        // Offsets beyond the content bytes make GetCharCount throw.
        private static List<ChatRoomMention> GetRoomMentions(String roomID, String messageID, String content, Chat.mentions_list_t mentions)
        {
            var mentionsPtr = mentions.mentions;
            var result = new List<ChatRoomMention>();
            if (mentionsPtr == IntPtr.Zero || String.IsNullOrEmpty(content))
            {
                return result;
            }
            var contentBytes = System.Text.Encoding.UTF8.GetBytes(content);
            if (contentBytes != null)
            {
                for (var i = 0; i < (int)mentions.mentions_count; i++)
                {
                    Chat.mention_t mention = (Chat.mention_t)System.Runtime.InteropServices.Marshal.PtrToStructure(mentionsPtr, typeof(Chat.mention_t));
                    var length = System.Text.Encoding.UTF8.GetCharCount(contentBytes, (int)(mention.start_index), (int)mention.length);
                    var index = System.Text.Encoding.UTF8.GetCharCount(contentBytes, 0, (int)mention.start_index);
                    result.Add(ChatRoomMention.CreateInstance(mention, messageID, roomID, length, index));
                    // Advances to the next struct; the pointer must address at least
                    // mentions_count contiguous entries.
                    mentionsPtr = IntPtr.Add(mentionsPtr, System.Runtime.InteropServices.Marshal.SizeOf(typeof(Chat.mention_t)));
                }
            }
            return result;
        }

        // Different keys in each direction: it is sent as chat_room_mentions_attributes and read
        // back from chat_room_mentions.
        [SerializeTo("chat_room_mentions_attributes")]
        [DeserializeFrom("chat_room_mentions")]
        public List<ChatRoomMention> ChatRoomMentions { get; set; }

        [SerializeTo("all_chat_room_mentions")]
        [DeserializeFrom("all_chat_room_mentions")]
        public List<AllChatRoomMention> AllChatRoomMentions { get; set; }

        [SerializeTo("present_chat_room_mentions")]
        [DeserializeFrom("present_chat_room_mentions")]
        public List<PresentChatRoomMention> PresentChatRoomMentions { get; set; }

        // Starts as Sent from the constructor.
        public MessageState State { get; set; }

        // Returns null for other people's messages. For the user's own messages, Sending gives the
        // localized sending text, Error gives the fixed "Error!" text, and every other state gives
        // null.
        [Obsolete("use the VM DisplayState property instead")]
        public string StateForDisplay
        {
            get
            {
                if (!IsOwnMessage)
                {
                    return null;
                }
                // the UI should show sending state or error state. the success state does not need to be shown.
                switch (State)
                {
                    case MessageState.Sending:
                        return Properties.Resources.TextMessage_Sending;
                    case MessageState.Error:
                        return "Error!";
                }
                return null;
            }
        }


        public String ChatRoomName { get; set; }

        // Only code in this assembly can set this, as the factories do.
        public String RoomId { get; internal set; }

        public bool IsCurrentMentioned { get; internal set; }

        // Any object that is not a ChatRoomMessage becomes null through the cast and compares as
        // not equal.
        public override bool Equals(object obj)
        {
            return Equals(obj as ChatRoomMessage);
        }

        // When both Ids are non-empty, only the Ids decide, using an ordinal comparison, and
        // ClientUUID is ignored even if it differs. Otherwise both ClientUUIDs must be non-null
        // and ordinally equal.
        public bool Equals(ChatRoomMessage other)
        {
            if (other == null)
            {
                return false;
            }
            if (!String.IsNullOrEmpty(this.Id) && !String.IsNullOrEmpty(other.Id))
            {
                return String.Equals(this.Id, other.Id, StringComparison.Ordinal);
            }
            return this.ClientUUID != null && other.ClientUUID != null && String.Equals(this.ClientUUID, other.ClientUUID, StringComparison.Ordinal);
        }
    }
}
