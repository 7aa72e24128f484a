/*
 * Models a chat room, either deserialized from the service through its attribute-mapped properties
 * or built by CreateInstance from a native room_t struct. CreateInstance walks the native member
 * array and makes a Membership for each member. It also sorts a Contact for each member into
 * Subscribers or NonSubscribers by presence, then maps the desktop notification preference to
 * MuteOption. Unread mention counts are kept per profile id in MentionCounts, which is read and
 * written under a private lock. IsVisible and IsFirstItem raise property-change notifications for
 * bound views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace RenveDex.Models
{
    using Chat;
    using Attributes;
    using Serialization;
    using Helpers;
    using Managers;

    /// <summary>
    /// OpenChatRoom is declared as a known type so serializers that rely on KnownType can handle it
    /// where a ChatRoom is expected.
    /// </summary>
    [ResourceInfo("/chat_rooms", RemoteType="chat_room")]
    [KnownType(typeof(OpenChatRoom))]
    public class ChatRoom : EvmevoModel
    {
        /// <summary>
        /// Guards every read and write of MentionCounts in the two mention-count methods below.
        /// </summary>
        private Object lockObject = new Object();
        private bool _isFirstItem;
        /// <summary>
        /// Native UTF-8 strings are decoded through NativeHelper, and Leavable is set true whatever
        /// the native data says.
        /// </summary>
        public static ChatRoom CreateInstance(room_t room)
        {
            ChatRoom chatRoom = new ChatRoom();
            chatRoom.Id = room.room_id;
            chatRoom.Name = NativeHelper.StringFromNativeUtf8(room.name);
            chatRoom.IsVisible = (room.visibility == visibility_t.visible);
            chatRoom.IsMeetingRoom = (room.type == room_type_t.meeting_room);
            chatRoom.IsOpen = (room.invite_preference == room_invite_preference_t.all_members_invite); // Invite == Open, for now
            chatRoom.Leavable = true;
            chatRoom.UnreadCount = room.unread_count;
            // unread_mention is treated as a flag: only the value 1 counts as true.
            chatRoom.AnyUnreadMention = (room.unread_mention == 1);

            List<Membership> memberships = new List<Membership>();
            List<Contact> presentMembers = new List<Contact>();
            List<Contact> absentMembers = new List<Contact>();

            // members points at a contiguous native array of members_count structs; a null pointer
            // leaves all three lists empty.
            IntPtr pRoomMember = room.members;
            if (pRoomMember != IntPtr.Zero)
            {
                for (int i = 0; i < room.members_count; i++)
                {
                    // Turn each member IntPtr into a new RoomMember instance
                    room_member_t roomMember = (room_member_t)Marshal.PtrToStructure(pRoomMember, typeof(room_member_t));

                    profile_t member = roomMember.profile;
                    Membership membership = new Membership();

                    membership.MemberId = member.profile_id;
                    membership.ChatRoom = chatRoom;
                    // get profile from room_member_t
                    membership.ProfileId = member.profile_id;
                    membership.DisplayName = NativeHelper.StringFromNativeUtf8(member.display_name);
                    // Only administrator_role maps to Admin; every other native role becomes
                    // Standard.
                    membership.Role = roomMember.room_role == room_membership_role_t.administrator_role ? MembershipRole.Admin : MembershipRole.Standard;

                    memberships.Add(membership);

                    Contact contact = new Contact();
                    contact.Profile = Models.Profile.CreateInstance(member);
                    contact.IsAdmin = membership.Role == MembershipRole.Admin;

                    // An is_present of 0 means absent; any non-zero value counts as present.
                    if (roomMember.is_present == 0)
                    {
                        absentMembers.Add(contact);
                    }
                    else
                    {
                        presentMembers.Add(contact);
                    }

                    // Advance by the marshalled struct size to reach the next element, e.g. with a
                    // 40-byte struct the third member starts 80 bytes past the array start.
                    pRoomMember = IntPtr.Add(pRoomMember, Marshal.SizeOf(typeof(room_member_t)));
                }
            }
            chatRoom.ChatRoomMemberships = memberships;
            chatRoom.Subscribers = presentMembers;
            chatRoom.NonSubscribers = absentMembers;

            // Room Notification preferences
            IntPtr roomPreferencesP = ((room_preferences_t)Marshal.PtrToStructure(room.room_preferences, typeof(room_preferences_t))).notification_preferences;
            // Two dereferences: room_preferences points to a struct whose notification_preferences
            // field is itself a pointer to the actual preferences.
            notification_preferences_t actualRoomNotificationPreferences = (notification_preferences_t)Marshal.PtrToStructure(roomPreferencesP, typeof(notification_preferences_t));

            // Only the desktop setting is consulted; a value outside these three options leaves
            // MuteOption at its default.
            if (actualRoomNotificationPreferences.desktop_preferences == notification_preferences_options_t.always_notify)
            {
                chatRoom.MuteOption = ConversationMuteOption.Full;
            }
            else if (actualRoomNotificationPreferences.desktop_preferences == notification_preferences_options_t.never_notify)
            {
                chatRoom.MuteOption = ConversationMuteOption.Muted;
            }
            else if (actualRoomNotificationPreferences.desktop_preferences == notification_preferences_options_t.direct_only_notify)
            {
                chatRoom.MuteOption = ConversationMuteOption.OnlyDirect;
            }

            return chatRoom;
        }

        #region Serialized Properties
        [SerializeTo("client_uuid")]
        [DeserializeFrom("client_uuid")]
        public string ClientUuid { get; set; }

        /// <summary>
        /// Keyed by the profile id as a string, matching the lookups in the methods below.
        /// </summary>
        [DeserializeFrom("mention_counts")]
        public Dictionary<string, long> MentionCounts { get; set; }
        public bool AnyUnreadMention { get; set; }
        public long UnreadCount { get; set; }

        [SerializeTo("name")]
        [DeserializeFrom("name")]
        public string Name { get; set; }

        [DeserializeFrom("non_subscribers")]
        public List<Contact> NonSubscribers { get; set; }

        [DeserializeFrom("profile")]
        public Profile Profile { get; set; }

        [DeserializeFrom("subscribers")]
        public List<Contact> Subscribers { get; set; }

        [DeserializeFrom("chat_room_memberships")]
        public List<Membership> ChatRoomMemberships { get; set; }

        [DeserializeFrom("open")]
        public bool IsOpen { get; set; }

        [DeserializeFrom("auto_domain")]
        public string AutoDomain { get; set; }

        [DeserializeFrom("leavable")]
        public bool Leavable { get; set; }
        #endregion

        public bool IsMeetingRoom { get; set; }
        public ConversationMuteOption MuteOption { get; private set; }

        #region Unread Messages & Mentions
        /// <summary>
        /// Falls back to UnreadCount only when profile or MentionCounts is null. If both are
        /// present but the id has no entry, TryGetValue leaves result at 0, so an UnreadCount of 5
        /// with no entry for the profile returns 0.
        /// </summary>
        public long GetUnreadMentionCountForProfile(Profile profile)
        {
            long result = 0;

            if (profile != null && MentionCounts != null)
            {
                var profileId = profile.Id.ToString();

                lock (lockObject)
                {
                    MentionCounts.TryGetValue(profileId, out result);
                }
            }
            else
            {
                return UnreadCount;
            }
            return result;
        }

        /// <summary>
        /// Overwrites an existing entry only: an id not already in MentionCounts is not added, and
        /// a null MentionCounts makes this a no-op.
        /// </summary>
        public void SetUnreadCountForProfile(Profile profile, long count)
        {
            if (profile != null && profile.Id != null)
            {
                var profileId = profile.Id.ToString();

                lock (lockObject)
                {
                    if (MentionCounts != null && MentionCounts.ContainsKey(profileId))
                    {
                        MentionCounts[profileId] = count;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Defaults to true; the setter raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        private bool _isVisible = true;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (this._isVisible != value)
                {
                    this._isVisible = value;
                    RaisePropertyChanged(() => IsVisible);
                }
            }
        }

        /// <summary>
        /// Unlike IsVisible, a change to this flag raises no property-change notification.
        /// </summary>
        private bool _isMessageAllClicked = true;
        public bool IsMessageAllClicked
        {
            get { return _isMessageAllClicked; }
            set
            {
                if (this._isMessageAllClicked != value)
                {
                    this._isMessageAllClicked = value;
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool IsFirstItem
        {
            get
            {
                return _isFirstItem;
            }
            set
            {
                _isFirstItem = value;
                RaisePropertyChanged(() => IsFirstItem);
            }
        }
    }
}
