/*
 * Loads the chat state in one pass and reloads what open conversations and rooms missed while
 * offline. Bootstrap gets the chat client and the contacts, and hands them to Load. Load asks the
 * client for its bootstrap data and fills the conversation and room managers from it. Between
 * those steps, SetConversationRoomSnapShot gathers ids into two static sets that are shared under
 * one lock. A later Bootstrap with offlineReplay takes those ids over and reloads them on the UI
 * thread. Cleanup empties the sets without any reload.
 */
using System.Collections.Generic;
using System.Linq;
using RenveDex.Chat;
using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.Helpers
{
    /// <summary>
    /// Loads the favourite and recent conversations and the open rooms in one bootstrap call of the
    /// services client (native mode), and after a lost push connection replays what the open
    /// conversations and rooms missed.
    /// </summary>
    public static class ChatBootstrapHelper
    {
        /// <summary>
        /// Guards both snapshot sets and their references. ReplaySnapShot swaps in new sets, so
        /// every read or write of the fields goes through this lock.
        /// </summary>
        private static readonly object _lock = new object();
        // Conversation and room ids open when the push connection was lost.
        private static HashSet<string> _conversationSnapShot = new HashSet<string>();
        private static HashSet<string> _roomSnapShot = new HashSet<string>();

        /// <summary>
        /// Without a chat client this only logs and returns. With reloadUsers the contacts are
        /// fetched first, and Load runs inside that callback even when an error came back, using
        /// whatever contacts the callback supplied. Otherwise the contacts UserManager already
        /// holds are used.
        /// </summary>
        public static void Bootstrap(bool offlineReplay, bool reloadUsers)
        {
            IChatClient client;
            if (!ChimeClientManager.Instance.TryGetChatClient(out client))
            {
                LogManager.Instance.LogInfo("ChatBootstrapHelper::Bootstrap:: no chat client, cancel request.");
                return;
            }
            if (reloadUsers)
            {
                UserManager.Instance.LoadUserContacts((contacts, error) =>
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        LogManager.Instance.LogError("ChatBootstrapHelper::Bootstrap:: failed to load contacts: ", error);
                    }
                    Load(client, offlineReplay, contacts);
                }, true, true);
            }
            else
            {
                Load(client, offlineReplay, UserManager.Instance.GetUserContacts());
            }
        }

        /// <summary>
        /// A null contacts sequence leaves myContacts null rather than an empty set. Entries
        /// without a contact or profile are dropped, and duplicate profile ids collapse into one.
        /// </summary>
        private static void Load(IChatClient client, bool offlineReplay, IEnumerable<Contact> contacts)
        {
            var myContacts = contacts == null ? null
                : new HashSet<string>(contacts.Where(c => c != null && c.Profile != null).Select(c => c.Profile.Id));
            // The replay runs last, after the three loads in this callback. A failed bootstrap
            // only logs the error and its code, so the snapshot stays in place for a later
            // bootstrap with offlineReplay.
            client.BootStrap(visibility_t.visible, boot =>
            {
                LogManager.Instance.LogInfo("ChatBootstrapHelper::Bootstrap:: bootstrap received, offline replay = ", offlineReplay);
                TextConversationManager.Instance.LoadFavoriteConversations(client, boot.Favorites, myContacts);
                TextConversationManager.Instance.LoadRecentConversations(client, boot.Recent, myContacts);
                ChatRoomManager.Instance.LoadOpenChatRooms(boot.Rooms);
                if (offlineReplay)
                {
                    ReplaySnapShot();
                }
            }, (error, code) => LogManager.Instance.LogError("ChatBootstrapHelper::Bootstrap:: failed: ", error, " code ", code));
        }

        /// <summary>
        /// Reloads the messages of the conversations and rooms that were open when the connection
        /// was lost, then forgets them.
        /// </summary>
        private static void ReplaySnapShot()
        {
            HashSet<string> conversations, rooms;
            // Swapping in fresh sets under the lock hands the old ones to this call alone. Ids
            // snapshotted from now on go into the new sets and wait for the next replay.
            lock (_lock)
            {
                conversations = _conversationSnapShot;
                rooms = _roomSnapShot;
                _conversationSnapShot = new HashSet<string>();
                _roomSnapShot = new HashSet<string>();
            }
            // The reloads run on the UI dispatcher after this method returns. Only conversations
            // that still have a view model are reloaded, and a room id the manager no longer finds
            // is skipped.
            UIRunner.Instance.BeginInvoke(() =>
            {
                foreach (var viewModel in TextConversationManager.Instance.GetConversationViewModels().Where(vm => vm.Conversation != null && conversations.Contains(vm.Conversation.Id)))
                {
                    viewModel.LoadCurrentConversationMessages(true, false);
                }
                foreach (var roomId in rooms)
                {
                    var room = ChatRoomManager.Instance.GetRoom(roomId);
                    if (room != null)
                    {
                        ChatRoomManager.Instance.OpenRoom(room).LoadCurrentRoomMessages(true);
                    }
                }
            });
        }

        /// <summary>
        /// The snapshot is added to, not replaced, so ids from several losses before one replay add
        /// up. For example, {A,B} at one loss and {B,C} at the next give {A,B,C}. Conversations
        /// with an empty id are skipped.
        /// </summary>
        public static void SetConversationRoomSnapShot()
        {
            var conversations = TextConversationManager.Instance.GetConversationViewModels()
                .Where(vm => vm.Conversation != null && !string.IsNullOrEmpty(vm.Conversation.Id)).Select(vm => vm.Conversation.Id);
            // The unread map is keyed by the ids of the open rooms.
            var rooms = ChatRoomManager.Instance.GetUnreadCountsMention().Keys;
            lock (_lock)
            {
                _conversationSnapShot.UnionWith(conversations);
                _roomSnapShot.UnionWith(rooms);
            }
        }

        public static bool IsConversationRoomSnapShotEmpty()
        {
            lock (_lock)
            {
                return _conversationSnapShot.Count == 0 && _roomSnapShot.Count == 0;
            }
        }

        /// <summary>
        /// Drops the pending ids in place; nothing is reloaded.
        /// </summary>
        public static void Cleanup()
        {
            lock (_lock)
            {
                _conversationSnapShot.Clear();
                _roomSnapShot.Clear();
            }
        }
    }
}
