/*
 * Represents a mention of a profile inside a chat room message, either deserialized from the
 * service or built from a native mention_t. MarkRead posts a ChatRoomMentionReadAction through the
 * repository and copies the returned state back onto the mention. ChatRoomMentionReadAction binds
 * the mention's Id into its URL. AllChatRoomMention and PresentChatRoomMention are subclasses that
 * differ only in resource info.
 */
using System;
using System.Runtime.Serialization;

namespace RenveDex.Models
{
    using Chat;
    using Attributes;
    using Serialization;
    using Helpers;
    using Managers;
    using Repositories;

    [ResourceInfo("/chat_room_mentions", RemoteType = "chat_room_mentions")]
    [KnownType(typeof(AllChatRoomMention))]
    [KnownType(typeof(PresentChatRoomMention))]

    public class ChatRoomMention : EvmevoModel
    {
        /// <summary>
        /// Identifiers and display names for the special all-members and present-members mentions.
        /// </summary>
        public const string AllMentionID = "all";
        public const string PresentMentionID = "present";

        public const string AllMentionFullName = "All Members";
        public const string PresentMentionFullName = "Present Members";

        public static ChatRoomMention CreateInstance(mention_t mention)
        {
            ChatRoomMention mentionInstance = new ChatRoomMention();
            Profile profile = Models.Profile.CreateInstance(mention.member.profile);

            String replacement = NativeHelper.StringFromNativeUtf8(mention.replacement);

            mentionInstance.Profile = profile;
            mentionInstance.Length = replacement.Length;
            mentionInstance.Offset = -1;
            mentionInstance.Replacement = replacement;

            return mentionInstance;
        }

        /// <summary>
        /// Unlike the single-argument overload, position, message and room come from the caller,
        /// and Replacement is left null.
        /// </summary>
        public static ChatRoomMention CreateInstance(mention_t mention, string messageID, string roomID, int length, int offset)
        {
            ChatRoomMention mentionInstance = new ChatRoomMention();
            Profile profile = Models.Profile.CreateInstance(mention.member.profile);

            mentionInstance.Profile = profile;
            mentionInstance.Length = length;
            mentionInstance.Offset = offset;
            mentionInstance.MessageID = messageID;
            mentionInstance.RoomID = roomID;

            return mentionInstance;
        }

        #region Serialized Properties
        [DeserializeFrom("chat_room")]
        public ChatRoom ChatRoom { get; set; }

        [DeserializeFrom("chat_room_message")]
        public ChatRoomMessage ChatRoomMessage { get; set; }

        [SerializeTo("length")]
        [DeserializeFrom("length")]
        public int Length { get; set; }

        [SerializeTo("offset")]
        [DeserializeFrom("offset")]
        public int Offset { get; set; }

        private Profile _profile;
        /// <summary>
        /// Serialized as the profile's Id under profile_id rather than as a nested object.
        /// </summary>
        [SerializeRefPropertyTo("Id", "profile_id")]
        [DeserializeFrom("profile")]
        public Profile Profile
        {
            get { return _profile; }
            set
            {
                if ( _profile == value )
                    return;

                _profile = value;
            }
        }

        [DeserializeFrom("state")]
        public MentionState State { get; set; }

        [DeserializeFrom("noisy?")]
        public Boolean IsNoisy { get; set; }
        #endregion
        #region Intrinsic Properties
        public string Replacement { get; set; } //DO NOT SERIALIZE THIS VALUE!!!

        private string _roomID;
        /// <summary>
        /// Read from chat_room_id; where that is absent, the id of the ChatRoom.
        /// </summary>
        [DeserializeFrom("chat_room_id")]
        public string RoomID { get { return _roomID ?? ChatRoom?.Id; } private set { _roomID = value; } }
        public string MessageID { get; private set; }
        /// <summary>
        /// True only when a Profile is set and it belongs to the current user.
        /// </summary>
        public bool IsOwnMention { get { return Profile != null && Profile.IsCurrentUser; } }
        #endregion

        #region Actions
        /// <summary>
        /// Mark the mention as read, updating the instance.
        /// </summary>
        /// <returns>True if the mention was not opened before, false otherwise.</returns>
        public bool MarkRead()
        {
            // Only a saved mention (non-empty Id) still in the Unread state is sent; anything else
            // returns false without a request.
            if (!IsNew && State == MentionState.Unread)
            {
                LogManager.Instance.LogInfo("Mention ", this.Id, " is being set as read");

                // The success callback copies State and LockVersion from the returned mention and
                // UpdatedAt from the action itself; the true returned below reports only that the
                // request was issued, not that it succeeded.
                EvmevoRepository<ChatRoomMentionReadAction>.Instance.Create(new ChatRoomMentionReadAction(this),
                    (action) =>
                    {
                        this.State = action.Mention.State;
                        this.LockVersion = action.Mention.LockVersion;
                        this.UpdatedAt = action.UpdatedAt;

                        LogManager.Instance.LogInfo("ChatRoom: Mention ", this.Id, " has been set as read");
                    }, (err) =>
                    {
                        LogManager.Instance.LogError(string.Format("Error setting mention {0}'s state...", this.Id));

                        // On failure the error is logged and shown, and State stays Unread.
                        err.ShowGeneralError(true);
                    }, true);

                return true;
            }

            return false;
        }
        #endregion
        #region Internal classess & enums

        /// <summary>
        /// Unread is 0, so a newly constructed mention starts as Unread.
        /// </summary>
        public enum MentionState
        {
            Unread = 0,
            Read
        }
        #endregion
    }

    /// <summary>
    /// URLParameterBindings pairs the {mention_id} placeholder with the Mention.Id property path.
    /// </summary>
    [ResourceInfo("/chat_room_mentions/{mention_id}/read", RemoteType="chat_room_mention", URLParameterBindings = new[] { "mention_id", "Mention.Id" })]
    public class ChatRoomMentionReadAction : EvmevoModel
    {
        public ChatRoomMentionReadAction()
        {
        }

        public ChatRoomMentionReadAction(ChatRoomMention mention)
        {
            Mention = mention;
        }

        [DeserializeFrom("/")]
        public ChatRoomMention Mention { get; set; }
    }

    /// <summary>
    /// AllChatRoomMention and PresentChatRoomMention share the same resource path and differ only
    /// in RemoteType.
    /// </summary>
    [ResourceInfo("/present_chat_room_mentions", RemoteType="all_chat_room_mentions")]
    public class AllChatRoomMention : ChatRoomMention
    {
    }

    [ResourceInfo("/present_chat_room_mentions", RemoteType = "present_chat_room_mentions")]
    public class PresentChatRoomMention: ChatRoomMention
    {
    }
}
