/*
 * A conversation's members are built from the server JSON or from a native conversation_t through
 * CreateInstance. Receivers, Receiver, IsGroupChat and PresenceChannel are worked out again on
 * every read from Profiles and the user that UserManager reports, so nothing derived is cached.
 * Unread and missed-call counts live in two dictionaries keyed by profile id, behind one lock.
 * Reads fall back to SelfUnreadCount, the count the server sent for the signed-in user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using RenveDex.Chat;
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// A one-to-one or group conversation. Profiles holds every member including the signed-in
    /// user; Receivers holds the others. Unread and missed-call counts are kept per profile.
    /// </summary>
    [ResourceInfo("/text_conversations", RemoteType = "text_conversation")]
    public class TextConversation : EvmevoModel, IEquatable<TextConversation>
    {
        /// <summary>
        /// Guards both count dictionaries. Properties and methods take it only around dictionary
        /// access, never around SelfUnreadCount.
        /// </summary>
        private readonly object lockObject = new object();
        private readonly Dictionary<string, int> unreadCounts = new Dictionary<string, int>();
        private readonly Dictionary<string, int> unreadMissedCallCounts = new Dictionary<string, int>();
        private List<Profile> _profiles;

        [DeserializeFrom("profiles")]
        public List<Profile> Profiles
        {
            get { return _profiles; }
            // Receivers is computed from Profiles, so the setter raises change notices for both.
            // This lets bindings on either refresh after the list is replaced.
            set
            {
                _profiles = value;
                RaisePropertyChanged("Profiles");
                RaisePropertyChanged("Receivers");
            }
        }

        [DeserializeFrom("display_name")]
        public string DisplayName { get; set; }

        [DeserializeFrom("favorite?")]
        public bool IsFavorite { get; set; }

        [DeserializeFrom("unread_count")]
        public int SelfUnreadCount { get; set; }

        public ConversationMuteOption MuteOption { get; set; }

        public List<string> ProfileIds
        {
            get { return Profiles == null ? null : Profiles.Select(p => p.Id).ToList(); }
        }

        /// <summary>
        /// The members other than the signed-in user, or null while no member is known.
        /// </summary>
        public HashSet<Profile> Receivers
        {
            get
            {
                if (Profiles == null)
                {
                    return null;
                }
                // If no user is signed in, no profile is filtered out and every member counts as a
                // receiver. Each read builds a new set, and duplicate detection uses Profile's own
                // equality.
                var me = UserManager.Instance.GetUser();
                return new HashSet<Profile>(Profiles.Where(p => me == null || p.Id != me.Id));
            }
        }

        public Profile Receiver
        {
            get
            {
                var receivers = Receivers;
                // Example: Profiles [me, A] gives Receivers {A}, so Receiver is A. Profiles [me,
                // A, B] gives two receivers, so Receiver is null and IsGroupChat is true. An empty
                // member list gives null here too.
                return receivers != null && receivers.Count == 1 ? receivers.First() : null;
            }
        }

        public bool IsGroupChat
        {
            get
            {
                var receivers = Receivers;
                return receivers != null && receivers.Count > 1;
            }
        }

        /// <summary>
        /// The receiver's presence channel in a one-to-one conversation.
        /// </summary>
        public string PresenceChannel
        {
            get { return Receiver == null ? null : Receiver.PresenceChannel; }
        }

        public bool ShowMissedCallBadge
        {
            get
            {
                var me = UserManager.Instance.GetUser();
                int count;
                lock (lockObject)
                {
                    // A missing user, a user without an id, or no entry for that id all show no
                    // badge. Only a stored count above zero shows it.
                    return me != null && me.Id != null && unreadMissedCallCounts.TryGetValue(me.Id, out count) && count > 0;
                }
            }
        }

        /// <summary>
        /// A profile with no count of its own gets the count the server gave for the signed-in user.
        /// </summary>
        public int GetUnreadCountForProfile(Profile profile)
        {
            int count;
            lock (lockObject)
            {
                // A stored count is returned even when it is zero. The fallback applies only when
                // the profile is null, has no id, or was never set.
                if (profile != null && profile.Id != null && unreadCounts.TryGetValue(profile.Id, out count))
                {
                    return count;
                }
            }
            return SelfUnreadCount;
        }

        public void SetUnreadCountForProfile(Profile profile, int count)
        {
            if (profile == null || profile.Id == null)
            {
                return;
            }
            lock (lockObject)
            {
                unreadCounts[profile.Id] = count;
            }
            // Keeps the server-side count in step, so the fallback in GetUnreadCountForProfile
            // matches the signed-in user's stored count.
            if (profile.IsCurrentUser)
            {
                SelfUnreadCount = count;
            }
        }

        public void SetUnreadMissedCallCountForProfile(Profile profile, int count)
        {
            if (profile == null || profile.Id == null)
            {
                return;
            }
            lock (lockObject)
            {
                unreadMissedCallCounts[profile.Id] = count;
            }
            RaisePropertyChanged("ShowMissedCallBadge");
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TextConversation);
        }

        /// <summary>
        /// Equality and GetHashCode both defer to EvmevoModel, so the two stay consistent for
        /// dictionaries and sets.
        /// </summary>
        public bool Equals(TextConversation other)
        {
            return base.Equals((object)other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static TextConversation CreateInstance(conversation_t conversation)
        {
            var result = new TextConversation
            {
                Id = conversation.conversation_id,
                IsFavorite = conversation.is_favorite == 1,
                SelfUnreadCount = conversation.unread_count
            };

            var profiles = new List<Profile>();
            // Members come as a native array of conversation_member_t structures laid out back to
            // back. With a null pointer the loop is skipped.
            IntPtr pMember = conversation.members;
            if (pMember != IntPtr.Zero)
            {
                for (int i = 0; i < conversation.members_count; i++)
                {
                    var member = (conversation_member_t)Marshal.PtrToStructure(pMember, typeof(conversation_member_t));
                    var profile = Profile.CreateInstance(member.profile);
                    profile.PresenceChannel = member.presence_channel;
                    profiles.Add(profile);
                    // Each step moves forward by the marshalled size of one member. Example: a
                    // size of 16 with 3 members reads offsets 0, 16 and 32.
                    pMember = IntPtr.Add(pMember, Marshal.SizeOf(typeof(conversation_member_t)));
                }
            }
            // This is an empty list rather than null when there are no members. Receivers then
            // returns an empty set instead of null.
            result.Profiles = profiles;

            if (conversation.conversation_preferences != IntPtr.Zero)
            {
                var preferences = (conversation_preferences_t)Marshal.PtrToStructure(conversation.conversation_preferences, typeof(conversation_preferences_t));
                if (preferences.notification_preferences != IntPtr.Zero)
                {
                    var notification = (notification_preferences_t)Marshal.PtrToStructure(preferences.notification_preferences, typeof(notification_preferences_t));
                    switch (notification.desktop_preferences)
                    {
                        case notification_preferences_options_t.always_notify:
                            result.MuteOption = ConversationMuteOption.Full;
                            break;
                        case notification_preferences_options_t.direct_only_notify:
                            result.MuteOption = ConversationMuteOption.OnlyDirect;
                            break;
                        // Any desktop preference other than the two named ones maps to Muted. If
                        // either preferences pointer is null, MuteOption keeps its default.
                        default:
                            result.MuteOption = ConversationMuteOption.Muted;
                            break;
                    }
                }
            }
            return result;
        }
    }
}
