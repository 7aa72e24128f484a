/*
 * Holds a message returned by a search, with fields from both text conversation messages and chat
 * room messages. It converts into either a TextMessage or a ChatRoomMessage. Both converters copy
 * the message's own content fields and take the target, parent, their types and the display name
 * from the MessageSearchResult passed in, so msr must not be null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using Microsoft.VisualBasic;

using RenveDex.Managers;
using RenveDex.ViewModels;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;


namespace RenveDex.Models
{
    public class MessageResult : AbstractMessage
    {
        [DeserializeFrom("text_conversation")]
        public TextConversation TextConversation { get; set; }

        [DeserializeFrom("client_uuid")]
        public string ClientUuid { get; set; }

        [DeserializeFrom("noisy?")]
        public bool IsNoisy { get; set; }

        [DeserializeFrom("state")]
        public MessageState State { get; set; }

        [DeserializeFrom("text_message_receipts")]
        public List<TextMessageReceipt> TextMessageReceipts { get; set; }

        /// <summary>
        /// Three separate mention lists are read from separate keys, but only ChatRoomMentions is
        /// copied by PraseToChatRoomMessage.
        /// </summary>
        [DeserializeFrom("chat_room_mentions")]
        public List<ChatRoomMention> ChatRoomMentions { get; set; }

        [DeserializeFrom("all_chat_room_mentions")]
        public List<ChatRoomMention> AllChatRoomMentions { get; set; }

        [DeserializeFrom("present_chat_room_mentions")]
        public List<ChatRoomMention> PresentChatRoomMentions { get; set; }

        /// <summary>
        /// Nullable, so a journal time or version that is never set stays null instead of getting a
        /// default value.
        /// </summary>
        [DeserializeFrom("journal_updated_at")]
        public DateTime? JournalUpdatedAt { get; set; }

        [DeserializeFrom("system_message")]
        public bool SystemMessage { get; set; }

        [DeserializeFrom("journal_version")]
        public int? JournalVersion { get; set; }

        /// <summary>
        /// Builds a TextMessage that carries IsNoisy, IsResult, State and TextMessageReceipts. The
        /// mention lists, journal fields, SystemMessage, ClientUuid and TextConversation are not
        /// carried over.
        /// </summary>
        public TextMessage PraseToTextMessage(MessageSearchResult msr)
        {
            return new TextMessage() 
            {
                Attachment = Attachment, 
                Channel = Channel, 
                Content = Content, 
                CreatedAt = CreatedAt, 
                Id = Id, 
                IsNoisy = IsNoisy, 
                IsResult = IsResult, 
                LockVersion = LockVersion, 
                Profile = Profile, 
                State = State, 
                TextMessageReceipts = TextMessageReceipts, 
                UpdatedAt = UpdatedAt, 
                UUID = UUID, 
                TargetId = msr.TargetId, 
                ParentId = msr.ParentId,
                TargetType = msr.TargetType,
                ParentType = msr.ParentType,
                DisplayName = msr.DisplayName
            };
        }

        /// <summary>
        /// Builds a ChatRoomMessage that carries ChatRoomMentions. Unlike the text form, it does
        /// not carry IsNoisy, IsResult or TextMessageReceipts, and AllChatRoomMentions and
        /// PresentChatRoomMentions are dropped.
        /// </summary>
        public ChatRoomMessage PraseToChatRoomMessage(MessageSearchResult msr)
        {
            return new ChatRoomMessage()
            {
                Attachment = Attachment,
                Channel = Channel,
                ChatRoomMentions = ChatRoomMentions,
                Content = Content,
                CreatedAt = CreatedAt,
                Id = Id,
                LockVersion = LockVersion,
                Profile = Profile,
                DisplayName = msr.DisplayName,
                State = State,
                UpdatedAt = UpdatedAt,
                UUID = UUID,
                TargetId = msr.TargetId,
                ParentId = msr.ParentId,
                TargetType = msr.TargetType,
                ParentType = msr.ParentType
            };
        }
    }
}
