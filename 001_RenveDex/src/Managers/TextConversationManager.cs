using System;
using System.Collections.Generic;
using System.Linq;
using RenveDex.Chat;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Models;
using RenveDex.ViewModels;

namespace RenveDex.Managers
{
    /// <summary>
    /// Owns one view model per conversation id, keeps them in step with the services client's
    /// pushes, and tells the main window through ConversationListChangedEvent where each goes in
    /// the recent and favourite lists (native mode).
    /// </summary>
    public class TextConversationManager : ITextConversationManager
    {
        private static readonly object _lock = new object();
        private static TextConversationManager _instance;
        private readonly Dictionary<string, ConversationViewModel> _viewModels = new Dictionary<string, ConversationViewModel>();

        public static TextConversationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new TextConversationManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private TextConversationManager()
        {
            EventManager.Instance.Register<ConversationUpdateEvent>(this, e => HandleConversationPush(e.Conversation, true));
            EventManager.Instance.Register<FavoriteConversationsChangedEvent>(this, e => WithChatClient(client => LoadFavoriteConversations(client, e.Conversations)));
            EventManager.Instance.Register<RecentConversationsChangedEvent>(this, e => WithChatClient(client => LoadRecentConversations(client, e.Conversations)));
        }

        private static void WithChatClient(Action<IChatClient> action)
        {
            IChatClient client;
            if (ChimeClientManager.Instance.TryGetChatClient(out client))
            {
                action(client);
            }
        }

        /// <summary>
        /// Tells the tray the unread total of conversations and rooms, on the UI thread since the
        /// tray icon changes with it.
        /// </summary>
        internal static void SendUnreadCount()
        {
            int total = Instance.GetUnreadCounts().Values.Sum()
                + (int)ChatRoomManager.Instance.GetUnreadCountsMention().Values.Sum(t => t.Item1);
            UIRunner.Instance.BeginInvoke(() => EventManager.Instance.Send(new UnreadCountEvent { TotalUnreadCount = total }));
        }

        private void SendListChange(ConversationListChangedEvent.ChangeAction action, ConversationViewModel viewModel, int position)
        {
            EventManager.Instance.Send(new ConversationListChangedEvent { Action = action, ConversationVM = viewModel, Position = position });
        }

        private ConversationViewModel Find(string convId)
        {
            ConversationViewModel viewModel = null;
            lock (_viewModels)
            {
                if (convId != null)
                {
                    _viewModels.TryGetValue(convId, out viewModel);
                }
            }
            return viewModel;
        }

        private List<ConversationViewModel> All()
        {
            lock (_viewModels)
            {
                return _viewModels.Values.ToList();
            }
        }

        public List<ConversationViewModel> GetConversationViewModels()
        {
            return All();
        }

        /// <summary>
        /// A new message moves a recent conversation to the top; a favourite keeps its place.
        /// </summary>
        public void HandleMessagePush(IncomingChatEvent arg)
        {
            var message = arg.ReceivedMessage;
            if (message == null || string.IsNullOrEmpty(message.ConversationId))
            {
                return;
            }
            bool isNewVM;
            var viewModel = GetOrAddConversation(message.ConversationId, arg.Conversation, out isNewVM);
            viewModel.UpdateMessage(message, true, true);
            bool isFavorite = viewModel.Conversation.IsFavorite;
            SendListChange(isNewVM ? ConversationListChangedEvent.ChangeAction.Added : ConversationListChangedEvent.ChangeAction.Updated,
                viewModel, isFavorite ? viewModel.Position : 0);
            SendUnreadCount();
        }

        public void HandleMessageReceiptEvent(MessageReceiptEvent arg)
        {
            var message = arg.ReceivedMessage;
            var viewModel = message == null ? null : Find(message.ConversationId);
            if (viewModel != null)
            {
                viewModel.UpdateMessage(message, false, false, true);
            }
        }

        public void HandleConversationPush(TextConversation conv, bool keepPosition)
        {
            if (conv == null || string.IsNullOrEmpty(conv.Id))
            {
                return;
            }
            bool isNewVM;
            var viewModel = GetOrAddConversation(conv.Id, conv, out isNewVM);
            SendListChange(isNewVM ? ConversationListChangedEvent.ChangeAction.Added : ConversationListChangedEvent.ChangeAction.Updated,
                viewModel, keepPosition ? viewModel.Position : 0);
            SendUnreadCount();
        }

        public ConversationViewModel GetOrAddConversation(string convId, TextConversation updateConv = null)
        {
            bool isNewVM;
            return GetOrAddConversation(convId, updateConv, out isNewVM);
        }

        /// <summary>
        /// An existing view model takes updateConv as its model when one is given.
        /// </summary>
        public ConversationViewModel GetOrAddConversation(string convId, TextConversation updateConv, out bool isNewVM)
        {
            ConversationViewModel viewModel;
            lock (_viewModels)
            {
                isNewVM = !_viewModels.TryGetValue(convId, out viewModel);
                if (isNewVM)
                {
                    viewModel = new ConversationViewModel(updateConv ?? new TextConversation { Id = convId });
                    _viewModels[convId] = viewModel;
                    return viewModel;
                }
            }
            if (updateConv != null)
            {
                viewModel.Conversation = updateConv;
            }
            return viewModel;
        }

        public ConversationViewModel GetViewModelForProfile(Profile receiver)
        {
            return receiver == null ? null : All().FirstOrDefault(vm => vm.Conversation != null && !vm.Conversation.IsGroupChat
                && vm.Conversation.Receiver != null && vm.Conversation.Receiver.Id == receiver.Id);
        }

        public void GetViewModelForProfileEx(Profile receiver, Action<ConversationViewModel> ok)
        {
            var viewModel = GetViewModelForProfile(receiver);
            if (viewModel != null)
            {
                ok(viewModel);
                return;
            }
            StartConversation(new[] { receiver.Id }, ok);
        }

        public void CleanupConversationViewModels()
        {
            List<ConversationViewModel> viewModels;
            lock (_viewModels)
            {
                viewModels = _viewModels.Values.ToList();
                _viewModels.Clear();
            }
            foreach (var viewModel in viewModels)
            {
                viewModel.Dispose();
            }
        }

        /// <summary>
        /// The app went to the background: the user is no longer typing anywhere.
        /// </summary>
        public void BackgroundsApp()
        {
            foreach (var viewModel in All())
            {
                viewModel.StopTyping();
            }
        }

        /// <summary>
        /// Registers the view model for its conversation, replacing and taking out of the lists any
        /// other view model kept for the same conversation (e.g. the one made while a draft tab
        /// started it). False when the conversation has no id yet.
        /// </summary>
        public bool AddAndRemoveOthers(ConversationViewModel conversationViewModel)
        {
            var conv = conversationViewModel == null ? null : conversationViewModel.Conversation;
            if (conv == null || string.IsNullOrEmpty(conv.Id))
            {
                return false;
            }
            ConversationViewModel other;
            lock (_viewModels)
            {
                _viewModels.TryGetValue(conv.Id, out other);
                _viewModels[conv.Id] = conversationViewModel;
            }
            if (other != null && other != conversationViewModel)
            {
                SendListChange(ConversationListChangedEvent.ChangeAction.Removed, other, 0);
            }
            return true;
        }

        public void HideActiveConversation(TextConversation conv)
        {
            if (conv == null || string.IsNullOrEmpty(conv.Id))
            {
                return;
            }
            WithChatClient(client =>
            {
                client.SetConversationVisibility(conv.Id, visibility_t.hidden,
                    () => LogManager.Instance.LogInfo("Conversation ", conv.Id, " hidden"),
                    (error, code) => LogManager.Instance.LogError("Failed to hide conversation ", conv.Id, ": ", error));
                client.CloseConversation(conv.Id);
            });
            var viewModel = Find(conv.Id);
            if (viewModel != null)
            {
                lock (_viewModels)
                {
                    _viewModels.Remove(conv.Id);
                }
                viewModel.CleanUp();
            }
            SendUnreadCount();
        }

        public void LoadRecentConversations(IChatClient chatClient, List<TextConversation> conversations, HashSet<string> myContacts = null)
        {
            LoadConversations(chatClient, conversations, myContacts);
        }

        public void LoadFavoriteConversations(IChatClient chatClient, List<TextConversation> list, HashSet<string> myContacts = null)
        {
            LoadConversations(chatClient, list, myContacts);
        }

        /// <summary>
        /// Opens each conversation for real-time messages and places it at its index in its list.
        /// </summary>
        private void LoadConversations(IChatClient chatClient, List<TextConversation> conversations, HashSet<string> myContacts)
        {
            if (conversations == null)
            {
                return;
            }
            for (int position = 0; position < conversations.Count; position++)
            {
                var conv = conversations[position];
                chatClient.OpenConversation(conv.Id);
                bool isNewVM;
                var viewModel = GetOrAddConversation(conv.Id, conv, out isNewVM);
                SetIsMyContact(viewModel, myContacts);
                SendListChange(isNewVM ? ConversationListChangedEvent.ChangeAction.Added : ConversationListChangedEvent.ChangeAction.Updated, viewModel, position);
            }
            SendUnreadCount();
        }

        private static void SetIsMyContact(ConversationViewModel viewModel, HashSet<string> myContacts)
        {
            var receiver = viewModel.Conversation.Receiver;
            if (myContacts != null && receiver != null && !viewModel.Conversation.IsGroupChat)
            {
                viewModel.IsMyContact = myContacts.Contains(receiver.Id);
            }
        }

        public TextConversation GetConversation(TextMessage message)
        {
            var viewModel = message == null ? null : Find(message.ConversationId);
            return viewModel == null ? null : viewModel.Conversation;
        }

        public TextConversation GetConversation(string[] receiverIds)
        {
            var viewModel = All().FirstOrDefault(vm => vm.Conversation != null && AreMembersOfConversation(receiverIds, vm.Conversation));
            return viewModel == null ? null : viewModel.Conversation;
        }

        public void MarkConversationMessageAsRead(TextMessage message, ConversationViewModel messageConv = null)
        {
            if (message == null || string.IsNullOrEmpty(message.ConversationId))
            {
                return;
            }
            var viewModel = messageConv ?? Find(message.ConversationId);
            WithChatClient(client => client.MarkMessageRead(message.ConversationId, message.Id, () =>
            {
                if (viewModel != null)
                {
                    UIRunner.Instance.BeginInvoke(() => viewModel.UnreadMessageCount = 0);
                }
                SendUnreadCount();
            }, (error, code) => LogManager.Instance.LogError("Failed to mark message ", message.Id, " as read: ", error)));
        }

        public void MarkConversationAsFavorite(TextConversation conversation, Action<bool> succeeded = null)
        {
            WithChatClient(client => client.MarkConversationFavorite(conversation.Id, () =>
            {
                conversation.IsFavorite = true;
                succeeded?.Invoke(true);
            }, (error, code) =>
            {
                LogManager.Instance.LogError("Failed to mark conversation ", conversation.Id, " as favorite: ", error);
                succeeded?.Invoke(false);
            }));
        }

        public void RemoveConversationFromFavorites(TextConversation conversation, Action<bool> succeeded = null)
        {
            WithChatClient(client => client.RemoveConversationFromFavorites(conversation.Id, () =>
            {
                conversation.IsFavorite = false;
                succeeded?.Invoke(true);
            }, (error, code) =>
            {
                LogManager.Instance.LogError("Failed to remove conversation ", conversation.Id, " from favorites: ", error);
                succeeded?.Invoke(false);
            }));
        }

        /// <summary>
        /// Starts (or gets back) the conversation with the given people; completed gets its view
        /// model, or null when the services client refused.
        /// </summary>
        public void StartConversation(string[] profileIDs, Action<ConversationViewModel> completed, bool notifyChanges = true,
            HashSet<string> myContacts = null, ConversationViewModel conversationVM = null)
        {
            IChatClient client;
            if (!ChimeClientManager.Instance.TryGetChatClient(out client))
            {
                completed?.Invoke(null);
                return;
            }
            client.StartConversation(profileIDs, conv =>
            {
                client.OpenConversation(conv.Id);
                bool isNewVM;
                ConversationViewModel viewModel;
                if (conversationVM != null)
                {
                    conversationVM.Conversation = conv;
                    isNewVM = Find(conv.Id) == null;
                    AddAndRemoveOthers(conversationVM);
                    viewModel = conversationVM;
                }
                else
                {
                    viewModel = GetOrAddConversation(conv.Id, conv, out isNewVM);
                }
                SetIsMyContact(viewModel, myContacts);
                if (notifyChanges)
                {
                    SendListChange(isNewVM ? ConversationListChangedEvent.ChangeAction.Added : ConversationListChangedEvent.ChangeAction.Updated,
                        viewModel, conv.IsFavorite ? viewModel.Position : 0);
                }
                completed?.Invoke(viewModel);
            }, (error, code) =>
            {
                LogManager.Instance.LogError("Failed to start a conversation with ", profileIDs.Length, " people: ", error);
                completed?.Invoke(null);
            });
        }

        /// <summary>
        /// True when the conversation's members other than the current user are exactly receiverIds.
        /// </summary>
        public bool AreMembersOfConversation(string[] receiverIds, TextConversation conversation)
        {
            if (receiverIds == null || conversation == null || conversation.Receivers == null)
            {
                return false;
            }
            var me = UserManager.Instance.GetUser();
            var wanted = new HashSet<string>(receiverIds.Where(id => me == null || id != me.Id));
            return wanted.SetEquals(conversation.Receivers.Select(p => p.Id));
        }

        public void UpdateConversationMuteOption(string convID, ConversationMuteOption muteOption)
        {
            WithChatClient(client => client.UpdateConversationMuteOption(convID, muteOption, () =>
            {
                var viewModel = Find(convID);
                if (viewModel != null)
                {
                    viewModel.Conversation.MuteOption = muteOption;
                }
            }, (error, code) => LogManager.Instance.LogError("Failed to update the notifications of conversation ", convID, ": ", error)));
        }

        public void UpdateConversation(TextConversation conversation)
        {
            var viewModel = conversation == null ? null : Find(conversation.Id);
            if (viewModel != null)
            {
                viewModel.Conversation = conversation;
            }
        }

        public Dictionary<string, int> GetUnreadCounts()
        {
            return All().Where(vm => vm.Conversation != null && vm.Conversation.Id != null)
                .ToDictionary(vm => vm.Conversation.Id, vm => vm.UnreadMessageCount);
        }
    }
}
