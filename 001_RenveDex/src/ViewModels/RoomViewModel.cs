/*
 * Backs the view of one chat room, holding the room model, its member lists, the text and
 * attachment being composed, the @-mention suggestions and the message list kept by the
 * conversation base class. Assigning ChatRoom is how room data flows in: unread state is copied at
 * once, and the member lists and every derived permission property are refreshed later on the UI
 * dispatcher. Commands created in the constructor route user actions to handlers that ask
 * ChimeClientManager for a chat client and pass it success and error callbacks; several of these
 * hop to the UI thread through UIRunner before they touch bound state. A send first puts a pending
 * message into the list, then on failure removes it, puts the text back into an empty input and
 * offers a retry. Dispose removes every EventManager registration made for this instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using RenveDex.ChimeServices;
using RenveDex.Chat;
using RenveDex.Controls;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Implements IDisposable so the owner can drop the EventManager registrations made in the
    /// constructor.
    /// </summary>
    public class RoomViewModel : AbstractConversationViewModel, IDisposable
    {
        private bool _showMentionPopup = false;
        private string _chatInput;
        private string _filterText;
        /// <summary>
        /// A non-empty path on its own is enough to enable sending, even with no text.
        /// </summary>
        private string _attachFilePath = null;
        /// <summary>
        /// Set to true by DoSend before a pending message is added, so the bound view can jump to
        /// the newest message.
        /// </summary>
        private bool _shouldScrollToBottom = false;
        private int _unreadMessageCount = 0;
        /// <summary>
        /// Mirrors the room's AnyUnreadMention flag and is cleared once the messages are marked as
        /// read.
        /// </summary>
        private bool _mention = false;
        private bool _settingsVisible = false;

        /// <summary>
        /// Replaced with a fresh copy on each member update rather than edited in place.
        /// </summary>
        private List<Contact> _subscribers = new List<Contact>();
        private List<Contact> _nonSubscribers = new List<Contact>();
        /// <summary>
        /// Readonly and refilled in place by UpdateMembers, so Contacts returns the same list
        /// instance for the life of this view model.
        /// </summary>
        private readonly List<Contact> _contacts = new List<Contact>();

        /// <summary>
        /// Serializes the failure handling in DoSend's error callback when more than one send fails
        /// at around the same time.
        /// </summary>
        private readonly object _lockReSend = new object();
        /// <summary>
        /// True from the moment the user confirms leaving until either callback of the
        /// remove-membership request runs.
        /// </summary>
        private bool isLeavingRoom = false;

        /// <summary>
        /// Set by UpdateMembers when the member count changes; it makes the FilterText setter
        /// rebuild the suggestions even for unchanged text, and UpdateMentions clears it.
        /// </summary>
        private bool _needRefreshMentions = false;

        /// <summary>
        /// Assigned by the view; a draft found before this is set waits in ContentDraft.
        /// </summary>
        private CustomRichTextBox _chatInputBox;

        /// <summary>
        /// Paragraph bound to the rich-text input; the failure path in DoSend puts the unsent
        /// paragraph back here.
        /// </summary>
        private Paragraph _contentBlock;
        /// <summary>
        /// Time of the last accepted "after" history request, used to allow at most one such
        /// request per second; it starts at construction time, so an "after" request within the
        /// first second is dropped.
        /// </summary>
        private DateTime dateTime = DateTime.Now;

        /// <summary>
        /// Kept so that a later load failure can close the previous "unable to retrieve" dialog
        /// before it shows a new one.
        /// </summary>
        private NotificationDialog _unableRetrieveMessagesDialog;

        private ChatRoom _chatRoom;
        /// <summary>
        /// Created on first read of ShowMuteNotificationSettingsCommand and reused after that.
        /// </summary>
        private ICommand _showNotificationSettingsCommand;
        /// <summary>
        /// Source of the mention popup; small rooms clear and refill it on every query, while large
        /// rooms fill it once and filter it through _mentionsView.
        /// </summary>
        private ObservableCollection<ChatRoomMention> _mentionContactsList = new ObservableCollection<ChatRoomMention>();
        /// <summary>
        /// Sorted and filtered default view over _mentionContactsList, built on the first mention
        /// query.
        /// </summary>
        private ICollectionView _mentionsView;

        /// <summary>
        /// The room id goes to the base class, and the ChatRoom setter then copies unread state and
        /// queues the member refresh on the dispatcher.
        /// </summary>
        public RoomViewModel(ChatRoom room) : base(room.Id)
        {
            ChatRoom = room;
            this.AddPersonCommand = new DelegateCommand(OnAddPerson);
            this.OpenConversationCommand = new DelegateCommandWithParam<Contact>(OnOpenConversation);
            this.SendClickCommand = new DelegateCommand(OnSendClick, CanExecuteSend);
            this.SendCommand = new DelegateCommandWithParam<SendChatRoomMessageEvent>(OnSend);
            this.EditMembersCommand = new DelegateCommand(OnEditMembers);
            this.ManageWebhooksCommand = new DelegateCommand(OnManageWebhooks);
            this.EditRoomCommand = new DelegateCommand(OnEditRoom);
            this.LoadRoomMessageHistoryCommand = new DelegateCommandWithParam<string>(OnLoadRoomMessageHistory);
            this.KeyDownCommand = new DelegateCommandWithParam<KeyEventArgs>(OnKeyDown);

            // Keeps the call button state in step with the state broadcast by other parts of the
            // app.
            EventManager.Instance.Register<RefreshCallButtonStatusEvent>(this, (status) =>
            {
                this.IsCallButtonEnabled = status.IsEnabled;
            });

            // A file picked while its attachment control is hidden is sent at once.
            EventManager.Instance.Register<TransferFilePatchEvent>(this, arg =>
            {
                // Plain string equality, so if the event path and AttachFilePath are both null
                // this still matches, and OnSendClick then sends only when ChatInput has
                // non-whitespace text.
                if (arg.FilePath == AttachFilePath)
                {
                    OnSendClick();
                }
            });

            // Must run after ChatRoom is set because it reads _chatRoom; ChatInputBox is still
            // null here, so any draft text is parked in ContentDraft.
            EnsureMessageDraftIsLoaded();
            // The bot flag is read once per view model, and CanManageWebhooks depends on it.
            EnsureBotFeatureEnabled();
        }

        /// <summary>
        ///     Gets the add person command.
        /// </summary>
        /// <value>
        ///     The add person command.
        /// </value>
        public ICommand AddPersonCommand { get; private set; }

        /// <summary>
        /// Takes the clicked Contact; bots, the current user and missing profiles are ignored by
        /// OnOpenConversation.
        /// </summary>
        public ICommand OpenConversationCommand { get; private set; }

        /// <summary>
        /// Its string argument chooses the direction: the localized "before" or "after" resource
        /// pages around loaded messages, and an empty value loads the next page by token.
        /// </summary>
        public ICommand LoadRoomMessageHistoryCommand { get; private set; }

        /// <summary>
        /// Enabled through CanExecuteSend, that is, when the text is not blank or an attachment
        /// path is set.
        /// </summary>
        public ICommand SendClickCommand { get; set; }

        /// <summary>
        /// Takes an event prepared by the view, which can carry mentions and the rich-text
        /// paragraph that DoSend restores on failure.
        /// </summary>
        public ICommand SendCommand { get; set; }

        /// <summary>
        ///     Gets the edit members command.
        /// </summary>
        /// <value>
        ///     The edit members command.
        /// </value>
        public ICommand EditMembersCommand { get; private set; }

        /// <summary>
        ///     Gets the manage webhooks command.
        /// </summary>
        /// <value>
        ///     The manage webhooks command.
        /// </value>
        public ICommand ManageWebhooksCommand { get; private set; }

        /// <summary>
        ///     Gets the edit room command.
        /// </summary>
        /// <value>
        ///     The edit room command.
        /// </value>
        public ICommand EditRoomCommand { get; private set; }

        /// <summary>
        /// Receives raw key events from the input so that Enter can send; see OnKeyDown.
        /// </summary>
        public ICommand KeyDownCommand { get; set; }

        /// <summary>
        ///     Gets the start group call command.
        /// </summary>
        /// <value>
        ///     The start group call command.
        /// </value>
        public ICommand StartGroupCallCommand
        {
            get
            {
                // A new command object is built on every read, unlike
                // ShowMuteNotificationSettingsCommand, which caches its instance.
                return new DelegateCommand(StartGroupCall);
            }
        }

        public ICommand LeaveRoomCommand
        {
            get
            {
                return new DelegateCommand(OnLeaveRoom);
            }
        }

        public ICommand CloseRoomCommand
        {
            get
            {
                // Hands the room to ChatRoomManager.DeleteActiveRoom; no chat client call is made
                // here.
                return new DelegateCommand(() => { ChatRoomManager.Instance.DeleteActiveRoom(_chatRoom); });
            }
        }

        public ICommand DeleteRoomCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Asks for confirmation first; button index 0 is Delete and index 1 is Cancel.
                    DialogHelper.Instance.ShowDialogEx(WindowManager.Instance.GetAppWindowViewModel(),
                        String.Format(Resources.RoomViewModel_DeleteRoomCommand_Delete_Chat_Room____0_, ChatRoom.Name),
                        String.Format(
                            Resources
                                .RoomViewModel_DeleteRoomCommand_Are_you_sure_you_want_to_permanently_delete_the_chat_room___0___,
                            ChatRoom.Name), null,
                        new[]
                        {
                            Resources.RoomViewModel_DeleteRoomCommand_Delete,
                            Resources.RoomViewModel_OnLoadRoomMessageHistory_Cancel
                        },
                        DialogHelper.WarningIcon, ret =>
                        {
                            IChatClient chatClient;
                            // Only the Delete button leads to a request, and only when a chat
                            // client can be obtained; otherwise the dialog just closes.
                            if (ret == 0 && ChimeClientManager.Instance.TryGetChatClient(out chatClient))
                            {
                                // The id is captured before the asynchronous call, so the log line
                                // refers to the room that was deleted even if ChatRoom is
                                // reassigned in the meantime.
                                var roomId = ChatRoom.Id;
                                chatClient.DeleteRoom(roomId, () =>
                                {
                                    LogManager.Instance.LogInfo(
                                        "MemberShipAction: Successfully deleted room ", roomId);

                                    // On success the tab showing this view model is closed; a
                                    // failure is only logged and no dialog is shown.
                                    EventManager.Instance.Send(new CloseTabEvent(this));
                                }, (error, code) =>
                                {
                                    LogManager.Instance.LogError(String.Format("Error deleting room {0}: {1}",
                                        roomId, error));
                                });
                            }
                        }, null, 1);
                });
            }
        }

        public ICommand JoinMeetingCommand
        {
            get
            {
                return new DelegateCommand(OnJoinMeeting);
            }
        }

        public ICommand ReturnToMeetingCommand
        {
            get
            {
                return new DelegateCommand(OnReturnToMeeting);
            }
        }

        public ICommand ShowMuteNotificationSettingsCommand
        {
            get
            {
                // Lazily created once; each run still builds a new RoomMuteNotificationsViewModel
                // for the current room.
                if (_showNotificationSettingsCommand == null)
                {
                    _showNotificationSettingsCommand = new DelegateCommand(() =>
                    {
                        RoomMuteNotificationsViewModel vm = new RoomMuteNotificationsViewModel(_chatRoom);
                        WindowManager.Instance.ShowModalWindow(typeof(RoomMuteNotificationsViewModel), true, vm);
                    });
                }

                return _showNotificationSettingsCommand;
            }
        }

        public bool IsAdded { get; set; } = false;

        public ChatRoom ChatRoom
        {
            get { return _chatRoom; }
            set
            {
                // Null is accepted: the unread fields then keep their old values, and the queued
                // UpdateMembers returns early.
                _chatRoom = value;

                if (_chatRoom != null)
                {
                    // Unread mention, mute option and unread count are copied at once so badges
                    // update without waiting for the dispatcher.
                    Mention = _chatRoom.AnyUnreadMention;
                    MuteOption = _chatRoom.MuteOption;

                    UnreadMessageCount = GetChatRoomUnReadMsgCount();
                }

                // The member rebuild and property notifications run later at Background priority,
                // so when the constructor returns the member lists are still empty.
                UIRunner.Instance.BeginInvoke(DispatcherPriority.Background, () =>
                {
                    UpdateMembers();
                    NotifyRoomChanges();
                });
            }
        }

        public bool IsSearchResult { get; set; } = false;
        public ObservableCollection<ChatRoomMention> MentionContactsList
        {
            get
            {
                return _mentionContactsList;
            }
            set
            {
                SetValueAndRaiseEvent(ref _mentionContactsList, value, () => MentionContactsList);
            }
        }

        public List<Contact> Subscribers
        {
            get
            {
                return _subscribers;
            }
            set
            {
                // UpdateMembers assigns a new list each time, so a binding sees a new instance
                // together with the change notification.
                _subscribers = value;
                base.RaisePropertyChanged(() => Subscribers);
            }
        }

        public List<Contact> NonSubscribers
        {
            get
            {
                return _nonSubscribers;
            }
            set
            {
                _nonSubscribers = value;
                base.RaisePropertyChanged(() => NonSubscribers);
            }
        }

        public List<Contact> Contacts
        {
            get
            {
                // Raises no change notification of its own; after a member update
                // NotifyRoomChanges raises IsALargeRoom, the value that depends on this count.
                return _contacts;
            }
        }

        public Boolean IsALargeRoom
        {
            get
            {
                // More than 50 members switches mention lookups to the local filtered view; for
                // example 51 members filter locally, while exactly 50 still ask the chat client on
                // each filter change.
                return _contacts.Count > 50;
            }
        }

        /// <summary>
        /// Holds draft text only until ChatInputBox is assigned.
        /// </summary>
        public String ContentDraft { get; set; }

        public CustomRichTextBox ChatInputBox
        {
            get
            {
                return _chatInputBox;
            }
            set
            {
                _chatInputBox = value;

                // A parked draft is copied into the box once and then cleared, so assigning the
                // box again does not bring the draft back.
                if (!String.IsNullOrEmpty(ContentDraft))
                {
                    _chatInputBox.Content = ContentDraft;

                    ContentDraft = null;
                }
            }
        }

        public string Title
        {
            get
            {
                // Empty rather than null while no room is set, so a binding never receives null.
                return ChatRoom == null ? string.Empty : ChatRoom.Name;
            }
        }

        public Boolean IsCurrentUserRoomOwner
        {
            get
            {
                Profile currentUser = UserManager.Instance.GetUser();
                // Ownership means the current user's profile equals the room's Profile; with no
                // signed-in user the answer is false.
                return currentUser != null && currentUser.Equals(ChatRoom.Profile);
            }
        }

        public Boolean IsCurrentUserRoomAdmin
        {
            get
            {
                Profile currentUser = UserManager.Instance.GetUser();
                // Admin status comes from the current user's own membership entry: no user, no
                // loaded memberships or no entry for this user all give false.
                if (currentUser != null && ChatRoom.ChatRoomMemberships != null)
                {
                    Membership currentUserMembership =
                        ChatRoom.ChatRoomMemberships.FirstOrDefault(x => x.MemberId == currentUser.Id);
                    if (currentUserMembership == null)
                    {
                        return false;
                    }

                    return currentUserMembership.Role == MembershipRole.Admin;
                }
                return false;
            }
        }

        public Boolean CanCurrentUserAddMembers
        {
            get
            {
                Profile currentUser = UserManager.Instance.GetUser();
                if (currentUser != null && ChatRoom.ChatRoomMemberships != null)
                {
                    var currentUserMembership =
                        ChatRoom.ChatRoomMemberships.FirstOrDefault(x => x.MemberId == currentUser.Id);
                    // Anyone may add members to an open room, and only admins may add them to a
                    // closed one; while memberships are not loaded the answer is false even for an
                    // open room.
                    return ChatRoom.IsOpen || IsCurrentUserRoomAdmin;
                }
                return false;
            }
        }

        public bool ShowMentionPopup
        {
            get
            {
                return _showMentionPopup;
            }
            set
            {
                SetValueAndRaiseEvent(ref _showMentionPopup, value, () => ShowMentionPopup);
            }
        }

        /// <summary>
        ///     Gets or sets the user name filter.
        /// </summary>
        /// <value>
        ///     The user name filter.
        /// </value>
        public String FilterText
        {
            get
            {
                return _filterText;
            }
            set
            {
                // Returns early for unchanged text unless a member change set
                // _needRefreshMentions, so assigning the same text after a membership change still
                // rebuilds the suggestions.
                if (string.Equals(value, _filterText) && !_needRefreshMentions)
                {
                    return;
                }

                _filterText = value;
                RaisePropertyChanged(() => FilterText);
                // For rooms of 50 or fewer members this calls the chat client synchronously on the
                // thread that sets the property.
                UpdateMentions();
            }
        }

        /// <summary>
        ///     Gets or sets the path of the file to attach.
        /// </summary>
        /// <value>
        ///     The path of the file to attach.
        /// </value>
        public string AttachFilePath
        {
            get
            {
                return _attachFilePath;
            }
            set
            {
                // Raises the change notification on every assignment, including null, which clears
                // the attachment.
                _attachFilePath = value;
                RaisePropertyChanged(() => AttachFilePath);
            }
        }

        public bool ShouldScrollToBottom
        {
            get
            {
                return _shouldScrollToBottom;
            }
            set
            {
                SetValueAndRaiseEvent(ref _shouldScrollToBottom, value, () => ShouldScrollToBottom);
            }
        }

        public int UnreadMessageCount
        {
            get
            {
                return _unreadMessageCount;
            }
            set
            {
                // The notification and the title refresh event go out only when the value actually
                // changes, so setting zero again broadcasts nothing.
                if (_unreadMessageCount == value)
                {
                    return;
                }

                _unreadMessageCount = value;
                RaisePropertyChanged(() => UnreadMessageCount);

                EventManager.Instance.Send(new RefreshEvmevoTitleEvent());
            }
        }

        public bool Mention
        {
            get
            {
                return _mention;
            }
            set
            {
                SetValueAndRaiseEvent(ref _mention, value, () => Mention);
            }
        }

        public Paragraph ContentBlock
        {
            get
            {
                return _contentBlock;
            }
            set
            {
                // DoSend's failure handler sets this back to the unsent paragraph to restore the
                // input.
                SetValueAndRaiseEvent(ref _contentBlock, value, () => ContentBlock);
            }
        }

        /// <summary>
        /// Set by the view; DoSend puts failed text back into the rich-text input only while this
        /// is true.
        /// </summary>
        public Boolean IsChatInputBoxEmpty { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the room settings is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [room settings visible]; otherwise, <c>false</c>.
        /// </value>
        public Boolean SettingsVisible
        {
            get
            {
                return _settingsVisible;
            }

            set
            {
                _settingsVisible = value;
                RaisePropertyChanged(() => SettingsVisible);
            }
        }
        public String ChatInput
        {
            get { return _chatInput; }
            set
            {
                // Plain-text input; CanExecuteSend reads it, and in meeting rooms DoSend restores
                // failed text here instead of into ContentBlock.
                _chatInput = value;
                RaisePropertyChanged(() => ChatInput);
            }
        }
        public Boolean IsMeetingWindowActive
        {
            get
            {
                // Queried live on each read; nothing in this class raises a change notification
                // for it.
                return MeetingManager.Instance.IsMeetingWindowActive();
            }
        }
        public Boolean CanMention
        {
            get
            {
                // Mentions are disabled for meeting rooms and while no room is set; UpdateMentions
                // returns early in both cases.
                return !(_chatRoom == null || _chatRoom.IsMeetingRoom);
            }
        }

        private bool _isBotFeatureEnabled;
        public bool IsBotFeatureEnabled
        {
            get
            {
                return _isBotFeatureEnabled;
            }
            // Raises nothing itself; EnsureBotFeatureEnabled raises the notifications after
            // setting it.
            private set
            {
                _isBotFeatureEnabled = value;
            }
        }

        public bool CanManageWebhooks
        {
            get
            {
                // Webhook management needs both the bot feature and admin status, so it is
                // refreshed together with them by NotifyRoomChanges and EnsureBotFeatureEnabled.
                return IsBotFeatureEnabled && IsCurrentUserRoomAdmin;
            }
        }

        public bool IsMessageAllMeetingRoom { get; set; }

        private void OnSendClick()
        {
            // Checked again here because the Enter key and TransferFilePatchEvent call this
            // directly and bypass the command's enablement.
            if (CanExecuteSend())
            {
                // Sends ChatInput with an empty mention list and no Paragraph, so a failed send
                // from here restores a null ContentBlock.
                OnSend(new SendChatRoomMessageEvent
                {
                    Content = ChatInput,
                    ChatRoomMentions = new List<ChatRoomMention>()
                });
            }
        }

        private void OnKeyDown(KeyEventArgs args)
        {
            // Enter sends unless Shift is the only modifier held; Shift+Enter falls through
            // unhandled, while Ctrl+Shift+Enter still sends.
            if (args.Key == Key.Return &&
                Keyboard.Modifiers != ModifierKeys.Shift)
            {
                OnSendClick();
                // Marking the routed event handled stops the Enter key from reaching the text box.
                args.Handled = true;
            }
        }

        private bool CanExecuteSend()
        {
            // For example, text of only spaces with no attachment gives false, and empty text with
            // an attachment path gives true.
            return !String.IsNullOrWhiteSpace(ChatInput) || !String.IsNullOrEmpty(AttachFilePath);
        }

        private void OnOpenConversation(Contact contact)
        {
            // Null contacts, contacts without a profile and bot profiles are rejected with a
            // logged error.
            if (contact == null || contact.Profile == null || contact.Profile.IsBot)
            {
                LogManager.Instance.LogError("RoomViewModel::OnOpenConversation: profile info provided not valid, cancel the request.");
                return;
            }

            Profile profile = contact.Profile;

            // Clicking on oneself does nothing; any other profile is announced through
            // ContactSelectedEvent.
            if (!profile.IsCurrentUser)
            {
                EventManager.Instance.Send(new ContactSelectedEvent(profile));
            }
        }

        private void OnLoadRoomMessageHistory(string str)
        {
            // Only one history load runs at a time, whichever direction it pages in.
            if (IsLoadingMessage || IsLoadingAfterMessage)
            {
                return;
            }

            // A non-empty argument is compared with the localized "before" and "after" strings;
            // any other non-empty value does nothing, and only an empty or null argument reaches
            // the token paging path.
            if (!String.IsNullOrEmpty(str))
            {
                if (str.Equals(Resources.RoomViewModel_OnLoadRoomMessageHistory_before))
                {
                    // Paging backwards needs an anchor, so with no messages loaded it does
                    // nothing; the first item of _messages is taken as the oldest.
                    if (_messages.Count <= 0)
                    {
                        return;
                    }
                    AbstractMessage firstMessage = _messages[0].Model;
                    IsLoadingMessage = true;

                    IChatClient chatClient;
                    if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
                    {
                        // The request is anchored on the oldest loaded message's CreatedAt and
                        // asks for ChimeClientManager.MessageDefaultLimit messages.
                        chatClient.GetRoomMessages(_chatRoom.Id, (result) =>
                        {
                            var resultMessages = result.messages;
                            if (resultMessages.Count > 0)
                            {
                                // not to use _messages as it should not be tampered with in IO thread
                                var alreadyLoadedMessages = _messages.ToList().Select(mvm => mvm.Model).ToList();
                                // The fetched page goes first and the loaded messages follow, so
                                // 20 fetched and 50 loaded make a 70-item list in that order.
                                var olderMessages = new List<AbstractMessage>(resultMessages);
                                olderMessages.AddRange(alreadyLoadedMessages);

                                LogManager.Instance.LogInfo(string.Format(
                                    "OnLoadRoomMessageHistory:: load older messages and update message in conv/room id = {0}, queue updateMessageCollection, count = {1}",
                                    Id, olderMessages.Count));
                                // The previously oldest message becomes the scroll target, which
                                // keeps the reader's place after the older messages are prepended;
                                // the last loaded message is used to detect when the update has
                                // finished.
                                AbstractMessage scrollToMessage = alreadyLoadedMessages.FirstOrDefault();
                                AbstractMessage lastMessage = alreadyLoadedMessages.LastOrDefault();

                                // The callback acts only when it receives the view model whose
                                // model equals the last loaded message; IsLoadingMessage is
                                // cleared there, on an empty result or on error.
                                this.UpdateMessageCollection(olderMessages, true, (mvm) =>
                                {
                                    if (lastMessage != null && mvm != null && lastMessage.Equals(mvm.Model))
                                    {
                                        if (scrollToMessage != null)
                                        {
                                            EventManager.Instance.Send(new ScrollToOffset()
                                            {
                                                UniqueId = scrollToMessage.ClientUUID != null ? scrollToMessage.ClientUUID : scrollToMessage.Id
                                            });
                                        }

                                        IsLoadingMessage = false;

                                        LogManager.Instance.LogInfo(string.Format(
                                            "OnLoadMessageHistory:: load older messages update message in conv/room id = {0}, done updateMessageCollection, count = {1}",
                                            Id, olderMessages.Count));
                                    }
                                }, false);
                            }
                            else
                            {
                                IsLoadingMessage = false;
                            }
                        }, (error, code) =>
                        {
                            // A failed backward load only clears the flag; no dialog is shown.
                            IsLoadingMessage = false;
                        }, firstMessage.CreatedAt, null, null, ChimeClientManager.MessageDefaultLimit);
                    }
                }
                else if(str.Equals(Resources.RoomViewModel_OnLoadRoomMessageHistory_after))
                {
                    if (_messages.Count <= 0)
                    {
                        return;
                    }

                    AbstractMessage lastMessage = _messages.Last().Model;
                    // Paging forward uses the last message as its anchor, so a last message
                    // without an Id stops the request.
                    if (lastMessage.Id == null)
                    {
                        return;
                    }

                    IsLoadingAfterMessage = true;
                    DateTime dt = DateTime.Now;
                    // Requests no more than 1 second apart are dropped, and dateTime moves only
                    // for accepted ones; with clicks every 0.5 s starting at 0 s, those at 0 s and
                    // 1.5 s pass, while those at 0.5 s and 1.0 s are dropped.
                    if (dt.Subtract(dateTime).TotalSeconds <= 1)
                    {
                        IsLoadingAfterMessage = false;
                        return;
                    }
                    dateTime = dt;

                    IChatClient chatClient;
                    if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
                    {
                        chatClient.GetRoomMessages(_chatRoom.Id, (result) =>
                        {
                            // An empty result means nothing newer exists, so the flag is cleared
                            // and NoMessageAfterEvent is sent on the UI thread.
                            if (result.messages.Count == 0)
                            {
                                IsLoadingAfterMessage = false;
                                UIRunner.Instance.BeginInvoke(() => EventManager.Instance.Send(new NoMessageAfterEvent()));
                                return;
                            }
                            // not to use _messages as it should not be tampered with in IO thread
                            var alreadyLoadedMessages = _messages.ToList().Select(mvm => mvm.Model).ToList();
                            var newerMessages = new List<AbstractMessage>(result.messages);
                            // Newer messages are appended after the loaded ones, the reverse of
                            // the backward branch.
                            alreadyLoadedMessages.AddRange(newerMessages);

                            LogManager.Instance.LogInfo(string.Format(
                                "OnLoadRoomMessageHistory:: load newer messages and update message in conv/room id = {0}, queue updateMessageCollection, count = {1}",
                                Id, newerMessages.Count));
                            // lastMessage now points to the newest fetched message, so completion
                            // is detected on it and the view scrolls to it.
                            lastMessage = alreadyLoadedMessages.LastOrDefault();

                            this.UpdateMessageCollection(alreadyLoadedMessages, true, (mvm) =>
                            {
                                if (lastMessage != null && mvm != null && lastMessage.Equals(mvm.Model))
                                {
                                    if (lastMessage != null)
                                    {
                                        EventManager.Instance.Send(new ScrollToOffset()
                                        {
                                            UniqueId = lastMessage.ClientUUID != null ? lastMessage.ClientUUID : lastMessage.Id
                                        });
                                    }

                                    IsLoadingAfterMessage = false;

                                    LogManager.Instance.LogInfo(string.Format(
                                        "OnLoadMessageHistory:: load newer messages update message in conv/room id = {0}, done updateMessageCollection, count = {1}",
                                        Id, newerMessages.Count));
                                }
                            }, false);
                        }, (error, code) =>
                        {
                            IsLoadingAfterMessage = false;
                        }, null, lastMessage.CreatedAt, null, ChimeClientManager.MessageDefaultLimit);
                    }
                }

                return;
            }

            // Token paging runs only while the command exists, paging is enabled and more pages
            // remain.
            if (LoadRoomMessageHistoryCommand != null && CanExecuteLoadMessageHistory && !_hasLoadedAllPages)
            {
                IsLoadingMessage = true;
                // Disabling paging here blocks repeated triggers while the request is in flight;
                // the error path turns it back on.
                CanExecuteLoadMessageHistory = false;

                var roomId = ChatRoom.Id;
                IChatClient chatClient;

                if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
                {
                    // Null when nothing is loaded yet, which marks this request as the first page.
                    var oldestDate = _messages.Count < 1 ? null : _messages.First().Model.CreatedAt as DateTime?;
                    chatClient.GetRoomMessages(roomId, (result) =>
                    {
                        var messages = result.messages;
                        _nextPageToken = result.next;
                        // Completion needs both an earlier message and an empty next token, so a
                        // first page from an empty list never marks the history complete.
                        _hasLoadedAllPages = (oldestDate != null) && string.IsNullOrEmpty(result.next);

                        LogManager.Instance.LogInfo(string.Format("OnLoadRoomMessageHistory:: update message in conv/room id = {0}, queue updateMessageCollection, count = {1}", Id, messages.Count));
                        this.UpdateMessageCollection(result.messages, false);
                    }, (error, code) =>
                    {
                        LogManager.Instance.LogError(
                            String.Format("OnLoadRoomMessageHistory:: error loading messages for room {0}; date reference {1}: {2} ",
                            roomId, oldestDate, error));
                        // On error, paging is turned back on, and an earlier failure dialog is
                        // closed before a new one is shown.
                        IsLoadingMessage = false;
                        CanExecuteLoadMessageHistory = true;
                        ClearUnableRetrieveMessagesDialog();
                        var buttonResources = new System.String[] { Properties.Resources.RoomViewModel_OnLoadRoomMessageHistory_Retry, Properties.Resources.RoomViewModel_OnLoadRoomMessageHistory_Cancel };
                        DialogHelper.Instance.ShowDialogEx(this, Properties.Resources.RoomViewModel_OnLoadRoomMessageHistory_Unable_to_Retrieve_Messages,
                            Properties.Resources.RoomViewModel_OnLoadRoomMessageHistory_Communication_with_the_Evmevo_server_took_too_long_, String.Empty, buttonResources,
                            DialogHelper.ErrorIcon, (ret) =>
                        {
                            // Retry (index 0) resets the token and the completion flag, empties
                            // the list and starts again from the first page through the
                            // empty-argument path.
                            if (ret == 0)
                            {
                                _nextPageToken = null;
                                _hasLoadedAllPages = false;
                                _messages.Clear();
                                OnLoadRoomMessageHistory(String.Empty);
                            }
                        }, (NotificationDialog dialog) => { _unableRetrieveMessagesDialog = dialog; });
                    }, null, null, _nextPageToken);
                }
            }
        }

        /// <summary>
        /// Checks run in this order: messaging permission, attachment permission, file check, text
        /// size check; the message is then built and sent, and the inputs are cleared.
        /// </summary>
        public void OnSend(SendChatRoomMessageEvent evt)
        {
            Profile user = UserManager.Instance.GetUser();
            bool hasTextMessage = !String.IsNullOrEmpty(evt.Content);
            var allowSend = true;

            // check if the user has permission to send any kind of messages in this organization
            if (user != null && !user.IsPermissionEnabled(PermissionEnum.Messaging))
            {
                RolePermissionHelper.ShowRolePermissionDisabledDialog(Resources.RoomViewModel_OnSend_Your_administrator_has_disabled_sending_and_receiving_messages_);
                return;
            }

            Attachment messageAttachment = null;
            if (!String.IsNullOrEmpty(AttachFilePath))
            {
                // this check only applies if the user does have IsMessageEnabled
                if (user != null && user.ProfilePermissions != null && user.IsPermissionEnabled(PermissionEnum.Messaging) && !user.IsPermissionEnabled(PermissionEnum.Attachments))
                {
                    // A blocked attachment returns before anything is cleared, so the text and the
                    // file stay in the input.
                    RolePermissionHelper.ShowRolePermissionDisabledDialog(Resources.RoomViewModel_OnSend_You_administrator_has_disabled_sending_messages_that_include_attachments_);
                    return;
                }

                // Three outcomes: true attaches the file; false with retCode 1 lets the user pick
                // another file and returns unsent; any other false result continues without an
                // attachment, so the text alone can still be sent.
                int retCode = int.MinValue;
                if (CheckFileInfo(AttachFilePath, hasTextMessage, out retCode))
                {
                    messageAttachment = new Attachment(AttachFilePath);
                }
                else if (retCode == 1)
                {
                    // The newly picked path replaces the old one, and the input is left as it was
                    // for the user to send again.
                    AttachFilePath = DialogHelper.Instance.ShowFileDialog();
                    return;
                }
            }

            if (hasTextMessage)
            {
                // ensure message length is valid
                EnsureMessageSizeIsValid(evt.Content, out allowSend);
            }

            if (allowSend)
            {
                ChatRoomMessage sendingMessage = ChatRoomMessage.CreateInstance(_chatRoom.Id, user.Id, evt.Content,
                    messageAttachment, evt.ChatRoomMentions);
                // The sender's profile is set on the local copy so the pending message shows its
                // author before the server replies.
                sendingMessage.Profile = user;

                DoSend(evt, sendingMessage);
            }

            // Reached whether or not the message was sent, clearing the paragraph, the attachment
            // path and the plain text.
            ContentBlock = null;
            AttachFilePath = null;
            ChatInput = null;
        }

        private bool ErrorHandled(IEvmevoRepositoryError err)
        {
            // Code 403 shows the "removed from this room" message and 404 shows "room closed";
            // both remove the room from the active rooms and return true, and any other code
            // returns false without showing anything.
            if (err.Code == 403 || err.Code == 404)
            {
                DialogHelper.Instance.ShowDialogEx(WindowManager.Instance.GetAppWindowViewModel(),
                    Resources.RoomViewModel_ErrorHandled_Error,
                    err.Code == 403
                        ? Resources.RoomViewModel_ErrorHandled_You_have_been_removed_from_this_room_
                        : Resources.RoomViewModel_ErrorHandled_This_room_has_been_closed_, null,
                    new[]
                    {
                        Resources.RoomViewModel_DoSend_OK
                    },
                    DialogHelper.ErrorIcon);

                ChatRoomManager.Instance.DeleteActiveRoom(_chatRoom);

                return true;
            }

            return false;
        }

        private void OnAddPerson()
        {
            // The selector receives the current members' profiles; the selection is read after the
            // modal call returns, and a null selection adds nobody.
            var contactSelectorVm = new ContactSelectViewModel(DialogType.Room, this.ChatRoom.Name,
                this.Contacts.Select(x => x.Profile).ToList());
            WindowManager.Instance.ShowModalWindow(typeof(ContactSelectViewModel), true, contactSelectorVm,
                typeof(AppWindowViewModel));

            if (contactSelectorVm.SelectedProfiles != null)
            {
                // The ids are added with one request per profile; see AddMembersToRoom.
                AddMembersToRoom(contactSelectorVm.SelectedProfiles.Select(x => x.Id).ToList());
            }

        }

        private void OnEditMembers()
        {
            // The dialog gets the whole ChatRoom model rather than this view model.
            var viewModel = new EditMembersViewModel(ChatRoom);
            WindowManager.Instance.ShowModalWindow(typeof(EditMembersViewModel), true, viewModel,
                typeof(AppWindowViewModel));
        }

        private void OnManageWebhooks()
        {
            var viewModel = new ManageWebhooksViewModel(_chatRoom);
            WindowManager.Instance.ShowModalWindow(typeof(ManageWebhooksViewModel), true, viewModel,
                typeof(AppWindowViewModel));
        }

        private void OnEditRoom()
        {
            var viewModel = new EditRoomViewModel(ChatRoom);
            WindowManager.Instance.ShowModalWindow(typeof(EditRoomViewModel), true, viewModel,
                typeof(AppWindowViewModel));
        }

        private void OnLeaveRoom()
        {
            if (_chatRoom == null)
            {
                return;
            }

            // Rooms that are not leavable show an explanation naming the room's AutoDomain and
            // return without asking.
            if (!_chatRoom.Leavable)
            {
                DialogHelper.Instance.ShowDialogEx(WindowManager.Instance.GetAppWindowViewModel(),
                       Resources.RoomViewModel_OnLeaveRoom_Cannot_Leave_Room,
                       String.Format(
                           Resources.RoomViewModel_OnLeaveRoom_This_room_includes_everyone_in_the__0__domain__You_cannot_leave_the_room_,
                           _chatRoom.AutoDomain), null,
                       new[]
                       {
                            Resources.RoomViewModel_DoSend_OK
                       },
                       DialogHelper.WarningIcon);
                return;
            }

            DialogHelper.Instance.ShowDialogEx(WindowManager.Instance.GetAppWindowViewModel(),
                String.Format(Resources.RoomViewModel_OnLeaveRoom_Leave_Chat_Room____0_, ChatRoom.Name),
                String.Format(
                    Resources
                        .RoomViewModel_OnLeaveRoom_Are_you_sure_you_want_to_permanently_leave_the_chat_room___0____,
                    ChatRoom.Name),
                Resources.RoomViewModel_OnLeaveRoom_By_leaving_this_chat_room__you_will_no_longer_have_access_to_it_,
                new[]
                {
                    Resources.RoomViewModel_OnLeaveRoom_Leave,
                    Resources.RoomViewModel_OnLoadRoomMessageHistory_Cancel
                },
                DialogHelper.QuestionIcon,
                value =>
                {
                    // Index 0 is the Leave button; any other result leaves the room unchanged.
                    if (value == 0)
                    {
                        isLeavingRoom = true;
                        // The room and user are captured before the request so the call uses the
                        // values that were current when the user confirmed.
                        var room = _chatRoom;
                        var currentUser = UserManager.Instance.GetUser();
                        IChatClient chatClient;
                        if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
                        {
                            chatClient.RemoveMembershipInRoom(room.Id, currentUser.Id, () =>
                            {
                                LogManager.Instance.LogInfo(string.Format("MemberShipAction: Successfully deleted member {0}", currentUser.Id));
                                ChatRoomManager.Instance.DeleteActiveRoom(_chatRoom);
                                isLeavingRoom = false;
                            }, (error, code) =>
                            {
                                LogManager.Instance.LogError(string.Format("Error deleting member: {0}", error));

                                // Code 1047 is shown as the localized "at least one administrator"
                                // message; any other failure shows the server's error text.
                                String displayError = (code == 1047) ? Resources.RoomViewModel_OnLeaveRoom_Rooms_must_have_at_least_one_administrator_
                                        : error;

                                DialogHelper.Instance.ShowDialogEx(this, Resources.RoomViewModel_ErrorHandled_Error,
                                    displayError, null,
                                    new[]
                                    {
                                        Resources.EditMembersViewModel_OnRemoveMembers_OK
                                    },
                                    DialogHelper.ErrorIcon);

                                isLeavingRoom = false;
                            });
                        }
                    }
                }, null, 1);
        }

        private void OnJoinMeeting()
        {
            // The meeting is identified by this chat room's Id.
            EventManager.Instance.Send(new JoinMeetingByIdEvent()
            {
                MeetingRoomId = ChatRoom.Id
            });
        }

        private void OnReturnToMeeting()
        {
            var vm = WindowManager.Instance.GetAppWindowViewModel();
            if (vm != null)
            {
                // Does nothing when no app window view model exists.
                vm.ReturnToMeetingCommand.Execute(null);
            }
        }

        private void UpdateMembers()
        {
            // Without membership data the lists are left untouched.
            if (_chatRoom == null || _chatRoom.ChatRoomMemberships == null)
            {
                return;
            }

            var subscribers =
                      _chatRoom.Subscribers;
            var nonSubscribers =
                _chatRoom.NonSubscribers;

            var memberships = _chatRoom.ChatRoomMemberships;

            // An already pending refresh flag is not cleared here; a count change sets it, for
            // example 10 contacts against 11 memberships.
            if (!_needRefreshMentions)
            {
                _needRefreshMentions = !(_contacts.Count == memberships.Count);
            }

            // Subscribers are added before non-subscribers; a null group leaves its public list at
            // its previous value but is missing from _contacts.
            _contacts.Clear();

            if (subscribers != null)
            {
                Subscribers = new List<Contact>(subscribers);
                _contacts.AddRange(subscribers);
            }

            if (nonSubscribers != null)
            {
                NonSubscribers = new List<Contact>(nonSubscribers);
                _contacts.AddRange(nonSubscribers);
            }
        }

        private void NotifyRoomChanges()
        {
            // Raises every property derived from the room or the members, because none of them
            // notify on their own.
            RaisePropertyChanged(() => ChatRoom);
            RaisePropertyChanged(() => Title);
            RaisePropertyChanged(() => IsCurrentUserRoomOwner);
            RaisePropertyChanged(() => IsCurrentUserRoomAdmin);
            RaisePropertyChanged(() => CanCurrentUserAddMembers);
            RaisePropertyChanged(() => MuteOption);
            RaisePropertyChanged(() => CanManageWebhooks);
            RaisePropertyChanged(() => IsALargeRoom);
        }

        private Int32 GetChatRoomUnReadMsgCount()
        {
            // Counts above Int32.MaxValue give 0 rather than a wrapped negative number.
            if (_chatRoom.UnreadCount <= Int32.MaxValue)
            {
                return (Int32)_chatRoom.UnreadCount;
            }

            return 0;
        }

        private void EnsureBotFeatureEnabled()
        {
            ChimeServicesClient chimeServicesClient = ChimeClientManager.Instance.ChimeServicesClient;
            // Without a services client the flag stays false and no notification is raised.
            if (chimeServicesClient == null)
            {
                return;
            }
            IsBotFeatureEnabled = chimeServicesClient.IsBotFeatureEnabled();
            RaisePropertyChanged(() => IsBotFeatureEnabled);
            RaisePropertyChanged(() => CanManageWebhooks);
        }

        private void EnsureMessageDraftIsLoaded()
        {
            // New rooms have nothing saved, so no draft lookup happens.
            if (_chatRoom == null || _chatRoom.IsNew) { return; }

            var messageDraft = MessageDraftManager.GetConversationMessageDraft(_chatRoom.Id, MessageDraftManager.ConversationType.Room);
            if (messageDraft != null)
            {
                // Text goes to the box when it exists and otherwise waits in ContentDraft for the
                // ChatInputBox setter.
                if (ChatInputBox == null)
                {
                    ContentDraft = messageDraft.Content;
                }
                else
                {
                    ChatInputBox.Content = messageDraft.Content;
                }
                
                // The saved attachment path is restored together with the text.
                AttachFilePath = messageDraft.Attachment;
            }
        }

        public string MeetingId { get; set; } = null;

        private bool isReturnMeetingBtnEnabled;
        public bool IsReturnMeetingBtnEnabled
        {
            get { return isReturnMeetingBtnEnabled; }
            set
            {
                isReturnMeetingBtnEnabled = value;
                RaisePropertyChanged(() => IsReturnMeetingBtnEnabled);
            }
        }

        private void UpdateMentions()
        {
            // Meeting rooms and the case of no room return before any chat client lookup.
            if (!CanMention || _chatRoom == null)
            {
                return;
            }

            IChatClient chatClient;
            if (!ChimeClientManager.Instance.TryGetChatClient(out chatClient))
            {
                return;
            }

            if (_mentionsView == null)
            {
                // The sorted view is built once, before the first fill.
                UpdateDefaultMentionsView();
            }
            if (IsALargeRoom)
            {
                UpdateMentionsLocally(_mentionsView, chatClient);
            }
            else
            {
                UpdateMentionsFromChatClient(chatClient);
            }

            // Cleared after either path, so the next unchanged FilterText assignment is skipped
            // again.
            _needRefreshMentions = false;
        }

        private void UpdateMentionsFromChatClient(IChatClient chatClient)
        {
            if (chatClient == null)
            {
                return;
            }

            // The list is emptied and refilled synchronously from the chat client using the
            // current filter text.
            _mentionContactsList.Clear();
            foreach (var item in chatClient.GetMentions(_chatRoom.Id, _filterText))
            {
                _mentionContactsList.Add(item);
            }
        }

        private void UpdateMentionsLocally(ICollectionView mentionsView, IChatClient chatClient)
        {
            if (mentionsView == null || chatClient == null)
            {
                return;
            }

            // On the first call the filter is attached and every mention is fetched with an empty
            // filter on a background task, then added on the UI thread; later calls only re-run
            // the filter with the new text, and an empty result leaves the list empty so the next
            // call fetches again.
            if (_mentionContactsList.Count < 1)
            {
                mentionsView.Filter = PassesMentionFilter;

                Task.Factory.StartNew(() => { return chatClient.GetMentions(_chatRoom.Id, string.Empty); })
                            .ContinueWith(task =>
                            {
                                UIRunner.Instance.BeginInvoke(() =>
                                {
                                    foreach (var item in task.Result)
                                    {
                                        _mentionContactsList.Add(item);
                                    }
                                });
                            });
            }
            else
            {
                mentionsView.Refresh();
            }
        }

        private void UpdateDefaultMentionsView()
        {
            // This is the shared default view of the collection, so a control that binds the
            // collection directly sees the same sorting and filter.
            _mentionsView = CollectionViewSource.GetDefaultView(MentionContactsList);
            _mentionsView.SortDescriptions.Clear();
            // Descending on the boolean flags puts entries with IsAllProfiles true first, then
            // those with IsAllPresents true, then everyone else by FullName from A to Z.
            _mentionsView.SortDescriptions.Add(new SortDescription("Profile.IsAllProfiles", ListSortDirection.Descending));
            _mentionsView.SortDescriptions.Add(new SortDescription("Profile.IsAllPresents", ListSortDirection.Descending));
            _mentionsView.SortDescriptions.Add(new SortDescription("Profile.FullName", ListSortDirection.Ascending));
        }

        private bool PassesMentionFilter(object mention)
        {
            ChatRoomMention filteredMention = mention as ChatRoomMention;
            Profile user = filteredMention == null ? null : filteredMention.Profile;

            // Entries without a profile or display name are hidden, and a blank filter shows all
            // the others.
            if (user == null || user.DisplayName == null)
            {
                return false;
            }
            else if (String.IsNullOrWhiteSpace(_filterText))
            {
                return true;
            }

            // Case-insensitive substring match, so the filter "ar" matches a display name
            // containing "AR" anywhere.
            return user.DisplayName.IndexOf(_filterText, StringComparison.OrdinalIgnoreCase) > -1;
        }

        private void AddMembersToRoom(List<String> profileIds)
        {
            var room = _chatRoom;
            if (room == null)
            {
                return;
            }

            IChatClient chatClient;
            if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
            {
                LogManager.Instance.LogInfo("RoomViewModel::AddMembersToRoom profile count=" + profileIds.Count);
                // One AddMemberToRoom request goes out per profile, with no batching, and each
                // result is only logged.
                for (int i = 0; i < profileIds.Count; i++)
                {
                    // Declared inside the loop, so each callback logs its own profile id.
                    String profileId = profileIds[i];
                    chatClient.AddMemberToRoom(room.Id, profileId, () =>
                    {
                        LogManager.Instance.LogInfo(
                        string.Format("ChatRoom {0}: Add {1} to room successfully.", room.Id, profileId));
                    }, (error, code) =>
                    {
                        LogManager.Instance.LogError(
                            String.Format("Error Adding Members To Room {0}...{1}", room.Id, error));
                    });
                }
            }
        }

        private void ClearUnableRetrieveMessagesDialog()
        {
            var dialog = _unableRetrieveMessagesDialog;
            if (dialog != null)
            {
                // The field is cleared first, so the next error callback cannot close this dialog
                // a second time.
                _unableRetrieveMessagesDialog = null;
                // Closing runs synchronously on the UI thread, and an InvalidOperationException
                // from a window that is already closing is logged and swallowed.
                UIRunner.Instance.Invoke(() =>
                {
                    try
                    {
                        dialog.Close();
                    }
                    catch (InvalidOperationException)
                    {
                        LogManager.Instance.LogError("closed UnableRetrieveMessagesDialog while closing");
                    }
                });
            }
        }

        private void DoSend(SendChatRoomMessageEvent evt, ChatRoomMessage sendingMessage)
        {
            if (_chatRoom == null)
            {
                return;
            }

            // Messages with blank text and no attachment are dropped here, after OnSend has
            // already cleared the inputs.
            if (sendingMessage == null ||
                (String.IsNullOrWhiteSpace(sendingMessage.Content) && sendingMessage.Attachment == null))
            {
                // message invalid, cancel sending
                LogManager.Instance.LogInfo("Message invalid, cancel sending...");

                return;
            }

            ShouldScrollToBottom = true;

            LogManager.Instance.LogInfo(string.Format("RoomViewModel::DoSend directly update message in conv/room id = {0}, message id = {1}", Id, sendingMessage.ClientUUID));
            // The pending message is shown before the request, and its ClientUUID is used later to
            // find and remove it if sending fails.
            AddSendingMessageToCollection(sendingMessage);

            IChatClient chatClient;
            if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
            {
                chatClient.SendRoomMessage(sendingMessage, (msg) =>
                {
                    LogManager.Instance.LogInfo(string.Format("RoomViewModel::DoSend queue update message in conv/room id = {0}, queue updateMessageCollection, message id = {1}", Id, msg.Id));
                    // On success the server's copy is merged into the list with no completion
                    // callback.
                    this.UpdateMessageCollection(msg, null, false);
                }, (error, code) =>
                {
                    LogManager.Instance.LogError(String.Format("Error sending message: {0}", error));

                    // remove sending message from Message collection
                    bool retry = false;
                    lock (_lockReSend)
                    {
                        UIRunner.Instance.BeginInvoke(new Action(() =>
                        {
                            // Searches from the newest message and removes only the first one
                            // whose ClientUUID matches.
                            for (int i = _messages.Count - 1; i > -1; i--)
                            {
                                if (_messages[i].Model.ClientUUID == sendingMessage.ClientUUID)
                                {
                                    _messages.RemoveAt(i);
                                    break;
                                }
                            }
                        }));


                        bool shouldCleanOnRetry = false;
                        // Failed text is put back only when the user has not typed or attached
                        // anything new; normal rooms restore the rich-text paragraph, and meeting
                        // rooms restore the plain text.
                        if (!ChatRoom.IsMeetingRoom && IsChatInputBoxEmpty && AttachFilePath == null) // No new message input, resend
                        {
                            ContentBlock = evt.Paragraph;
                            AttachFilePath = sendingMessage.Attachment == null ? null : sendingMessage.Attachment.FileName;
                            shouldCleanOnRetry = true;
                        }
                        else if (ChatRoom.IsMeetingRoom && String.IsNullOrEmpty(ChatInput) && AttachFilePath == null) // No new message input, resend in meeting room
                        {
                            ChatInput = sendingMessage.Content;
                            AttachFilePath = sendingMessage.Attachment == null ? null : sendingMessage.Attachment.FileName;
                            shouldCleanOnRetry = true;
                        }
                     
                        // The generic failure dialog belongs to the app window, or to the roster
                        // window when that one is active.
                        var viewModel = WindowManager.Instance.GetAppWindowViewModel() as BaseViewModel;
                        if (WindowManager.Instance.GetIsWindowActiveForViewModel(typeof(RosterViewModel)))
                        {
                            viewModel = WindowManager.Instance.GetRosterViewModel();
                        }

                        UIRunner.Instance.Invoke(new Action(() =>
                        {
                            // Codes 1036 and 1037 each show their own dialog, owned by this view
                            // model, with only an OK button, and return without offering a retry.
                            if (code == 1036)
                            {
                                DialogHelper.Instance.ShowDialogEx(this,
                                    Resources.RoomViewModel_DoSend__All_Limitation, null,
                                    Resources.RoomViewModel_All_Disabled,
                                    new[]
                                    {
                                        Resources.RoomViewModel_DoSend_OK
                                    },
                                    DialogHelper.ErrorIcon);
                                return;
                            }

                            if (code == 1037)
                            {
                                DialogHelper.Instance.ShowDialogEx(this,
                                    Resources.RoomViewModel_DoSend__Present_Limitation, null,
                                    Resources.RoomViewModel_Present_Disabled,
                                    new[]
                                    {
                                        Resources.RoomViewModel_DoSend_OK
                                    },
                                    DialogHelper.ErrorIcon);
                                return;
                            }

                            // The message text is cut to 50 characters followed by "...."; an
                            // 80-character text shows its first 50 characters, and empty content
                            // shows the attachment label.
                            DialogHelper.Instance.ShowDialogEx(viewModel,
                            Resources.RoomViewModel_DoSend_Unable_to_Send_Message,
                            Resources.RoomViewModel_DoSend_Message_could_not_be_sent +
                                (String.IsNullOrEmpty(sendingMessage.Content)
                                ? Resources.RoomViewModel_DoSend___Attachment_
                                : String.Format(" \"{0}\"",
                                    (sendingMessage.Content.Length > 50
                                        ? sendingMessage.Content.Substring(0, 50) + "...."
                                        : sendingMessage.Content))), "",
                            new[]
                            {
                                Resources.RoomViewModel_DoSend_Retry_Send,
                                Resources.RoomViewModel_OnLoadRoomMessageHistory_Cancel
                            },
                            SystemIcons.Warning, (ret) =>
                            {
                                if (ret == 0)
                                    // Retry
                                {
                                    retry = true;
                                    if (shouldCleanOnRetry) // At this point, evt.paragraph is no longer needed, otherwise user may be able to see 2 text messages in input box.
                                    {
                                        // The text restored above is cleared on retry because the
                                        // same message is sent again.
                                        if (ChatRoom.IsMeetingRoom)
                                        {
                                            ChatInput = String.Empty;
                                            AttachFilePath = null;
                                        }
                                        else
                                        {
                                            ContentBlock = new Paragraph();
                                            AttachFilePath = null;
                                        }
                                    }
                                }
                            }, null, 0);

                        }));
                    }

                    // retry is read after the locked block ends, so it is true only if the dialog
                    // callback had already run with the Retry button before Invoke returned.
                    if (retry)
                    {
                        UIRunner.Instance.BeginInvoke(new Action(() =>
                        {
                            // The same message object, with the same ClientUUID, is sent again and
                            // added to the list again as pending.
                            DoSend(evt, sendingMessage);
                        }));
                    }
                });
            }
        }

        private void StartGroupCall()
        {
            Profile currentUser = UserManager.Instance.GetUser();
            // check if the user has permission to start a meeting in this organization
            if (currentUser != null && !currentUser.IsPermissionEnabled(PermissionEnum.StartMeeting))
            {
                RolePermissionHelper.ShowRolePermissionDisabledDialog(Resources.RoomViewModel_StartGroupCall_Your_administrator_has_disabled_starting_a_meeting_);
                return;
            }

            var profiles = from c in this._contacts select c.Profile;
            // Bots and the current user are left out of the call candidates.
            var eligibleProfiles = profiles.Where(p => !p.IsBot && p.Id != currentUser.Id);
            var callVm = new ContactsSelectorViewModel(Resources.RoomViewModel_StartGroupCall_Group_Call,
                eligibleProfiles.ToList(), Resources.RoomViewModel_StartGroupCall_Call,
                Resources.RoomViewModel_StartGroupCall_Whom_do_you_want_to_call_, false);
            WindowManager.Instance.ShowModalWindow(typeof(ContactsSelectorViewModel), true, callVm,
                typeof(AppWindowViewModel));

            if (callVm.SelectedProfiles != null)
            {
                LogManager.Instance.LogInfo("Starting group call...");
                List<Profile> selectedProfiles = callVm.SelectedProfiles;
                if (!(selectedProfiles == null))
                {
                    // The second argument tells StartAdHocMeeting whether exactly one profile was
                    // picked.
                    StartAdHocMeeting(selectedProfiles, selectedProfiles.Count == 1);
                }
            }
        }

        public void CloseRoomDialogs()
        {
            // Closes the contact selector, member editor and room editor windows if they are open.
            WindowManager.Instance.CloseWindow(typeof(ContactsSelectorViewModel));
            WindowManager.Instance.CloseWindow(typeof(EditMembersViewModel));
            WindowManager.Instance.CloseWindow(typeof(EditRoomViewModel));
        }

        public override void MarkAllMessagesAsRead()
        {
            // Nothing is sent when there are no unread messages.
            if (_unreadMessageCount < 1)
            {
                return;
            }

            // The read marker goes on the newest message from someone else; when every loaded
            // message is the user's own, the counters stay as they are.
            var lastOtherUsersMessage = _messages.LastOrDefault((m) =>
            {
                return !m.IsOwnMessage;
            });

            if (lastOtherUsersMessage != null)
            {
                ChatRoomManager.Instance.MarkRoomMessageAsRead(lastOtherUsersMessage.Model as ChatRoomMessage);
                UnreadMessageCount = 0;
                Mention = false;
            }
        }

        public void LoadCurrentRoomMessages(bool forceRefresh = false)
        {
            // Once messages are loaded and no refresh is forced, this only re-raises Messages and
            // marks them read on the UI thread.
            if (!forceRefresh && HasLoadedAnyMessages)
            {
                UIRunner.Instance.BeginInvoke(new Action(() =>
                {
                    // Just raise these last update events because we already have messages
                    RaisePropertyChanged(() => Messages);
                    MarkAllMessagesAsRead();
                }));

                return;
            }

            if (LoadRoomMessageHistoryCommand == null)
            {
                // Recreated if it is null, because the paging path checks that this command
                // exists.
                LoadRoomMessageHistoryCommand = new DelegateCommandWithParam<String>(OnLoadRoomMessageHistory);
            }

            // Paging is turned on and the loading flag set before the first-page request, which
            // sends no date anchors or token.
            CanExecuteLoadMessageHistory = true;
            IsLoadingMessage = true;

            IChatClient chatClient;
            if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
            {
                var roomId = _chatRoom.Id;
                chatClient.GetRoomMessages(roomId, (result) =>
                {
                    List<ChatRoomMessage> messages = result.messages;
                    _nextPageToken = result.next;
                    // Unlike token paging, here an empty next token alone marks the history
                    // complete, because this request is the first page.
                    _hasLoadedAllPages = String.IsNullOrEmpty(result.next);

                    UIRunner.Instance.Invoke(new Action(() =>
                    {
                        IsLoadingMessage = false;

                        // For a meeting room with messages, the roster's attendee sidebar is
                        // expanded when this room is the current meeting room.
                        if (messages.Any() && ChatRoom.IsMeetingRoom)
                        {
                            RosterViewModel rosterViewModel = WindowManager.Instance.GetRosterViewModel();
                            if (rosterViewModel != null && rosterViewModel.CurrentMeetingRoom != null &&
                                rosterViewModel.CurrentMeetingRoom.Equals(this) &&
                                !rosterViewModel.IsAttendeesSidebarExpanded)
                            {
                                rosterViewModel.IsAttendeesSidebarExpanded = true;
                            }
                        }

                        ChatRoomMessage firstMessage = messages.FirstOrDefault();
                        // An empty room stops here after the loading flag has been cleared.
                        if (firstMessage == null) { return; }
                        ChatRoomMessage lastMessage = messages.LastOrDefault();

                        LogManager.Instance.LogInfo(string.Format("LoadCurrentRoomMessages:: update message in conv/room id = {0}, queue updateMessageCollection, count = {1}", Id, messages.Count));
                        // The completion callback marks messages read and refreshes the title once
                        // the last loaded message reaches it.
                        this.UpdateMessageCollection(messages, true, (mvm) =>
                        {
                            IsLoadingMessage = false;
                            if (lastMessage != null && mvm != null && lastMessage.Equals(mvm.Model))
                            {
                                MarkAllMessagesAsRead();
                                EventManager.Instance.Send(new RefreshEvmevoTitleEvent());
                                LogManager.Instance.LogInfo(
                                    String.Format("ChatRoom {0}: {1} messages were loaded successfully.", roomId,
                                        messages.Count));
                            }
                        });
                    }));
                }, (error, code) =>
                {
                    LogManager.Instance.LogError(String.Format("Error loading messages for room {0}: {1}", roomId, error));
                    // A failure clears the loading flag and refreshes the title on the UI thread;
                    // no dialog is shown.
                    UIRunner.Instance.BeginInvoke(new Action(() =>
                    {
                        IsLoadingMessage = false;

                        EventManager.Instance.Send(new RefreshEvmevoTitleEvent());
                    }));
                });
            }
        }

        public void Unsubscribe()
        {
            // Drops only the ProfilePresenceEvent registration; Dispose also calls UnregisterAll.
            EventManager.Instance.Unregister<ProfilePresenceEvent>(this);
        }

        public void Dispose()
        {
            // The loading flag is cleared before unregistering.
            IsLoadingMessage = false;
            Unsubscribe();
            EventManager.Instance.UnregisterAll(this);
        }

        public void UpdateMessage(ChatRoomMessage message)
        {
            // Merges one message into the list, with no completion callback.
            this.UpdateMessageCollection(message, null, false);
        }
    }
}
