/*
 * Drives one chat tab: it holds a text conversation, the contacts picked while composing a new
 * one, the draft text and attachment, and the commands for sending, paging history, favorites,
 * muting, calls and contacts. Sending runs from OnSend, which checks permission, group size and
 * attachment, into DoSend. DoSend either starts the conversation on the server and resends, or
 * shows the message at once and hands it to the chat client, offering a retry dialog on failure.
 * Messages load through LoadCurrentConversationMessages, LoadMessagesForConversation and
 * RefreshMessages, and OnLoadMessageHistory pages older or newer batches. Typing state uses one
 * sender timer plus one timer per receiver, built whenever Conversation changes and released by
 * CleanUp and Dispose. Much of the state changes are queued through UIRunner.BeginInvoke, so they
 * take effect after the calling code returns.
 */
using System;
using System.Linq;
using System.Timers;
using System.Drawing;
using System.Windows.Input;
using RenveDex.Chat;
using RenveDex.Helpers;
using RenveDex.Models;
using RenveDex.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RenveDex.Managers;
using RenveDex.Events;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// The constructor registers several handlers with EventManager for this instance, so Dispose
    /// must be called when the tab goes away; it releases the typing timers, disposes the sender
    /// timer and unregisters every handler tied to this instance.
    /// </summary>
    public class ConversationViewModel: AbstractConversationViewModel, IDisposable
    {
        /// <summary>
        /// Holds the contacts picked in the member editor before the conversation exists on the
        /// server. It is readonly so bindings keep the same instance, and every change to it raises
        /// RefreshGroupMessageEvent (wired in the constructor).
        /// </summary>
        private readonly ObservableCollection<Models.Contact> _receivers = new ObservableCollection<Models.Contact>();
        /// <summary>
        /// Snapshot of Receivers taken after each RefreshGroupMessageEvent that is handled while
        /// the conversation has no receivers. Comparing its count with the live list decides
        /// whether messages are reloaded or cleared.
        /// </summary>
        private ObservableCollection<Models.Contact> _tempReceivers = new ObservableCollection<Models.Contact>();
        private TextConversation _conversation;
        public bool IsMissedCallMessage { get; set; }
        /// <summary>
        /// When it is not null, ResolveDuplicateTabsEvent adopts it as Conversation;
        /// RefreshGroupMessageEvent sets it back to null once the picked receiver list becomes
        /// empty.
        /// </summary>
        private TextConversation _tempConversation ;
        private string _chatInput;
        private string _attachFilePath;
        private string _freeBusyDescription = string.Empty;
        private bool _isFavoriteConversation;
        private bool _shouldScrollToBottom;
        /// <summary>
        /// Starts as the "new message" resource text; HasValidName compares against the same
        /// resource, so a tab whose name is still this placeholder counts as unnamed.
        /// </summary>
        private string _conversationName = Resources.ConversationViewModel__conversationName_New_Message;
        /// <summary>
        /// Fallback participant limit for OnSend when the user's settings give none or a value of
        /// zero or less. OnMessageMembersEntered also uses it as a fixed bound, accepting 1 to 49
        /// picked receivers.
        /// </summary>
        private const short MAX_GROUP_MESSAGE_RECIPIENTS = 50;
        private string _groupChatParticipationInfo = string.Empty;
        /// <summary>
        /// Time of the last accepted "after" history load, used to allow at most one such load per
        /// second. It starts at construction, so an "after" request in the first second is dropped.
        /// </summary>
        private DateTime _dateTime = DateTime.Now;
        /// <summary>
        /// Set through the last callback of ShowDialogEx in OnLoadMessageHistory so that
        /// ClearUnableRetrieveMessagesDialog can close an earlier error dialog before a new one
        /// appears.
        /// </summary>
        private Controls.NotificationDialog _unableRetrieveMessagesDialog;
        /// <summary>
        /// Both intervals are read once from configuration, when the class is first used, and
        /// become the Interval (milliseconds) of the typing timers.
        /// </summary>
        private static readonly int recipientSideInterval = ConfigManager.AppSettings.RecipientSideTimerInterval;
        private static readonly int senderSideInterval = ConfigManager.AppSettings.SenderSideTimerInterval;
        private object lockObject = new object();
        /// <summary>
        /// Serialises the failure callbacks of DoSend, so that two failed sends do not restore
        /// input and show their dialogs at the same time.
        /// </summary>
        private readonly object _lockReSend = new object();
        /// <summary>
        /// MissedCall's getter reads Conversation.ShowMissedCallBadge, not this field; the setter
        /// writes here only through SetValueAndRaiseEvent.
        /// </summary>
        private bool _missedCall;
        
        /// <summary>
        /// Setting a conversation that differs from the current one always queues a refresh of the
        /// name, favorite and mute state. Listeners are rebuilt only when the new value is not
        /// Equal to the old one. The value must be non-null whenever it differs from the current
        /// one, because Equals is called on it.
        /// </summary>
        public TextConversation Conversation
        {
            get { return _conversation; }
            set
            {
                if (_conversation != value)
                {
                    // An equal conversation in a new instance only swaps the reference; the typing
                    // and presence listeners bound to the conversation identity stay as they are.
                    if (value.Equals(_conversation))
                    {
                        _conversation = value;
                    }
                    else
                    {
                        // _conversation is assigned before the listeners are rebuilt, so
                        // ListenToTypingIndicatorInfo and SetupPresenceUpdateHandle read the new
                        // conversation through Conversation.
                        _conversation = value;
                        ListenToTypingIndicatorInfo();

                        if (!_conversation.IsGroupChat)
                        {
                            // Presence is tracked only for one-to-one chats, where
                            // Conversation.Receiver is the single other participant.
                            SetupPresenceUpdateHandle(); 
                        }
                    }
                    

                    // The queued callback reads _conversation when it runs, not when it was
                    // queued, so after two quick assignments both callbacks describe the latest
                    // conversation.
                    UIRunner.Instance.BeginInvoke(() =>
                    {

                        if (_conversation != null) {
                            IsFavoriteConversation = _conversation.IsFavorite;
                            MuteOption = _conversation.MuteOption;
                            // Priority for the title: an explicit DisplayName fills all three
                            // texts. Otherwise the name is built from the receivers; a one-to-one
                            // chat reuses it unchanged, while a group splits it into a shortened
                            // title and a participant suffix.
                            if (!string.IsNullOrWhiteSpace(_conversation.DisplayName))
                            {
                                ConversationName = _conversation.DisplayName;
                                ConversationDescription = _conversation.DisplayName;
                                ConversationShortenDescription = _conversation.DisplayName;
                            }
                            else if (_conversation.Receivers != null)
                            {
                                ConversationName = MessageNameHelper.GetConversationName(_conversation.Receivers);
                                if (!_conversation.IsGroupChat) {
                                    // Reads the backing field that the ConversationName setter has
                                    // just updated on the line above.
                                    ConversationDescription = _conversationName;
                                    ConversationShortenDescription = _conversationName;
                                }
                                else
                                {
                                    string shortenGroupTitle = string.Empty;
                                    string groupParticipantInfo = string.Empty;
                                    MessageNameHelper.GetGroupMessageName(_conversation, ref shortenGroupTitle, ref groupParticipantInfo);
                                    GroupChatParticipationInfo = groupParticipantInfo;
                                    // If the helper returns title T and info I, the full
                                    // description is T followed directly by I, with no separator
                                    // added here; the short description keeps only T.
                                    ConversationDescription = string.Format("{0}{1}", shortenGroupTitle, groupParticipantInfo);
                                    ConversationShortenDescription = shortenGroupTitle;
                                }
                            }
                        }
                        
                        // All dependent properties are re-announced together, because several of
                        // them (MissedCall, CallToolTip, UnreadMessageCount, IsMenuEnabled) are
                        // computed from Conversation rather than stored.
                        RaisePropertyChanged(() => Conversation);
                        RaisePropertyChanged(() => ConversationDescription);
                        RaisePropertyChanged(() => ConversationShortenDescription);
                        RaisePropertyChanged(() => MissedCall);
                        RaisePropertyChanged(() => CallToolTip);
                        RaisePropertyChanged(() => UnreadMessageCount);
                        RaisePropertyChanged(() => IsMenuEnabled);
                        RaisePropertyChanged(() => MuteOption);
                        
                        EventManager.Instance.Send(new RefreshEvmevoTitleEvent());
                    });
                }
            }
        }

        /// <summary>
        /// The menu stays disabled until the conversation has a non-blank server Id; a tab that has
        /// not yet been started on the server has none.
        /// </summary>
        public bool IsMenuEnabled {
            get {
                TextConversation conversation = Conversation;
                return conversation != null && !string.IsNullOrWhiteSpace(conversation.Id);
            }
        }

        public bool MissedCall
        {
            // Reads the badge from the conversation model, so it reflects the model even when the
            // setter was never called.
            get { return Conversation.ShowMissedCallBadge; }
            set
            {
                // Clearing the flag resets the current user's unread missed-call count on the
                // conversation to zero; setting it to true only stores and announces the value.
                if (!value)
                {
                    Conversation.SetUnreadMissedCallCountForProfile(UserManager.Instance.GetUser(), 0);
                }

                this.SetValueAndRaiseEvent(ref _missedCall, value, () => MissedCall);
            }
        }

        public bool IsSearchResult { get; set; }

        public string CallToolTip
        {
            get
            {
                // Returns null unless the call button is enabled (RefreshCallButtonStatusEvent
                // sets that) and receivers exist. A one-to-one chat shows the other person's name;
                // a group shows the count and a resource word, for example four receivers give "4"
                // followed by a space and that word.
                if (Conversation.Receivers != null && IsCallButtonEnabled)
                {
                    if (!Conversation.IsGroupChat)
                    {
                        return Conversation.Receivers.FirstOrDefault().DisplayName;
                    }
                    return string.Format( "{0} {1}", Conversation.Receivers.Count, Resources.ConversationViewModel_CallToolTip__people);
                }

                return null;
            }
        }

        public ObservableCollection<Models.Contact> Receivers { get { return _receivers; } }
        /// <summary>
        /// Every assignment, including the programmatic clears in OnSend and the restore in DoSend,
        /// runs OnTyping, which may publish a typing-on or typing-off signal.
        /// </summary>
        public string ChatInput { get { return _chatInput; }
            set
            {
                _chatInput = value;
                RaisePropertyChanged(() => ChatInput);
                OnTyping();
            }
        }

        public string AttachFilePath { get { return _attachFilePath; }
            set
            {
                _attachFilePath = value;
                // Each assignment, even to null, requests focus for the input area.
                RequiresFocus = true;
                RaisePropertyChanged(() => AttachFilePath);
            }
        }

        private bool _isClickMenuToExecuteCommand = false;
        [Obsolete("Commands used to handle this instead.")]
        public bool IsClickMenuToExecuteCommand {
            get { return _isClickMenuToExecuteCommand; }
            set { _isClickMenuToExecuteCommand = value; }
        }

		public bool IsFavoriteConversation
        {
            get { return _isFavoriteConversation; }
            set
            {
                this.SetValueAndRaiseEvent(ref _isFavoriteConversation, value, () => IsFavoriteConversation);
            }
        }

        public bool ShouldScrollToBottom
        {
            get { return _shouldScrollToBottom; }
            set
            {
                _shouldScrollToBottom = value;
                RaisePropertyChanged(() => ShouldScrollToBottom);
            }
        }

        public string FreeBusyDescription
        {
            get { return _freeBusyDescription; }
            set
            {
                this.SetValueAndRaiseEvent(ref _freeBusyDescription, value, () => FreeBusyDescription);
            }
        }

        /// <summary>
        /// The count is kept per user on the conversation. The setter skips storing it when there
        /// is no current user but still raises the change notification.
        /// </summary>
        public int UnreadMessageCount
        {
            get
            {
                return Conversation.GetUnreadCountForProfile(UserManager.Instance.GetUser());
            }
            set
            {
                var curUser = UserManager.Instance.GetUser();

                if (curUser != null)
                {
                    Conversation.SetUnreadCountForProfile(curUser, value);
                }

                RaisePropertyChanged(() => UnreadMessageCount);
            }
        }

        
        public string ConversationName
        {
            get { return _conversationName; }
            set
            {
                // ConversationDescription is also announced because views bind to both texts, even
                // though the description's value is set separately in the Conversation setter.
                this.SetValueAndRaiseEvent(ref _conversationName, value, () => ConversationName);
                RaisePropertyChanged(() => ConversationDescription);
            }
        }

        public string ConversationDescription { get; private set; }

        public string ConversationShortenDescription { get; private set; }

        public string GroupChatParticipationInfo
        {
            get { return _groupChatParticipationInfo; }
            set
            {
                this.SetValueAndRaiseEvent(ref _groupChatParticipationInfo, value, () => GroupChatParticipationInfo);
                RaisePropertyChanged(() => ConversationDescription);
            }
        }

        public bool Existed { get; set; }

        public bool HasValidName
        {
            get
            {
                // True only once the name has moved away from both the placeholder text and blank.
                return _conversationName != Resources.ConversationViewModel__conversationName_New_Message
                    && !string.IsNullOrWhiteSpace(_conversationName);
            }
        }
        /// <summary>
        /// Set by CancelConversationCommand; once it is true, OnMessageMembersEntered never sends a
        /// conversation request for this instance, and nothing in this class resets it.
        /// </summary>
        private bool _isCancelled;

        public ICommand SendCommand { get; private set; }
        public ICommand MessageLoadedCommand { get; private set; }
        public ICommand KeyDownCommand { get; private set; }
        public ICommand LoadMessageHistoryCommand { get; private set; }
        public ICommand MessageMembersEnteredCommand { get; private set; }
        public ICommand EndEditMembersCommand { get; private set; }
        /// <summary>
        /// Each read builds a new command. Its parameter is ignored and it always acts on the
        /// current _conversation; IsFavoriteConversation is refreshed only when Conversation is set
        /// again.
        /// </summary>
        public ICommand AddToFavoriteCommand
		{
			get
			{
				return new DelegateCommandWithParam<ConversationViewModel>(viewModel =>
				{
					TextConversationManager.Instance.MarkConversationAsFavorite(_conversation);
				},
				null);
			}
		}
		public ICommand RemoveFromFavoriteCommand
		{
			get
			{
				return new DelegateCommandWithParam<ConversationViewModel>(viewModel =>
				{
					TextConversationManager.Instance.RemoveConversationFromFavorites(_conversation);
				},
				null);
			}
		}
		public ICommand StartCallCommand
		{
			get
			{
				return new DelegateCommand(() =>
				{
					StartCall();
				});
			}
		}
		/// <summary>
		/// Favorites cannot be hidden this way. Otherwise the manager hides the conversation and
		/// CloseTabEvent asks for this view model's tab to be closed.
		/// </summary>
		public ICommand HideConversationCommand
        {
			get
			{
				return new DelegateCommand(() =>
				{
					if (_isFavoriteConversation)
					{
						return;
					}
					
					TextConversationManager.Instance.HideActiveConversation(_conversation);
					EventManager.Instance.Send(new CloseTabEvent(this));
				});
			}
        }
        public ICommand DeleteContactCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    DeleteConversationContact();
                });
            }
        }

        public ICommand AddContactCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    AddContact();
                });
            }
        }

        public ICommand CancelConversationCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The flag is set before the event goes out, so a member-entry action that
                    // arrives afterwards is already blocked.
                    _isCancelled = true;
                    EventManager.Instance.Send(new CancelCreateGroupMessageEvent());
                });
            }
        }

        private ICommand _toggleMuteNotificationsCommand;
        public ICommand ToggleMuteNotificationsCommand
        {
            get
            {
                // Built once and cached, unlike the other commands. The toggle maps None to Mute
                // and any other value to None, announces it, and then stores it through the
                // manager under the conversation Id.
                if (_toggleMuteNotificationsCommand == null)
                {
                    _toggleMuteNotificationsCommand = new DelegateCommand(() =>
                    {
                        MuteOption = MuteOption == ConversationMuteOption.None
                            ? ConversationMuteOption.Mute
                            : ConversationMuteOption.None;

                        RaisePropertyChanged(() => MuteOption);
                        TextConversationManager.Instance.UpdateConversationMuteOption(_conversation.Id, MuteOption);
                    });
                }

                return _toggleMuteNotificationsCommand;
            }            
        }

        public ICommand CopyEmailAddressCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Copies only for a one-to-one chat with a known receiver; groups and tabs
                    // without a receiver do nothing.
                    if (_conversation == null || _conversation.IsGroupChat || _conversation.Receiver == null)
                    {
                        return;
                    }

                    ClipboardHelper.CopyText(_conversation.Receiver.Email);
                });
            }
        }

        
        private void AddContact()
        {
            // Adding or deleting a contact applies only when the conversation has exactly one
            // receiver.
            if (_conversation.Receivers == null || _conversation.Receivers.Count != 1)
            {
                return;
            }

            var profile = _conversation.Receivers.FirstOrDefault();

            if (profile == null)
            {
                return;
            }

            // The callback stores its result in IsMyContact and then shows the success dialog with
            // the receiver's email, whatever value ok has.
            UserManager.Instance.AddContact(profile, ok =>
            {
                IsMyContact = ok;
                var message = string.Format(Resources.InviteContactAddedMessage, profile.Email);
                DialogHelper.Instance.ShowDialogEx(this, Resources.InviteContactSuccessful,
                    message,
                    string.Empty,
                    new[] {"OK"},
                    DialogHelper.InfoIcon,
                    result => { }
                );
            });
        }

        private void DeleteConversationContact()
        {
            if (_conversation.Receivers == null || _conversation.Receivers.Count != 1)
            {
                return;
            }

            var profile = _conversation.Receivers.First();

            var head = string.Format(Resources.TitleDeleteContact, profile.DisplayName);
            var subHead = string.Format(Resources.HeaderConfirmDeleteContact, profile.DisplayName);

            var buttons = new[] { Resources.ButtonDelete, Resources.ButtonCancel };
            // Button index 0 is Delete, so any other result, including Cancel, returns without
            // deleting.
            DialogHelper.Instance.ShowDialogEx(null, head, subHead, null, buttons, DialogHelper.WarningIcon, (result) =>
            {
                if (result != 0)
                {
                    return;
                }
    
                // A successful delete clears IsMyContact at once; ContactUpdateEvent may also
                // change it later.
                UserManager.Instance.DeleteContact(profile.Id, (succeeded) =>
                {
                    LogManager.Instance.LogInfo(string.Format("Profile {0} deleted : {1}", profile.Id, succeeded));
                    if (succeeded)
                    {
                        IsMyContact = false;
                    }
                });
            }, null, 1);
        }

        /// <summary>
        /// Drafts are kept by conversation Id, so a conversation that is new and has no server Id
        /// has none to restore. The constructor calls this before the sender timer exists, so the
        /// ChatInput assignment here runs OnTyping with a null timer and publishes nothing.
        /// </summary>
        private void EnsureMessageDraftIsLoaded()
        {
            if (_conversation == null || _conversation.IsNew)
            {
                return;
            }

            var draft = MessageDraftManager.GetConversationMessageDraft(_conversation.Id, MessageDraftManager.ConversationType.Text);

            if (draft != null)
            {
                ChatInput = draft.Content;
                AttachFilePath = draft.Attachment;
            }
        }
        
        /// <summary>
        /// Conversation is assigned first, which queues the title refresh and hooks typing and
        /// presence listeners before the commands and event handlers are set up.
        /// </summary>
        public ConversationViewModel(TextConversation conversationModel) : base(conversationModel.Id)
        {
            Conversation = conversationModel;
            
            SendCommand = new DelegateCommand(OnSend, CanExecuteSend);
            MessageLoadedCommand = new DelegateCommand(MarkAllMessagesAsRead);
            KeyDownCommand = new DelegateCommandWithParam<KeyEventArgs>(OnKeyDown);
            LoadMessageHistoryCommand = new DelegateCommandWithParam<string>(OnLoadMessageHistory);
            MessageMembersEnteredCommand = new DelegateCommand(OnMessageMembersEntered, null);
            EndEditMembersCommand = new DelegateCommand(OnEndEditMembers, null);
            
            // Member-editing mode is on only for a brand-new conversation with no receivers, that
            // is, a tab opened to pick recipients.
            EditingMembers = conversationModel.IsNew && conversationModel.Receivers == null;
            // Each add or remove in the picker triggers RefreshGroupMessageEvent, which the
            // handler registered below receives.
            _receivers.CollectionChanged += (sender, e) => EventManager.Instance.Send(new RefreshGroupMessageEvent());
            // A file picked while its attachment control is hidden is sent at once.
            EventManager.Instance.Register<TransferFilePatchEvent>(this, arg =>
            {
                // Sends only when the patched file is still the current attachment and
                // CanExecuteSend passes, so a later change of attachment cancels the automatic
                // send.
                if (arg.FilePath == AttachFilePath && CanExecuteSend())
                {
                    OnSend();
                }
            });
            EnsureMessageDraftIsLoaded();

            // Sender side timer, used to decide whether a sender has stop typing
            senderSideTimer = new Timer() { Interval = senderSideInterval, AutoReset = false, Enabled = false };
            // The timer is one-shot and its Elapsed handler only logs, so its Enabled flag alone
            // records "typing on was published within the last interval". OnTyping publishes again
            // only after it has elapsed, and StopTyping publishes typing-off only while it is
            // still running.
            senderSideTimer.Elapsed += (sender, e) =>
            {
                LogManager.Instance.LogInfo("Conversation ", _conversation.Id, ": Sender side timer elapsed");
            };

            EventManager.Instance.Register<RefreshCallButtonStatusEvent>(this, status =>
            {
                IsCallButtonEnabled = status.IsEnabled;
            });

            // Only updates for the single receiver of a one-to-one chat are applied. The values
            // are also cached on the receiver so that the parameterless UpdateFreeBusyDescription
            // can rebuild the text later.
            EventManager.Instance.Register<ProfilePresenceEvent>(this, presenceUpdate =>
            {
                if (Conversation.Receivers != null && !Conversation.IsGroupChat 
                    && Conversation.Receiver != null && presenceUpdate.ProfilePresenceUpdate != null
                    && Conversation.Receiver.Id == presenceUpdate.ProfilePresenceUpdate.ProfileId)
                {
                    DateTime? freeAtTime = presenceUpdate.ProfilePresenceUpdate.FreeAt;
                    DateTime? busyAtTime = presenceUpdate.ProfilePresenceUpdate.BusyAt;
                    UpdateFreeBusyDescription(presenceUpdate.ProfilePresenceUpdate.ProfileId, freeAtTime, busyAtTime);
                    //update data in case of changing   conversation tabs
                    Conversation.Receiver.FreeAt = freeAtTime;
                    Conversation.Receiver.BusyAt = busyAtTime;
                    Conversation.Receiver.Availability = presenceUpdate.ProfilePresenceUpdate.PresenceStatus;
                }
            });

	        // Acts only while the conversation has no receivers, that is, while recipients are
	        // still being picked. The title is rebuilt, and messages are reloaded or cleared only
	        // when the number of picked contacts has changed since the last snapshot. For example,
	        // going from 2 to 3 picks reloads, while swapping one contact for another keeps the
	        // count at 3 and does not.
	        EventManager.Instance.Register<RefreshGroupMessageEvent>(this, arg =>
	        {
	            if (Conversation.Receivers == null)
	            {
	                string shortenGroupTitle = string.Empty;
	                string groupParticipantInfo = string.Empty;
	                MessageNameHelper.GetGroupMessageName(Conversation, ref shortenGroupTitle, ref groupParticipantInfo);
	                ConversationName = shortenGroupTitle;
                    GroupChatParticipationInfo = groupParticipantInfo;
                    
                    if (Receivers.Count != _tempReceivers.Count)
	                {
	                    // The loading flag is cleared first so that a result still in flight for
	                    // the previous picks is dropped by LoadMessagesForConversation instead of
	                    // being shown.
	                    IsLoadingMessage = false;
                        
	                    if (Receivers.Count != 0)
	                    {
	                        // Forces a fresh load without marking messages read; for a new
	                        // conversation this asks the server to start one with the picked
	                        // profiles.
	                        LoadCurrentConversationMessages(true, false);
	                    }
	                    else
	                    {
                            
                            LogManager.Instance.LogInfo(String.Format("RefreshGroupMessageEvent:: update message in conv/room id = {0}, queue clearMessageCollection", Id));
                            ClearMessageCollection();
                            _tempConversation = null;
	                    }
	                }

	                // The snapshot is taken after the comparison so that the next event compares
	                // against this state.
	                _tempReceivers = CopyHelper.Copy(Receivers);
	            }
	        });
            
            // Sent by OnEndEditMembers; this handler does not read the Receivers carried by the
            // event. With a pending _tempConversation it adopts it, registers the tab unless
            // Existed is set, refreshes presence and marks it read. Otherwise it builds a local
            // conversation from the picked profiles plus the current user.
            EventManager.Instance.Register<ResolveDuplicateTabsEvent>(this, arg =>
            {
                if (_tempConversation != null)
                {
                    Conversation = _tempConversation;

                    if (!Existed)
                    {
                        TextConversationManager.Instance.AddAndRemoveOthers(this);
                    }

                    UpdateFreeBusyDescription();

                    if (UnreadMessageCount != 0)
                    {
                        // The conversation is captured in a local so that the queued read action
                        // still targets it even if Conversation changes before the Loaded-priority
                        // callback runs.
                        var conversation = Conversation;

                        UIRunner.Instance.BeginInvoke(DispatcherPriority.Loaded, () =>
                        {
                            (new TextConversationReadAction(conversation)).Do(null);
                        });

                        // The count is cleared right away, without waiting for the queued read
                        // action, so the title refresh just below already shows zero.
                        UnreadMessageCount = 0;

                        EventManager.Instance.Send(new RefreshEvmevoTitleEvent());
                    }

                }
                else if (Receivers.Count != 0)
                {
                    // The current user is added to the profile list, so a conversation built from
                    // two picks holds three profiles.
                    var profiles = Receivers.Select(x => x.Profile).ToList();
                    var user = UserManager.Instance.GetUser();
                    if (user != null)
                    {
                        profiles.Add(user);
                    }
                    
                    Conversation = new TextConversation() { Profiles = profiles};
                    TextConversationManager.Instance.AddAndRemoveOthers(this);
                }

            });

            EventManager.Instance.Register<ContactUpdateEvent>(this, contactUpdate =>
            {
               // Only a contact change for the single receiver of a one-to-one chat updates
               // IsMyContact.
               if (Conversation.Receivers != null && !Conversation.IsGroupChat
                    && Conversation.Receiver != null
                    && Conversation.Receiver.Id == contactUpdate.ProfileId)
               {
                   IsMyContact = contactUpdate.IsMyContact;
               }
            });
        }

        public bool IsMyContact
        {
            get { return _isMyContact; }
            set
            {
                this.SetValueAndRaiseEvent(ref _isMyContact, value, () => IsMyContact);
            }
        }

        private bool _isMyContact = false;

        private object typingIndicatorOnAction;
        private object typingIndicatorOffAction;
        private object presenceUpdateAction;
        private readonly Dictionary<string, Timer> recipientSideTimers = new Dictionary<string, Timer>();
        private Timer senderSideTimer;

        /// <summary>
        /// Sends one message. A null message, or one with blank content and no attachment, is
        /// logged and dropped. A conversation that is not yet on the server is started first and
        /// the send is repeated; otherwise the message is shown at once and passed to the chat
        /// client.
        /// </summary>
        private void DoSend(TextMessage sendingMessage)
        {
            if (sendingMessage == null || (string.IsNullOrWhiteSpace(sendingMessage.Content) && sendingMessage.Attachment == null))
            {
                LogManager.Instance.LogInfo("Message invalid, cancel sending...");
                return;
            }

            // Set before any checks that return early, so the view scrolls even when the send is
            // then abandoned for a null conversation.
            ShouldScrollToBottom = true;

            sendingMessage.Profile = UserManager.Instance.GetUser();
            TextConversation conversation = Conversation;

            if (conversation == null)
            {
                LogManager.Instance.LogInfo("conversation is null, cancel sending...");
                return;
            }
            
            if (conversation.IsNew)
            {
                // Profiles are filled from the picked contacts plus the current user only when the
                // model has none yet; raising "Receivers" lets bindings recompute from the new
                // list.
                if(conversation.Profiles == null)
                {
                    conversation.Profiles = Receivers.Select(x => x.Profile).ToList();
                    var user = UserManager.Instance.GetUser();
                    if (user != null)
                    {
                        conversation.Profiles.Add(user);
                    }
                    conversation.RaisePropertyChanged("Receivers");
                }
                
                // Uses the conversation's receivers when known and falls back to the picked
                // contacts, so the server is asked for the same set the user sees.
                HashSet<Models.Profile> profiles = conversation.Receivers != null ? conversation.Receivers : new HashSet<Models.Profile>(_receivers.Select(x => x.Profile));
                string[] profileIDs = profiles.Select(r => r.Id).ToArray();

                TextConversationManager.Instance.StartConversation(profileIDs, (convVM) =>
                {
                    if (convVM == null)
                    {
                        return;
                    }

                    var conv = convVM.Conversation;
                    // Switching Conversation re-runs the setter, which rebuilds listeners and the
                    // title for the server conversation before the message is resent.
                    Conversation = conv;
                    TextConversationManager.Instance.AddAndRemoveOthers(this);

                    LogManager.Instance.LogInfo(string.Format("Conversation {0}: New conversation created with {1} contacts; sending the message...", conv.Id, profileIDs.Length));
                    // The message is rebuilt because the original still carries the Id of the
                    // conversation that had not been started; content, sender and attachment are
                    // copied over.
                    var newConvMessage = TextMessage.CreateInstance(conv.Id, sendingMessage.ProfileId, sendingMessage.Content, sendingMessage.Attachment);

                    // Give it a chance to show the new conversation
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        // The resend is queued so the tab can switch to the new conversation
                        // first; it comes back through this method with the returned conversation.
                        DoSend(newConvMessage);
                    });
                });

                return;
            }

            LogManager.Instance.LogInfo(String.Format("ConversationViewModel::DoSend directly update message in conv/room id = {0}, message id = {1}", Id, sendingMessage.ClientUUID));
            // The message appears immediately; on success UpdateMessageCollection merges the
            // server copy into the list.
            AddSendingMessageToCollection(sendingMessage);
            IChatClient client;

            if (ChimeClientManager.Instance.TryGetChatClient(out client))
            {
                client.SendMessage(sendingMessage, msg =>
                {
                    EventManager.Instance.Send(new RefreshConversationListEvent(){Conversation = Conversation});

                    LogManager.Instance.LogInfo(String.Format("ConversationViewModel::DoSend queue update message in conv/room id = {0}, queue updateMessageCollection, message id = {1}", Id, msg.Id));
                    UpdateMessageCollection(msg, null);

                    LogManager.Instance.LogInfo(
                        string.Format("Conversation {0}: {1} is sent", msg.ConversationId, msg.Id));
                }, (error, code) =>
                {
                    // retry is local to this failure and read only after the dialog below returns,
                    // because that dialog is shown with a blocking Invoke inside the lock.
                    bool retry = false;
                    lock (_lockReSend)
                    {
                        UIRunner.Instance.BeginInvoke(() =>
                        {
                            // Searches from the newest entry backwards and removes only the first
                            // match on ClientUUID, the pending copy added before sending.
                            for (int index = _messages.Count - 1; index > -1; index--)
                            {
                                if (_messages[index].Model.ClientUUID == sendingMessage.ClientUUID)
                                {
                                    _messages.RemoveAt(index);
                                    break;
                                }
                            }
                        });
                        
                        LogManager.Instance.LogError(string.Format("Failed to send the message - Conversation: {0} - Message: {1} - Reason: {2}",
                        sendingMessage.ConversationId, sendingMessage.Id, error));

                        bool shouldCleanOnRetry = false;

                        // The failed text and attachment are put back only when the input box is
                        // empty, so anything typed since is never overwritten; shouldCleanOnRetry
                        // records that they were restored.
                        if (string.IsNullOrEmpty(ChatInput) &&
                            AttachFilePath == null)
                        {
                            ChatInput = sendingMessage.Content;
                            AttachFilePath = sendingMessage.Attachment == null ? null : sendingMessage.Attachment.FileName;
                            shouldCleanOnRetry = true;
                        }

                        string msgContent = string.Empty;

                        // Dialog preview: an empty text shows an attachment label, and text over
                        // 50 characters is cut. For example, a 120-character message shows its
                        // first 50 characters followed by a resource suffix.
                        if (string.IsNullOrEmpty(sendingMessage.Content))
                        {
                            msgContent = Resources.ConversationViewModel_DoSend___Attachment_;
                        }
                        else if (sendingMessage.Content.Length > 50)
                        {
                            msgContent = string.Format("{0}{1}", sendingMessage.Content.Substring(0, 50), Resources.ConversationViewModel_DoSend_____);
                        }
                        else
                        {
                            msgContent = sendingMessage.Content;
                        }


                        UIRunner.Instance.Invoke(() =>
                        {
                            DialogHelper.Instance.ShowDialogEx(this,
                            Resources.ConversationViewModel_DoSend_Unable_to_Send_Message,
                                string.Format("{0} \"{1}\"", Resources.ConversationViewModel_DoSend_Message_could_not_be_sent, msgContent),
                                string.Empty,
                                new[] { Resources.ConversationViewModel_DoSend_Retry_Send, Resources.ConversationViewModel_DoSend_Cancel },
                                SystemIcons.Warning, ret =>
                                {
                                    // Button 0 is Retry. The restored input is cleared only if
                                    // this failure restored it, because the retry resends the
                                    // original message object and the box would otherwise hold a
                                    // duplicate.
                                    if (ret == 0)
                                    {
                                        retry = true;

                                        if (shouldCleanOnRetry)
                                        {
                                            ChatInput = string.Empty;
                                            AttachFilePath = null;
                                        }
                                    }
                                }, null, 0);
                        });
                    }
                    if (retry)
                    {
                        // The retry reuses the same message and ClientUUID, so a second failure
                        // removes the correct pending entry again.
                        UIRunner.Instance.BeginInvoke(() =>
                        {
                            DoSend(sendingMessage);
                        });

                    }
                });
            }
        }

        /// <summary>
        /// Checks run in order: a current user exists, messaging is allowed, the group size limit,
        /// attachment permission, and file validity. Then the typing timer stops, the text size is
        /// checked and the message is sent. Input and attachment are cleared at the end whether or
        /// not the message was sent.
        /// </summary>
        private void OnSend()
        {
            var user = UserManager.Instance.GetUser();
            if (user == null)
            {
                LogManager.Instance.LogError("Trying to send a group message but the current user is NULL!!. Abort sending message");
                return ;
            }
            if(!user.IsPermissionEnabled(PermissionEnum.Messaging))
            {
                RolePermissionHelper.ShowRolePermissionDisabledDialog(Resources.ConversationViewModel_DoSend_Your_administrator_has_disabled_sending_and_receiving_messages_);
                return ;
            }

            // Uses the user's participant limit when it is positive, else 50. A new conversation
            // is refused once it has limit minus one picked receivers; for a limit of 10, nine
            // receivers are refused.
            int maxParticipants = user.TextConversationSettings == null || user.TextConversationSettings.ParticipantLimit <= 0 ?
                MAX_GROUP_MESSAGE_RECIPIENTS : user.TextConversationSettings.ParticipantLimit;

            if (Conversation.IsNew && Receivers.Count >= maxParticipants - 1)
            {
                var buttons = new[] { Resources.ConversationViewModel_OnSend_OK };
                DialogHelper.Instance.ShowDialogEx(this, Resources.ConversationViewModel_OnSend_Could_Not_Send_Message, string.Format(Resources.ConversationViewModel_OnSend_Group_Messages_must_have_less_than__0__recipients_, maxParticipants), "", buttons, DialogHelper.WarningIcon, ret => { });
                return ;
            }

            var attachment = null as Models.Attachment;
            var fileSizeValid = true;
            bool isTextMessageAttached = !string.IsNullOrEmpty(_chatInput);

            if (!string.IsNullOrEmpty(AttachFilePath))
            {
                // Messaging permission was already checked above, so this refuses only when
                // attachments in particular are disabled.
                if (user != null && user.IsPermissionEnabled(PermissionEnum.Messaging) && (!user.IsPermissionEnabled(PermissionEnum.Attachments)))
                {
                    RolePermissionHelper.ShowRolePermissionDisabledDialog(Resources.ConversationViewModel_DoSend_You_administrator_has_disabled_sending_messages_that_include_attachments_);
                    return;
                }

                var errorType = int.MinValue;
                // On a CheckFileInfo failure with error type 1 the file picker reopens, its result
                // replaces the attachment, and the text is kept unsent. Any other failure leaves
                // the attachment null, so the text goes out without it.
                if (CheckFileInfo(AttachFilePath, isTextMessageAttached, out errorType))
                {
                    attachment = new Models.Attachment(AttachFilePath);
                }
                else
                {
                    if (errorType == 1)
                    {
                        AttachFilePath = DialogHelper.Instance.ShowFileDialog();
                        return;
                    }
                }
            }

            // Stopping the timer first means the ChatInput clear below calls StopTyping with the
            // timer disabled, so no separate typing-off signal is published after a send.
            if (senderSideTimer != null)
                senderSideTimer.Stop();
    
            if (isTextMessageAttached)
            {
                EnsureMessageSizeIsValid(_chatInput, out fileSizeValid);
            }

            // When the text fails the size check nothing is sent, but the input is still cleared
            // below.
            if (fileSizeValid)
            {
                DoSend(TextMessage.CreateInstance(_conversation.Id, user.Id, _chatInput, attachment));
            }
                
            ChatInput = string.Empty;
            AttachFilePath = null;
        }

        /// <summary>
        /// An empty argument loads the next page using the stored page token. The "before" and
        /// "after" resource strings load messages older than the first or newer than the last shown
        /// message. New conversations and loads already running are skipped.
        /// </summary>
        private void OnLoadMessageHistory(string str)
        {
            LogManager.Instance.LogInfo("OnLoadMessageHistory:: conv id = " + Conversation.Id  + ", CanExecuteLoadMessageHistory = " + CanExecuteLoadMessageHistory + ", _hasLoadedAllPages = " + _hasLoadedAllPages);

            if (Conversation.IsNew || IsLoadingMessage || IsLoadingAfterMessage)
            {
                LogManager.Instance.LogInfo("OnLoadMessageHistory:: conv id = " + Conversation.Id + (", isNew = " + Conversation.IsNew + ", IsLoadingMessage = " + IsLoadingMessage + ", IsLoadingAfterMessage = " + IsLoadingAfterMessage));
                return;
            }

            if (!String.IsNullOrEmpty(str))
            {
                // Before/after loads need a message to anchor on; with an empty list nothing is
                // requested.
                if (_messages.Count < 1)
                {
                    return;
                }

                AbstractMessage item = null;

                if (str.Equals(Resources.RoomViewModel_OnLoadRoomMessageHistory_before))
                {
                    // Older messages are requested relative to the first shown message's
                    // CreatedAt; only the error callback here clears IsLoadingMessage.
                    item = (_messages[0]).Model;
                    IsLoadingMessage = true;

                    IChatClient client;

                    if (ChimeClientManager.Instance.TryGetChatClient(out client))
                    {
                        client.GetMessagesForConversation(_conversation.Id, (result =>
                                {
                                    
                                    LogManager.Instance.LogInfo(String.Format("OnLoadMessageHistory:: load before, updateMessageCollection:: update message in conv/room id = {0}, queue updateMessageCollection, count = {1}", Id, result.messages.Count));
                                    UpdateMessageCollection(result.messages, false);
                                }),
                                (error, code) =>
                                {
                                    IsLoadingMessage = false;
                                },
                                item.CreatedAt,
                                null,
                                null, ChimeClientManager.MessageDefaultLimit
                            );
                    }

                }
                else if (str.Equals(Resources.RoomViewModel_OnLoadRoomMessageHistory_after))
                {
                    item = (_messages[_messages.Count - 1]).Model;
                    // The newest entry may be a pending send with no server Id, and no "after"
                    // request is made from it.
                    if(item.Id == null)
                    {
                        return;
                    }
                    IsLoadingAfterMessage = true;

                    DateTime currentTime = DateTime.Now;
                    // At most one "after" request per second. For example, calls at t and at t+0.4
                    // s: the second resets the flag and returns.
                    if ((currentTime.Subtract(_dateTime).TotalSeconds > 1))
                    {
                        _dateTime = currentTime;
                    }
                    else
                    {
                        IsLoadingAfterMessage = false;
                        return;
                    }

                    IChatClient client;

                    if (ChimeClientManager.Instance.TryGetChatClient(out client))
                    {
                        client.GetMessagesForConversation(_conversation.Id,
                            (result =>
                            {
                                LogManager.Instance.LogInfo(String.Format("OnLoadMessageHistory:: load after, update message in conv/room id = {0}, queue updateMessageCollection, count = {1}", Id, result.messages.Count));
                                var lastMessage = result.messages.LastOrDefault();
                                // An empty result ends the "after" load and queues
                                // NoMessageAfterEvent, so the view can stop asking.
                                if (lastMessage == null)
                                {
                                    IsLoadingAfterMessage = false;
                                    UIRunner.Instance.BeginInvoke(() => EventManager.Instance.Send(new NoMessageAfterEvent()));
                                    return;
                                }

                                // The callback runs per added message view model; when the last
                                // one of the batch is added, the view scrolls to the batch's first
                                // message and the loading flag clears.
                                UpdateMessageCollection(result.messages, false, (mvm) =>
                                {
                                    if (lastMessage != null && mvm != null && lastMessage.Equals(mvm.Model))
                                    {
                                        var message = result.messages.First();
                                        EventManager.Instance.Send(new ScrollToMessageEvent(){UniqueId = message.Id});
                                        IsLoadingAfterMessage = false;
                                        LogManager.Instance.LogInfo(String.Format("OnLoadMessageHistory:: load after, update message in conv/room id = {0}, done updateMessageCollection, count = {1}", Id, result.messages.Count));
                                    }
                                });
                            }),
                            (error, code) =>
                            {
                                IsLoadingAfterMessage = false;
                            },
                            null,
                            item.CreatedAt,
                            null, ChimeClientManager.MessageDefaultLimit
                        );
                    }
                }
                return;
            }

            // Paging stops once a result arrived with an empty next token;
            // CanExecuteLoadMessageHistory also blocks a second request until this one finishes or
            // fails.
            if (LoadMessageHistoryCommand != null && CanExecuteLoadMessageHistory && !_hasLoadedAllPages)
            {
                IsLoadingMessage = true;
                CanExecuteLoadMessageHistory = false;

                LogCurrentMsgTime();

                IChatClient client;

                if (ChimeClientManager.Instance.TryGetChatClient(out client))
                {
                    client.GetMessagesForConversation(_conversation.Id,
                    (result =>
                    {
                        var messages = result.messages;
                        // The next token is stored for the following page, and an empty token
                        // marks the history as fully loaded.
                        _nextPageToken = result.next;
                        _hasLoadedAllPages = string.IsNullOrEmpty(result.next);
                        
                        LogManager.Instance.LogInfo(String.Format("LoadMessageHistoryCommand: OnLoadMessageHistory:: update message in conv/room id = {0}, queue updateMessageCollection, count = {1}", Id, result.messages.Count));
                        var lastMessage = result.messages.LastOrDefault();

                        UpdateMessageCollection(result.messages, false, (mvm) =>
                        {
                            if (lastMessage != null && mvm != null && lastMessage.Equals(mvm.Model))
                            {
                                LogRetrievedMessageTime(messages);

                                LogManager.Instance.LogInfo(String.Format("LoadMessageHistoryCommand: OnLoadMessageHistory:: update message in conv/room id = {0}, done updateMessageCollection, count = {1}", Id, result.messages.Count));
                            }
                        });
                    }),
                    ((error, code) =>
                    {
                        LogManager.Instance.LogInfo("OnLoadMessageHistory:: error loading messages; conv id = " + Conversation.Id + ", err = " + error);

                        // Flags are reset first so the history can be requested again, and any
                        // earlier error dialog is closed before the new one opens.
                        IsLoadingMessage = false;
                        CanExecuteLoadMessageHistory = true;
                        ClearUnableRetrieveMessagesDialog();

                        var buttons = new[] { Resources.ConversationViewModel_OnLoadMessageHistory_Retry, Resources.ConversationViewModel_DoSend_Cancel };
                        DialogHelper.Instance.ShowDialogEx(this, Resources.ConversationViewModel_OnLoadMessageHistory_Unable_to_Retrieve_Messages,
                            Resources.ConversationViewModel_OnLoadMessageHistory_Communication_with_the_Evmevo_server_took_too_long_, "", buttons, DialogHelper.ErrorIcon, ret =>
                        {
                            // Retry (button 0) discards the paging state and the shown messages
                            // and starts again from the first page through this method.
                            if (ret == 0)
                            {
                                _nextPageToken = null;
                                _hasLoadedAllPages = false;
                                LogManager.Instance.LogInfo(String.Format("OnLoadMessageHistory:: update message in conv/room id = {0}, queue clearMessageCollection", Id));
                                ClearMessageCollection();
                                OnLoadMessageHistory(string.Empty);
                            }

                        }, dialog => { _unableRetrieveMessagesDialog = dialog; });

                    }), default(DateTime?), default(DateTime?), _nextPageToken, ChimeClientManager.MessageDefaultLimit
                 );
                }
            }
        }
        private void LogCurrentMsgTime()
        {
            // Works on a copy of the list so the log reads consistent first and last entries; it
            // only logs and changes nothing.
            List<MessageViewModel> currentMessages = _messages.ToList();
            if (currentMessages != null && currentMessages.Count > 0)
            {
                var firstMessageTime = DateTime.MinValue;
                var lastMessageTime = DateTime.MinValue;
                var firstMessage = currentMessages.First();
                var lastMessage = currentMessages.Last();
                if (firstMessage != null)
                {
                    firstMessageTime = firstMessage.Model.CreatedAt;
                }

                if (lastMessage != null)
                {
                    lastMessageTime = lastMessage.Model.CreatedAt;
                }
                LogManager.Instance.LogInfo("Current:: conv id = " + Conversation.Id + ", count = " + currentMessages.Count + ", first msg time = " + firstMessageTime + ", last msg time = " + lastMessageTime);
            }
        }

        /// <summary>
        /// Logs the first and last CreatedAt of a fetched batch; a null or empty list logs nothing.
        /// </summary>
        private void LogRetrievedMessageTime(List<TextMessage> listMessage)
        {
            if (listMessage != null && listMessage.Count > 0)
            {
                var firstMessageTime = DateTime.MinValue;
                var lastMessageTime = DateTime.MinValue;
                var firstMessage = listMessage.First();

                if (firstMessage != null)
                {
                    firstMessageTime = firstMessage.CreatedAt;
                }
                var lastMessage = listMessage.Last();

                if (lastMessage != null)
                {
                    lastMessageTime = lastMessage.CreatedAt;
                }
                LogManager.Instance.LogInfo("Retrieved:: conv id = " + Conversation.Id + ", count = " + listMessage.Count + ", first msg time = " + firstMessageTime + ", last msg time = " + lastMessageTime);
            }
        }

        private void ClearUnableRetrieveMessagesDialog()
        {
            // The field is cleared before closing so that a second call does not close the same
            // dialog again. InvalidOperationException is caught and logged when the dialog is
            // already closing.
            var dialog = _unableRetrieveMessagesDialog;
            if (dialog != null)
            {
                _unableRetrieveMessagesDialog = null;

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

        private void StartCall()
        {
            var curUser = UserManager.Instance.GetUser();
            // The permission check applies only when a current user is known. The call is started
            // with all profiles, and the flag tells whether it is a one-to-one chat.
            if (curUser != null && !curUser.IsPermissionEnabled(PermissionEnum.StartMeeting))
            {
                RolePermissionHelper.ShowRolePermissionDisabledDialog(Resources.ConversationViewModel_StartCall_Your_administrator_has_disabled_starting_a_meeting_);
                return;
            }

            LogManager.Instance.LogInfo("Starting call...");
            StartAdHocMeeting(Conversation.Profiles,!Conversation.IsGroupChat);
        }

        private bool CanExecuteSend()
        {
            // Needs non-blank text or an attachment path, and at least one receiver either on the
            // conversation or among the picked contacts. Whitespace-only text with an attachment
            // still passes.
            bool shouldEnable = (!string.IsNullOrWhiteSpace(ChatInput) || !string.IsNullOrEmpty(AttachFilePath)) &&
                                (((Conversation.Receivers != null) && Conversation.Receivers.Any()) || Receivers.Any());
            return shouldEnable;
        }

        private void OnKeyDown(KeyEventArgs args)
        {
            // Enter sends unless the only modifier is Shift, so Shift+Enter reaches the text box
            // while Ctrl+Enter also sends. The key is marked handled even when sending is not
            // allowed, so a plain Enter never inserts a line break.
            if (args.Key == Key.Return && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                if (CanExecuteSend())
                {
                    OnSend();
                }
                args.Handled = true;
            }
        }

		private void OnMessageMembersEntered()
		{
			// Requests need 1 to 49 picked receivers and a member editor that was not cancelled.
			// The draft text and attachment travel with the request so the target tab can keep
			// them.
			if (_receivers.Count < 1 || _receivers.Count > MAX_GROUP_MESSAGE_RECIPIENTS - 1 || _isCancelled)
			{
				return;
			}

			ConversationRequestedEvent args = new ConversationRequestedEvent(_receivers.Select(r => r.Profile.Id).ToArray())
				{SkipActivatingMainView = true, DraftChat = _chatInput, DraftAttachment = _attachFilePath, ConversationVM = this};
			
			EventManager.Instance.Send(args);
		}

        public void OnEndEditMembers()
        {
            // With no picked receivers, editing mode stays on.
            if (_receivers.Count < 1)
            {
                return;
            }
            EditingMembers = false;
            RaisePropertyChanged(() => EditingMembers);
            // A tab not yet started on the server merges into an open tab with the same receivers.
            if (Conversation.IsNew)
            {
                EventManager.Instance.Send(new ResolveDuplicateTabsEvent { Receivers = new HashSet<Profile>(_receivers.Select(x => x.Profile)) });
            }
        }

        /// <summary>
        /// If a conversation contains both P2P and Group types, the logic is broken
        /// This method is used to make sure display P2P and Group messages are in the right order
        /// </summary>
        private void EnsureExistingMessagesIncluded(IEnumerable<TextMessage> existingBatch,List<TextMessage> newBatch)
        {
            // Return in case no existing batch is specified
            if (existingBatch == null || existingBatch.Count() == 0)
            {
                return;
            }

            // Return in case no new batch is specified
            if (newBatch == null || newBatch.Count == 0)
            {
                return;
            }

            // Return in case two batches come from two different conversations
            TextMessage newBatchFirstMessage = newBatch.First();
            // Treats newBatch's first message as its oldest, so newBatch must be ascending by
            // CreatedAt. Two batches from different conversations are left untouched.
            TextMessage existingFirstMessage = existingBatch.First();
            
            if (!string.Equals(newBatchFirstMessage.ConversationId, existingFirstMessage.ConversationId, System.StringComparison.Ordinal))
            {
                return;
            }

            // Merge the two batches, sort messages by received time so messages are in the right order
            foreach (TextMessage message in existingBatch)
            {
                // Existing message is older than the oldest message in the new batch, do nothing
                if (message.CreatedAt < newBatchFirstMessage.CreatedAt)
                    continue;

                // Find the proper place to insert existing message into the new batch, and make sure the existing message does not exist already
                bool existingMessageFound = false;
                // The scan runs from the end, and properInsertLocation ends at the lowest index
                // whose time is later than the message. For batch times 10, 20 and 30 and an
                // existing message at 25, it becomes 2, giving 10, 20, 25, 30; a message already
                // in the batch is skipped.
                int properInsertLocation = newBatch.Count;
                for (int i = newBatch.Count - 1; i >= 0; i--)
                {
                    if (message.Equals(newBatch[i]))
                    {
                        existingMessageFound = true;
                        break;
                    }
                    if (message.CreatedAt < newBatch[i].CreatedAt)
                    {
                        properInsertLocation = i;
                    }
                }
                
                if (existingMessageFound)
                    continue;
                
                // Found proper place to insert the existing message, time to do it!
                newBatch.Insert(properInsertLocation, message);
            } 
        }

        private void UpdateFreeBusyDescription(string profileId, DateTime? freeAtTime, DateTime? busyAtTime)
        {
            // Rebuilds the free/busy text shown for the receiver from the given times.
            FreeBusyDescription = FreeBusyHelper.GetFreeBusyDescription(profileId, freeAtTime, busyAtTime, true);
        }

        private readonly ObservableCollection<Models.Contact> _typingIndicators = new ObservableCollection<Models.Contact>();

        private void UpdateTypingIndicator(MessageViewModel messageVM)
        {
            // A message from someone other than the current user clears that person's typing flag,
            // since they have just sent.
            if (messageVM.MessageProfile != null && !messageVM.MessageProfile.IsCurrentUser)
            {
                var typingIndicator = TypingIndicators.FirstOrDefault(x => x.Profile.Equals(messageVM.MessageProfile));
                SetTypingIndicatorFlag(typingIndicator, false);
            }
        }
        
        public void RefreshMessages(IEnumerable<RenveDex.Models.TextMessage> messages, bool markAllRead = false)
        {
            // The sequence is enumerated several times (Count, LastOrDefault, the update), so
            // callers should pass a materialized collection.
            LogManager.Instance.LogInfo(String.Format("ConversationViewModel: RefreshMessages:: update message in conv/room id = {0}, queue updateMessageCollection, count = {1}", Id, messages.Count()));

            var lastMessage = messages.LastOrDefault();

            UpdateMessageCollection(messages, true, (mvm) =>
                        {
                            if (lastMessage != null && mvm != null && lastMessage.Equals(mvm.Model))
                            {
                                LogManager.Instance.LogInfo(String.Format("ConversationViewModel: RefreshMessages:: update message in conv/room id = {0}, done updateMessageCollection, count = {1}", Id, messages.Count()));
                            }
                        }, markAllRead);
        }

        public override void MarkAllMessagesAsRead()
        {
            // Returns early when nothing is unread or the list is empty. Messages are marked read
            // up to the newest one not sent by the user; if every shown message is the user's own,
            // the count is left as it is.
            if (UnreadMessageCount < 1 || _messages.Count < 1)
            {
                return;
            }

            LogManager.Instance.LogInfo("Marking all messages as read...");

            var lastMessage = _messages.LastOrDefault(m => !m.Model.IsOwnMessage);

            if (lastMessage != null)
            {
                TextConversationManager.Instance.MarkConversationMessageAsRead(lastMessage.Model as TextMessage);
                UnreadMessageCount = 0;

                EventManager.Instance.Send(new RefreshEvmevoTitleEvent());
            }
        }

        public void UpdateFreeBusyDescription()
        {
            // Runs only for a single receiver with an Id. It uses the FreeAt and BusyAt cached by
            // the presence handler, so switching tabs rebuilds the text without a new presence
            // event.
            if (Receivers == null ||
                Receivers.Count > 1 ||
                Conversation == null ||
                Conversation.Receiver == null ||
                string.IsNullOrEmpty(Conversation.Receiver.Id))
            {
                return;
            }
            Profile receiver = Conversation.Receiver;
            UpdateFreeBusyDescription(receiver.Id, receiver.FreeAt, receiver.BusyAt);
        }

        
        public void LoadCurrentConversationMessages(bool forceRefresh = false, bool markAllRead = true)
        {
            // IsMissedCallMessage skips exactly one load and then resets itself.
            if(IsMissedCallMessage)
            {
                IsMissedCallMessage = false;
                return;
            }
            
            CanExecuteLoadMessageHistory = true;

            // An existing conversation loads directly. A new one is first started on the server
            // with its receivers, or with the picked contacts, and that server conversation's
            // messages are loaded without replacing Conversation here.
            if (!_conversation.IsNew)
            {
                LoadMessagesForConversation(_conversation, forceRefresh, markAllRead);
                return;
            }
            
            HashSet<Profile> profiles = (_conversation.Receivers != null ? _conversation.Receivers : new HashSet<Profile>(_receivers.Select(x => x.Profile)));

            IChatClient client;

            if (profiles.Count > 0 && ChimeClientManager.Instance.TryGetChatClient(out client))
            {
                string[] profileIds = profiles.Select(x => x.Id).ToArray();

                LogManager.Instance.LogInfo("Starting a conversation with ", profileIds.Length, " contacts...");

                client.StartConversation(profileIds, (conversation =>
                {
                    LoadMessagesForConversation(conversation, true, markAllRead);
                    LogManager.Instance.LogInfo("Successfully Started the conversation with ID ", conversation.Id);
                }), ((error, code) =>
                {
                    // A failed start clears the shown messages so the tab does not keep those of
                    // an earlier set of picks.
                    UIRunner.Instance.BeginInvoke(() => _messages.Clear());
                    LogManager.Instance.LogError(string.Format("Failed to start a conversation with {0} contacts: {1}", profileIds.Length, error));
                }));
            }
        }

        private void LoadMessagesForConversation(TextConversation conversation, bool forceRefresh = false, bool markAllRead = true)
        {
            LogManager.Instance.LogInfo(String.Format("Loading messages:: conv id = {0}, forceRefresh = {1}, markAllRead = {2}, hasLoadedAllPages = {3}, hasLoadedAnyMessages = {4}", conversation.Id, forceRefresh, markAllRead, _hasLoadedAllPages, HasLoadedAnyMessages));

            // Unless forced, a conversation that already has messages (or all its pages) is not
            // fetched again; the list is re-announced and optionally marked read.
            if (!forceRefresh && (_hasLoadedAllPages || HasLoadedAnyMessages))
            {
                UIRunner.Instance.BeginInvoke(() =>
                 {
                     RaisePropertyChanged(() => Messages);

                     if (markAllRead)
                     {
                         MarkAllMessagesAsRead();
                     }
                 });

                return;
            }

            if (conversation != null && !conversation.IsNew)
            {
                IsLoadingMessage = true;

                IChatClient client;
                
                if (ChimeClientManager.Instance.TryGetChatClient(out client))
                {
                    var conversationID = conversation.Id;
                    client.GetMessagesForConversation(conversationID,
                        (result =>
                        {
                            List<TextMessage> messages = result.messages;
                            _nextPageToken = result.next;
                            // The first-page result sets the paging state that
                            // OnLoadMessageHistory continues from.
                            _hasLoadedAllPages = string.IsNullOrEmpty(result.next);

                            LogManager.Instance.LogInfo(String.Format("Loading messages:: conv id = {0}, count = {1}, hasLoadedAllPages = {2}.", Conversation.Id, messages.Count, _hasLoadedAllPages));

                            LogCurrentMsgTime();

                            LogRetrievedMessageTime(messages);

                            // The result is used only while the loading flag is still set, so a
                            // load cancelled meanwhile (RefreshGroupMessageEvent clears the flag)
                            // is ignored. The backing field is cleared directly and the
                            // notification is queued with the merge, and the batch is always
                            // refreshed with markAllRead true.
                            if (_isLoadingMessage)
                            {
                                _isLoadingMessage = false;
                                UIRunner.Instance.BeginInvoke(() =>
                                {
                                    RaisePropertyChanged(() => IsLoadingMessage);

                                    // Reordering Messages
                                    EnsureExistingMessagesIncluded(_messages.Select(m => m.Model as TextMessage), messages);
                                   
                                    // Update
                                    RefreshMessages(messages, true);
                                });
                            }
                        }), ((error, code) =>
                      {
                          LogManager.Instance.LogError(
                              string.Format("Error loading conversations.... {0}", error));
                          UIRunner.Instance.BeginInvoke(() =>
                          {
                              IsLoadingMessage = false;
                          });
                      }), null, null, null, ChimeClientManager.MessageDefaultLimit);
                }
            }
            else
            {
                // A null or new conversation has nothing to fetch, so the shown list is cleared.
                UIRunner.Instance.BeginInvoke(() => _messages.Clear());
            }
        }

        public void UpdateMessage(TextMessage message, bool updateTypingIndicator = false, bool refreshTitle = false, bool idAndStateOnly = false)
        {
            // Updates need a server Id; pending messages without one are ignored.
            if (message == null || string.IsNullOrEmpty(message.Id))
            {
                return;
            }

            UpdateMessageCollection(message,
                (mvm) =>
                {
                    if (mvm != null)
                    {
                        if (updateTypingIndicator)
                        {
                            UpdateTypingIndicator(mvm);
                        }
                        if (refreshTitle)
                        {
                            EventManager.Instance.Send(new RefreshEvmevoTitleEvent());
                        }
                    }
                });
        }

        public override int NumOfReceipts
        {
            get
            {
                TextConversation conversation = Conversation;
                // Falls back to 1 when there is no conversation or receiver set.
                return conversation == null || conversation.Receivers == null ? 1 : conversation.Receivers.Count;
            }
        }

        public bool TypingIndicatorFlagged
        {
            // True while at least one receiver's typing flag is set.
            get { return _typingIndicators.Count(t => t.Flag) > 0; }
        }

        public ObservableCollection<Models.Contact> TypingIndicators
        {
            get { return _typingIndicators; }
        }

        public void ListenToTypingIndicatorInfo()
        {
            // Only conversations that exist on the server publish typing events. Earlier
            // indicators and timers are released first, and one indicator and one timer are
            // created per receiver, keyed by profile Id.
            if (!Conversation.IsNew)
            {
                CleanUp();

                if (Conversation.Receivers == null)
                {
                    return;
                }
                
                UIRunner.Instance.BeginInvoke(() =>
                    {
                        foreach (Models.Profile receiver in Conversation.Receivers)
                        {
                            // Recipient side timer, used to decide whether a recipient has stop typing               
                            TypingIndicators.Add(new Models.Contact() { Profile = receiver, Flag = false });
                            Timer recipientSideTimer = new Timer() { Interval = recipientSideInterval, AutoReset = false, Enabled = false };
                            // The timer is one-shot, so if no new typing-on arrives within the
                            // interval it fires once and clears that receiver's flag.
                            recipientSideTimer.Elapsed += (sender, e) =>
                                {

                                    LogManager.Instance.LogInfo("Conversation ", _conversation.Id, ": Typing indicator timer elapsed");
                                    UIRunner.Instance.BeginInvoke(() =>
                                        {
                                            var typingIndicator = TypingIndicators.FirstOrDefault(x => x.Profile.Equals(receiver));
                                            SetTypingIndicatorFlag(typingIndicator, false);
                                        });
                                };

                            // Only the first timer for a profile Id is kept in the dictionary.
                            if (!recipientSideTimers.ContainsKey(receiver.Id))
                            {
                                recipientSideTimers.Add(receiver.Id, recipientSideTimer);
                            }
                        }
                    });
                    
                EventManager.Instance.Register<TypingIndicatorOnEvent>(this, action =>
                {
                    // Events for other conversations, or for profiles without a timer, are
                    // ignored.
                    if (action.ConversationId != _conversation.Id || !recipientSideTimers.ContainsKey(action.ProfileId))
                    {
                        return;
                    }
                    LogManager.Instance.LogInfo("Conversation ", _conversation.Id, ": Juggernaut says recipient is typing");
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        var typingIndicator = TypingIndicators.FirstOrDefault(x => x.Profile.Id.Equals(action.ProfileId));
                        Timer recipientSideTimer;
                        recipientSideTimer = recipientSideTimers[action.ProfileId];

                        // Acts only when the flag is not yet set. Setting Interval on a running
                        // timer restarts its countdown, and a stopped one is started.
                        if ((typingIndicator != null) && (!typingIndicator.Flag) && (recipientSideTimer != null))
                        {
                            SetTypingIndicatorFlag(typingIndicator, true);

                            if (recipientSideTimer.Enabled)
                            {
                                recipientSideTimer.Interval = recipientSideInterval;
                            }
                            else
                            {
                                recipientSideTimer.Start();
                            }
                        }
                    });
                });
                
                EventManager.Instance.Register<TypingIndicatorOffEvent>(this, action =>
                {
                    // A typing-off event clears the flag at once and stops the timer, instead of
                    // waiting for it to elapse.
                    if (action.ConversationId != _conversation.Id || !recipientSideTimers.ContainsKey(action.ProfileId))
                    {
                        return;
                    }
                    LogManager.Instance.LogInfo("Conversation ", _conversation.Id, ": Juggernaut says recipient has stopped typing");
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        var typingIndicator = TypingIndicators.FirstOrDefault(x => x.Profile.Id.Equals(action.ProfileId));
                        var recipientsSideTimer = recipientSideTimers[action.ProfileId];
                        SetTypingIndicatorFlag(typingIndicator, false);
                        if (recipientsSideTimer != null)
                        {
                            recipientsSideTimer.Stop();
                        }
                    });
                });
            }
        }

        private void SetTypingIndicatorFlag(Models.Contact typingIndicator, bool flag)
        {
            // A null indicator (unknown profile) is ignored, and the aggregate
            // TypingIndicatorFlagged is re-announced after each change.
            if (typingIndicator != null)
            {
                typingIndicator.Flag = flag;
                RaisePropertyChanged(() => TypingIndicatorFlagged);
            }
        }

        public void StopTyping()
        {

            // Typing-off is published only while the sender timer is running, meaning typing-on
            // went out within the last interval, and only for a conversation already on the
            // server.
            if (senderSideTimer != null && senderSideTimer.Enabled && !Conversation.IsNew)
            {
                var conversationID = _conversation.Id;
                IChatClient client;
                
                if (ChimeClientManager.Instance.TryGetChatClient(out client))
                {
                    client.SetTypingIndicatorOff(conversationID);
                    senderSideTimer.Stop();
                }
            }
        }

        public void OnTyping()
        {
            // Empty input counts as stopping. Otherwise typing-on is published at most once per
            // sender-timer interval; keystrokes while it runs send nothing.
            if (string.IsNullOrEmpty(ChatInput))
            {
                StopTyping();
                return;
            }

            if (senderSideTimer != null && !senderSideTimer.Enabled && !Conversation.IsNew)
            {
                var conversationID = _conversation.Id;
                LogManager.Instance.LogInfo("Conversation:", conversationID, ": Publishing message TypingIndicatorOn...");
                IChatClient client;
                
                if (ChimeClientManager.Instance.TryGetChatClient(out client))
                {
                    client.SetTypingIndicatorOn(conversationID);
                    senderSideTimer.Start();
                }
            }
        }

        public void CleanUp()
        {
            // The published-action handles are released and nulled so that a later call to CleanUp
            // does nothing for them. StopTyping runs before the typing-off action is removed.
            if (presenceUpdateAction != null)
            {
                Conversation.RemoveCreateAction(presenceUpdateAction);
                presenceUpdateAction = null;
            }
            if (typingIndicatorOnAction != null)
            {
                _conversation.RemovePublishAction(typingIndicatorOnAction);
                typingIndicatorOnAction = null;
            }

            if (typingIndicatorOffAction != null)
            {
                StopTyping();
                _conversation.RemovePublishAction(typingIndicatorOffAction);
                typingIndicatorOffAction = null;
            }
            
            // Indicators and recipient timers are released on a queued UI callback; the sender
            // timer is only disabled here, so it can be reused after the next
            // ListenToTypingIndicatorInfo.
            UIRunner.Instance.BeginInvoke(() =>
                {
                    TypingIndicators.Clear();
                    RaisePropertyChanged(() => TypingIndicatorFlagged);
                
                    foreach (Timer recipientSideTimer in recipientSideTimers.Values)
                    {
                        recipientSideTimer.Dispose();
                    }
                    recipientSideTimers.Clear();
                });

            if (senderSideTimer != null)
            {
                senderSideTimer.Enabled = false;
            }
           
        }

        public void Dispose()
        {
            // CleanUp runs before the sender timer is disposed, because its StopTyping call reads
            // that timer.
            IsLoadingMessage = false;
            CleanUp();

            if (senderSideTimer != null)
            {
                senderSideTimer.Dispose();
                senderSideTimer = null;
            }

            EventManager.Instance.UnregisterAll(this);
        }

        private void SetupPresenceUpdateHandle()
        {
            // Presence updates from the conversation's presence channel are passed to
            // PresenceManager. The returned handle is kept so CleanUp can remove the action.
            presenceUpdateAction = Conversation.AddUpdateAction(new Action<RenveDex.Models.Presence>((update) =>
            {
                LogManager.Instance.LogInfo("Juggernaut says ProfilePresenceUpdate for user: ", update.ProfileId);
                PresenceManager.Instance.UpdateProfilePresence(update);
            }), Conversation.PresenceChannel);
        }
    }
}
