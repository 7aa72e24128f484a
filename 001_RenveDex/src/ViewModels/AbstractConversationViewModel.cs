/*
 * Abstract view model for one conversation: it keeps the conversation's messages in time order,
 * merges incoming messages into that list on the UI thread, checks attachments and message size
 * with dialogs, and tracks whether the user is actually reading. Incoming messages are matched to
 * existing entries by server id or by client UUID, so a locally sent message is updated in place
 * when it comes back from the server. Reading means the conversation is selected, the app window
 * is active and the system has been idle for under thirty seconds. When the user is idle, a
 * one-second timer polls until activity resumes and then calls the subclass's
 * MarkAllMessagesAsRead. Deselecting the conversation clears the message list.
 */
using RenveDex.Chat;
using RenveDex.Controls;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static RenveDex.Helpers.Constants;
using static RenveDex.Helpers.DialogHelper;
using Timer = System.Timers.Timer;

namespace RenveDex.ViewModels
{
    public abstract class AbstractConversationViewModel : BaseViewModel
    {
        public string Id { get; private set; }

        protected readonly ObservableCollection<MessageViewModel> _messages;
        /// <summary>
        /// These flags and _nextPageToken are used by HasLoadedAnyMessages to tell whether any
        /// history page has arrived yet.
        /// </summary>
        protected bool _isLoadingMessage, _isLoadingAfterMessage, _hasLoadedAllPages;
        protected string _nextPageToken;

        /// <summary>
        /// This is the only property setter here that passes a lock object to
        /// SetValueAndRaiseEvent, because UpdateMessageCollection sets this flag from the caller's
        /// thread.
        /// </summary>
        private readonly object _canExecuteLoadMessageHistoryLock = new object();
        protected bool _canExecuteLoadMessageHistory = true;
        private bool _requiresFocus;
        /// <summary>
        /// -1 is the initial value, and the setter stores values without raising a change
        /// notification.
        /// </summary>
        private int _position = -1;
        private bool _isCallButtonEnabled = true;

        /// <summary>
        /// This is the idle threshold: IsSystemActiveForMessages treats the user as present only
        /// while system idle time is below this many seconds.
        /// </summary>
        public const int DELAY_MESSAGE_READ_SECONDS = 30;
        /// <summary>
        /// This is the polling interval of the idle-tracking timer, converted to milliseconds when
        /// the timer is created.
        /// </summary>
        public const int  DELAY_SECOND = 1;
        private bool _isSelected;
        private Timer _messageReadTimer;

        public AbstractConversationViewModel(string id)
        {
            Id = id;
            _messages = new ObservableCollection<MessageViewModel>();
        }

        /// <summary>
        /// Each new MessageViewModel receives this receipt count, and subclasses may override it.
        /// </summary>
        public virtual int NumOfReceipts { get { return 1; } }

        public bool IsCallButtonEnabled
        {
            get
            {
                return _isCallButtonEnabled;
            }
            set
            {
                SetValueAndRaiseEvent(ref _isCallButtonEnabled, value, () => IsCallButtonEnabled);
            }
        }

        public bool IsWindowActive
        {
            get
            {
                // This checks the main application window's view model type, not a window
                // belonging to this conversation.
                var isWindowActive = WindowManager.Instance.GetIsWindowActiveForViewModel(typeof(AppWindowViewModel));
                return isWindowActive;
            }
        }
        
        public bool EditingMembers { get; protected set; }

        public ObservableCollection<MessageViewModel> Messages
        {
            get
            {
                return _messages;
            }
        }

        public bool IsLoadingMessage
        {
            get
            {
                return _isLoadingMessage;
            }
            set
            {
                SetValueAndRaiseEvent(ref _isLoadingMessage, value, () => IsLoadingMessage);
            }
        }

        public bool IsLoadingAfterMessage
        {
            get { return _isLoadingAfterMessage; }
            set
            {
                SetValueAndRaiseEvent(ref _isLoadingAfterMessage, value, () => IsLoadingAfterMessage);
            }
        }

        /// <summary>
        /// Returns false until a page token has been received or all pages are loaded. After that,
        /// it returns true only if some message has a server Id, so messages that are still sending
        /// with only a client UUID do not count.
        /// </summary>
        protected bool HasLoadedAnyMessages
        {
            get
            {
                if (_nextPageToken == null && !_hasLoadedAllPages)
                {
                    return false;
                }

                return _messages.Count > 0 && _messages.FirstOrDefault(m => IsExistingMessage(m)) != null;
            }
        }

        public bool CanExecuteLoadMessageHistory
        {
            get
            {
                return _canExecuteLoadMessageHistory;
            }
            set
            {
                SetValueAndRaiseEvent(ref _canExecuteLoadMessageHistory, value, () => CanExecuteLoadMessageHistory, _canExecuteLoadMessageHistoryLock);
            }
        }

        public int Position
        {
            get
            {
                return _position;
            }
            set
            {
                _position = value;
            }
        }

        public ConversationMuteOption MuteOption
        {
            get;
            protected set;
        }

        public ICommand ViewImageCommand
        {
            get
            {
                // A new command instance is built on every read of this property.
                return new DelegateCommandWithParam((obj) =>
                {
                    Attachment vm = obj as Attachment;
                    if (vm != null)
                    {
                        WindowsImageViewerViewModel winImageVM = new WindowsImageViewerViewModel(vm);
                        WindowManager.Instance.ShowWindow(typeof(WindowsImageViewerViewModel), winImageVM);
                    }
                });
            }
        }

        public abstract void MarkAllMessagesAsRead();

        public void StartAdHocMeeting(List<Profile> profiles, bool IsOneOnOne)
        {
            // The call button is disabled before the meeting starts, and nothing in this class
            // turns it back on.
            IsCallButtonEnabled = false;
            AdHocMeeting.StartAdHocMeeting(profiles, IsOneOnOne);
        }

        public bool RequiresFocus
        {
            get { return _requiresFocus; }
            set
            {
                _requiresFocus = value;
                RaisePropertyChanged(() => RequiresFocus);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
                // Focus is requested only for a selected conversation that is not in
                // member-editing mode.
                RequiresFocus = value && !EditingMembers;
                if (!_isSelected)
                {
                    LogManager.Instance.LogInfo(string.Format("IsSelected:: update message in conv/room id = {0}, queue clearMessageCollection", Id));
                    // Deselecting queues a clear of the whole list on the UI thread, so the
                    // messages must be loaded again after reselecting.
                    ClearMessageCollection();
                }
            }
        }

        // Should display a system notification informing the files rejected - Raised when files cannot be attached
        public bool CheckFileInfo(string filePath, bool hasContent, out int buttonNumber)
        {
            // Int32.MinValue means the dialog callback has not set a choice. buttonNumber is
            // copied right after ShowDialogEx returns, so it holds the user's choice only if the
            // callback has run by then.
            int tempButtonNumber = Int32.MinValue;
            buttonNumber = tempButtonNumber;
            string messageContent = string.Empty;
            string titleContent = Resources.AbstractConversationViewModel_CheckFileInfo_Attachment_Cannot_Be_Sent;
            var info = new System.IO.FileInfo(filePath);
            if (!info.Exists)
            {
                messageContent = Resources.AbstractConversationViewModel_CheckFileInfo_Unable_to_find_the_file_ + System.IO.Path.GetFileName(filePath) + Resources.AbstractConversationViewModel_CheckFileInfo___It_may_have_been_moved_or_deleted__Select__Reattach_File__to_locate_the_file_before_sending_this_message_;
                // The "Send without Attachment" button is offered only when the message has other
                // content to send.
                string[] buttonOptions = hasContent ? new string[] { Resources.AbstractConversationViewModel_CheckFileInfo_Send_without_Attachment, Resources.AbstractConversationViewModel_CheckFileInfo_Reattach_File, Resources.AbstractConversationViewModel_CheckFileInfo_Cancel } : new string[] { Resources.AbstractConversationViewModel_CheckFileInfo_Reattach_File, Resources.AbstractConversationViewModel_CheckFileInfo_Cancel };

                DialogHelper.Instance.ShowDialogEx(null, titleContent, messageContent, null, buttonOptions, ErrorIcon, result =>
                {
                    // The result is normalized to the three-button layout. Without content,
                    // Reattach (0) becomes 1 and Cancel (1) becomes 2, matching their indexes when
                    // content exists. Negative results pass through unchanged. The trailing
                    // argument is Cancel's index in whichever list is shown.
                    tempButtonNumber = result < 0 ? result : hasContent ?  result : result + 1;
                }, null, hasContent? (int?)2 : 1);
                buttonNumber = tempButtonNumber;
                return false;
            }
            // The extension, including its leading dot, is upper-cased before the blacklist
            // lookup.
            if (Constants.UPLOAD_BLACKLIST.Contains(info.Extension.ToUpperInvariant()))
            {
                messageContent = Resources.AbstractConversationViewModel_CheckFileInfo_Files_of_this_type_are_not_allowed_to_be_sent_;
            }
            else if (info.Length > Constants.MAX_FILE_SIZE)
            {
                titleContent = Resources.AbstractConversationViewModel_CheckFileInfo_Attachment_Too_Large;
                messageContent = string.Format(Resources.AbstractConversationViewModel_CheckFileInfo_This_file_attachment_exceeds_the__0__MB_maximum_allowed_size_of_files_that_can_be_sent_, 50);
            }
            else
                return true;

            // Both the blacklisted-type case and the too-large case reach this single OK-only
            // dialog and report failure.
            DialogHelper.Instance.ShowDialogEx(null, titleContent, messageContent, null, new string[] { Resources.AbstractConversationViewModel_CheckFileInfo_OK }, ErrorIcon);
            return false;
        }

        public void EnsureMessageSizeIsValid(string message, out bool isValid)
        {
            // isValid stays false for a null message and also when no chat client is available, in
            // which case no dialog is shown.
            isValid = false;
            if (message == null)
            {
                return;
            }
            // The size is counted in UTF-8 bytes, not characters: "é" counts as 2.
            var messageByteLength = Encoding.UTF8.GetByteCount(message);

            IChatClient chatClient;
            if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
            {
                int maxMessageBytes = chatClient.GetMaxMessageLength();
                isValid = messageByteLength <= maxMessageBytes;

                // The dialog shows the limit converted by BYTES_UNIT.
                if (!isValid)
                {
                    // invalid message size:
                    DialogHelper.Instance.ShowDialogEx(null, Resources.MessageSizeTooLargeTitle, string.Format(Resources.MessageSizeTooLargeHeader, maxMessageBytes / Constants.BYTES_UNIT), null, new string[] { Resources.OkButton }, ErrorIcon);
                }
            }
        }

        /// <summary>
        /// Inserts into a keyed collection by CreatedAt, or replaces the entry that has the same
        /// Id. Messages without an Id are ignored. The work runs on the UI thread.
        /// </summary>
        public void AddOrUpdate(MessageViewModel message, KeyedObservableCollection<string, MessageViewModel> orderedMessages)
        {
            if (orderedMessages == null || message == null || message.Model == null) return;

            var msgModel = message.Model;
            if (string.IsNullOrEmpty(msgModel.Id)) return;

            UIRunner.Instance.BeginInvoke(() =>
            {
                if (orderedMessages.ContainsKey(msgModel.Id))
                {
                    orderedMessages.UpdateItem(msgModel.Id, message);
                }
                else
                {
                    // The new item is appended and then bubbled left past newer items. For
                    // example, with times [1,3,5] and a new 4: 4 >= 5 is false, so they swap; 4 >=
                    // 3 is true, so it stops, giving [1,3,4,5]. An item with an equal time stays
                    // after existing items.
                    orderedMessages.Add(message);
                    for (int index = orderedMessages.Count - 1; index > 0; index--)
                    {
                        if (msgModel.CreatedAt >= orderedMessages[index - 1].Model.CreatedAt)
                            break;

                        orderedMessages[index] = orderedMessages[index - 1];
                        orderedMessages[index - 1] = message;
                    }

                    LogManager.Instance.LogInfo("Added message ", msgModel.Id, " to the view collection");
                }
            });
        }

        /// <summary>
        /// Returns true only when the conversation is selected, the app window is active and the
        /// system is not idle. When the user is idle and trackIfIdle is set, idle polling starts so
        /// the messages can be marked read later.
        /// </summary>
        public bool IsReceiverReadingMessages(bool trackIfIdle = true)
        {
            var isUserActive = false;

            if (_isSelected && IsWindowActive)
            {
                isUserActive = IsSystemActiveForMessages();
                if (!isUserActive && trackIfIdle)
                {
                    TrackSystemIdleChanges();
                }
            }

            return isUserActive;
        }

        protected void ClearMessageCollection()
        {
            UIRunner.Instance.BeginInvoke(() =>
            {
                _messages.Clear();
                LogManager.Instance.LogInfo(string.Format("Update message in conv/room id = {0}, clearing done", Id));
            });
        }

        /// <summary>
        /// The message is appended directly at the end of the list, without UI-thread dispatch or
        /// time ordering, and is shown as Sending.
        /// </summary>
        protected void AddSendingMessageToCollection(AbstractMessage sendingMessage)
        {
            var messageVM = new MessageViewModel(sendingMessage, NumOfReceipts);
            _messages.Add(messageVM);
            messageVM.UpdateMessageState(MessageState.Sending, 0);
            LogManager.Instance.LogInfo(string.Format("Update message in conv/room id = {0}, add sending message done", Id));
        }

        /// <summary>
        /// Loading history is re-enabled even when messages is null.
        /// </summary>
        public void UpdateMessageCollection<T>(IEnumerable<T> messages, bool clearBeforeAdd = false, Action<MessageViewModel> onAdded = null, bool markAllRead = false) where T : AbstractMessage
        {
            IsLoadingMessage = false;
            if (messages == null)
            {
                CanExecuteLoadMessageHistory = true;
                return;
            }

            // The sequence is enumerated only when this queued action runs, so a lazy query is
            // evaluated on the UI thread at that time.
            UIRunner.Instance.BeginInvoke(() =>
            {
                if (clearBeforeAdd)
                {
                    LogManager.Instance.LogInfo(string.Format("Update message in conv/room id = {0}, clearing", Id));
                    _messages.Clear();
                }

                foreach (var message in messages)
                {
                    UpdateMsgCollection(message, onAdded);
                }

                if (markAllRead)
                {
                    MarkAllMessagesAsRead();
                }
            });

            // This flag is set right after the merge is queued, possibly before any of the
            // messages are in the list.
            CanExecuteLoadMessageHistory = true;
        }

        protected void UpdateMessageCollection(AbstractMessage message, Action<MessageViewModel> onAdded = null, bool idAndStateOnly = false)
        {
            if (message == null) {
                return;
            }

            UIRunner.Instance.BeginInvoke(() =>
            {
                UpdateMsgCollection(message, onAdded, idAndStateOnly);
            });
        }

        /// <summary>
        /// Must run on the UI thread because it mutates _messages. The two public overloads
        /// dispatch here.
        /// </summary>
        private void UpdateMsgCollection(AbstractMessage message, Action<MessageViewModel> onAdded = null, bool idAndStateOnly = false)
        {
            if (message == null)
            {
                return;
            }

            var isIdAvailable = !string.IsNullOrWhiteSpace(message.Id);
            var isClientUUIDAvailable = !string.IsNullOrWhiteSpace(message.ClientUUID);
            if (!isIdAvailable && !isClientUUIDAvailable)
            {
                LogManager.Instance.LogError(string.Format("Failed to update message in conv/room id = {0}, message has no id ", Id));
                return;
            }

            // The scan works on a snapshot of the list.
            var messagesInCollection = _messages.ToList();
            // update index and foundMessageVM
            MessageViewModel existingMessage = null;
            var existingMessageIndex = -1;
            var indexByTime = -1;

            // The scan goes from newest to oldest. indexByTime ends at the lowest scanned index
            // whose message is newer than the incoming one. For example, with times [1,3,5] and a
            // new 2, it becomes 2 and then 1, so the message is inserted at 1. If no scanned
            // message is newer, it stays -1 and the message is appended.
            for (var i = messagesInCollection.Count - 1; i >= 0; --i)
            {
                var messageVM = messagesInCollection[i];
                if (messageVM == null || messageVM.Model == null)
		{
                    continue;
                }

                if (message.CreatedAt < messageVM.Model.CreatedAt)
                {
                    indexByTime = i;
                }

                // For each item, an Id match is tried before a client UUID match, so a server echo
                // carrying both can find a pending entry that has only a client UUID.
                if (isIdAvailable && !String.IsNullOrWhiteSpace(messageVM.Model.Id) && String.Equals(message.Id, messageVM.Model.Id))
                {
                   //find existing message by id
                   existingMessage = messageVM;
                   existingMessageIndex = i;
                   break;
                }
                 if (isClientUUIDAvailable && !String.IsNullOrWhiteSpace(messageVM.Model.ClientUUID) && String.Equals(message.ClientUUID, messageVM.Model.ClientUUID))
                {
                   //find existing message by clientUUID
                   existingMessage = messageVM;
                   existingMessageIndex = i;
                   break;
                }
            }

            if (existingMessage != null)
            {
                // update
                if (idAndStateOnly)
                {
                    existingMessage.UpdateIdAndState(message);
                    LogManager.Instance.LogInfo(string.Format("Update message in conv/room id = {0}, message id = {1}, index = {2} update id and state done", Id, message.Id, existingMessageIndex));
                }
                else
                {
                    existingMessage.UpdateMessageDetails(message);
                    LogManager.Instance.LogInfo(string.Format("Update message in conv/room id = {0}, message id = {1}, index = {2} update done", Id, message.Id, existingMessageIndex));
                }
            }
            else
            {
                // add
                var messageVM = new MessageViewModel(message, NumOfReceipts);
                if (indexByTime < 0)
                {
                    _messages.Add(messageVM);
                    LogManager.Instance.LogInfo(string.Format("Message not found, update message in conv/room id = {0}, message id = {1}, indexByTime = {2} add done", Id, message.Id, indexByTime));
                }
                else
                {
                    _messages.Insert(indexByTime, messageVM);
                    LogManager.Instance.LogInfo(string.Format("Message not found, update message in conv/room id = {0}, message id = {1}, indexByTime = {2} insert done", Id, message.Id, indexByTime));
                }

                // The callback fires only for newly added messages, never for updates.
                onAdded?.Invoke(messageVM);
            }
        }

        /// <summary>
        /// A message counts as existing once it has a server Id.
        /// </summary>
        private bool IsExistingMessage(MessageViewModel messageVM)
        {
            if (messageVM == null || messageVM.Model == null)
            {
                return false;
            }

            return !String.IsNullOrEmpty(messageVM.Model.Id);
        }

        private void TrackSystemIdleChanges()
        {
            LogManager.Instance.LogInfo("Tracking system activity due to unread messages...");

            // The timer is created lazily and reused afterwards.
            if (_messageReadTimer == null)
                _messageReadTimer = new Timer(DELAY_SECOND * 1000);

            // The handler is attached only while the timer is stopped, so it is not subscribed
            // twice during one tracking run.
            if (!_messageReadTimer.Enabled)
            {
                _messageReadTimer.Elapsed += OnSystemIdleCheck;
                _messageReadTimer.Start();
            }
        }

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, so this check runs off the UI
        /// thread every second until it stops itself.
        /// </summary>
        private void OnSystemIdleCheck(object sender, System.Timers.ElapsedEventArgs e)
        {
            var isSystemActive = IsSystemActiveForMessages();
            var isNoWindowActive = !IsWindowActive;

            if (isSystemActive)
            {
                MarkAllMessagesAsRead();
            }

            // Polling stops once the user is active again (the messages were just marked read) or
            // once no app window is active. Otherwise the timer keeps ticking.
            if (isSystemActive || isNoWindowActive)
            {
                LogManager.Instance.LogInfo("Stop tracking system activity; Sytem is active: ", isSystemActive, " - Or Window is deactivated: ", isNoWindowActive);
                _messageReadTimer.Stop();
                _messageReadTimer.Elapsed -= OnSystemIdleCheck;
            }
        }

        /// <summary>
        /// Idle time is compared against the threshold in milliseconds: 12000 ms idle is active,
        /// and 30000 ms is not.
        /// </summary>
        private bool IsSystemActiveForMessages()
        {
            var idleInMS = SystemHelper.Instance.GetSystemIdleMS();
            var delayInMS = DELAY_MESSAGE_READ_SECONDS * 1000;
            return idleInMS < delayInMS;
        }
    }
}
