/*
 * Builds the main window's view model. The constructor publishes itself as Instance, creates the
 * roster and every command, runs Init, and then starts the upgrade-check timer. The current
 * conversation, favorite, room, search and meeting are five slots set through SelectTab, which
 * stores the new value, clears the other four and sets NeedShowHome false. Unread totals come from
 * the web app in hybrid mode, or otherwise from summing the lists. Activation marks the current
 * conversation or room as read and queues onboarding; deactivation moves text conversations to the
 * background and sends an event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Threading;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Construction of the main window's view model and the state its other parts share. One tab is
    /// current at a time: selecting a conversation, favorite, room, search or meeting clears the
    /// others and the home view.
    /// </summary>
    public partial class AppWindowViewModel
    {
        /// <summary>
        /// Thirty minutes in milliseconds: 30 * 60 * 1000 = 1,800,000, which is the unit Timer
        /// expects.
        /// </summary>
        private const int CheckUpgradeInterval = 30 * 60 * 1000;

        private readonly ObservableCollection<ConversationViewModel> _activeConversations = new ObservableCollection<ConversationViewModel>();
        private readonly ObservableCollection<ConversationViewModel> _favoriteActiveConversations = new ObservableCollection<ConversationViewModel>();
        private readonly ObservableCollection<RoomViewModel> _activeRooms = new ObservableCollection<RoomViewModel>();
        private readonly Meeting meetingDataContext = new Meeting();
        /// <summary>
        /// Read once when the object is built, so a later change to hybrid mode does not affect
        /// this field.
        /// </summary>
        private readonly bool _showHostedView = UserManager.Instance.IsHybridMode;
        private readonly object isCurrentUserMutedLock = new object();
        private readonly object isMuteOthersOnAnswerCheckedLock = new object();
        private readonly object isVideoAlwaysInFrontLock = new object();

        private ConversationViewModel _currentConversationViewModel;
        private ConversationViewModel _currentFavoriteConversationViewModel;
        private RoomViewModel _currentRoomViewModel;
        private SearchViewModel _currentSearchViewModel;
        private Meeting _currentMeeting;
        private Profile _currentUser;
        private List<Meeting> joinableMeetings = new List<Meeting>();
        private WindowsDevice device;
        private object meetingsCreateActionHandle;
        private AbstractMessage appWindowAbstractMessage;
        private string savedSearchingText;
        private DateTime dateTime;
        private string _searchText, _connectingStatus, _currentMatchedContent;
        private bool _isSearching, _showConnectingStatus, _isHybridAppLoaded, _isHybridAppLoadedError, _isRoomExpanded = true;
        private bool _isCurrentUserMuted, _isMuteOthersOnAnswerChecked, _isVideoAlwaysInFront, _needShowCoachMarks, _needShowHome;
        private bool _showUpgradeBanner, _showUpToDateBanner, _showUpgradePluginBanner, isAllUnreadRoomMessageCountZero;
        private int _selectedCoachMarkIndex, unreadMessageCount, _totalUnreadCount;
        private int? _countDownTime, _upgradeProcess;
        private Profile.ManualAvailabilityEnum _manualAvailability;
        private Contact _selectedContact;
        /// <summary>
        /// All three are System.Threading timers, so their callbacks run on thread-pool threads,
        /// not on the UI thread.
        /// </summary>
        private Timer countDownTimer, checkUpgradeTimer, connectingCountDownTimer;

        public static AppWindowViewModel Instance { get; private set; }

        public AppWindowViewModel()
        {
            // Assigned first, before the roster, the commands and Init, so code that runs during
            // construction can already reach this object through Instance.
            Instance = this;
            RosterViewModel = new RosterViewModel();

            LogoutCommand = new DelegateCommand(TriggerLogoutAppEvent);
            ShutDownCommand = new DelegateCommand(TriggerShutDownAppEvent);
            LaunchHelpCommand = new DelegateCommand(LaunchHelpWindow);
            LaunchInviteCommand = new DelegateCommand(LaunchInviteWindow);
            // The only command here with a can-execute check; CanExecuteCall decides whether it is
            // enabled.
            LaunchMuteAllOthersCommand = new DelegateCommand(LaunchMuteAllOthers, CanExecuteCall);
            LaunchAboutCommand = new DelegateCommand(LaunchAboutWindow);
            LaunchFeedbackCommand = new DelegateCommand(LaunchFeedbackWindow);
            LaunchSendLogsCommand = new DelegateCommand(LaunchSendLogsWindow);
            LaunchNetworkDiagnosticCommand = new DelegateCommand(LaunchNetworkDiagnosticWindow);
            LaunchSettingsCommand = new DelegateCommand(LaunchSettingsWindow);
            CutCommand = new DelegateCommand(Cut);
            CopyCommand = new DelegateCommand(Copy);
            PasteCommand = new DelegateCommand(Paste);
            ShowRoomsCommand = new DelegateCommand(ShowRooms);
            ShowCreateRoomCommand = new DelegateCommand(ShowCreateRoom);
            ResetTextSizeCommand = new DelegateCommand(OnResetTextSize);
            IncreaseTextSizeCommand = new DelegateCommand(OnIncreaseTextSize);
            DecreaseTextSizeCommand = new DelegateCommand(OnDecreaseTextSize);
            WindowActivatedCommand = new DelegateCommand(OnMainWindowActivated);
            WindowDeactivatedCommand = new DelegateCommand(OnMainWindowDeactivated);
            // A minimized main window is treated as deactivated, and any other state as activated.
            WindowStateChangedCommand = new DelegateCommand(() =>
            {
                var window = WindowManager.Instance.FindActiveWindow(typeof(AppWindowViewModel));
                if (window != null && window.WindowState == System.Windows.WindowState.Minimized)
                    OnMainWindowDeactivated();
                else
                    OnMainWindowActivated();
            });
            CloseConversationCommand = new DelegateCommandWithParam<ConversationViewModel>(OnCloseConversation);
            CloseRoomCommand = new DelegateCommandWithParam<RoomViewModel>(OnCloseRoom);
            CloseSearchCommand = new DelegateCommandWithParam<SearchViewModel>(OnCloseSearch);

            // Runs after every command is assigned, so Init can rely on them.
            Init();

            // One-shot and re-armed after each check, so DeferUpgrading can move the next check.
            checkUpgradeTimer = new Timer(state => CheckUpgradeAutomatically(), null, CheckUpgradeInterval, Timeout.Infinite);
        }

        public RosterViewModel RosterViewModel { get; set; }

        public ObservableCollection<ConversationViewModel> ActiveConversations { get { return _activeConversations; } }

        public ObservableCollection<ConversationViewModel> FavoriteActiveConversations { get { return _favoriteActiveConversations; } }

        public ObservableCollection<SearchViewModel> ActiveSearches { get; } = new ObservableCollection<SearchViewModel>();

        public ConversationViewModel CurrentConversationViewModel
        {
            get { return _currentConversationViewModel; }
            set
            {
                // Slot 0. The conversation is shown only when SelectTab reports a new, non-null
                // selection.
                if (SelectTab(ref _currentConversationViewModel, value, () => CurrentConversationViewModel, 0))
                    ShowConversation(value);
            }
        }

        public ConversationViewModel CurrentFavoriteConversationViewModel
        {
            get { return _currentFavoriteConversationViewModel; }
            set
            {
                if (SelectTab(ref _currentFavoriteConversationViewModel, value, () => CurrentFavoriteConversationViewModel, 1))
                    ShowConversation(value);
            }
        }

        public RoomViewModel CurrentRoomViewModel
        {
            get { return _currentRoomViewModel; }
            set
            {
                // Slot 2. A room is shown only when SelectTab reports a new, non-null selection.
                if (SelectTab(ref _currentRoomViewModel, value, () => CurrentRoomViewModel, 2))
                {
                    // The old tab was deselected inside SelectTab, so only the new room is marked
                    // here.
                    value.IsSelected = true;
                    // A jump to a search hit loads its own history around the hit.
                    if (!value.IsSearchResult)
                        value.LoadCurrentRoomMessages();
                }
            }
        }

        public SearchViewModel CurrentSearchViewModel
        {
            get { return _currentSearchViewModel; }
            // Slot 3. A search needs no extra loading, so the result of SelectTab is ignored.
            set { SelectTab(ref _currentSearchViewModel, value, () => CurrentSearchViewModel, 3); }
        }

        public Meeting CurrentMeeting
        {
            get { return _currentMeeting; }
            // Slot 4, selected the same way as a search.
            set { SelectTab(ref _currentMeeting, value, () => CurrentMeeting, 4); }
        }

        public Profile CurrentUser
        {
            get { return _currentUser; }
            set { SetValueAndRaiseEvent(ref _currentUser, value, () => CurrentUser); }
        }

        public bool CurrentUserHasVanityUrl
        {
            get { return CurrentUser != null && CurrentUser.HasVanityUrl; }
        }

        public string CurrentUserDisplayVanityUrl
        {
            get { return CurrentUser?.VanityName?.DisplayVanityUrl; }
        }

        public bool IsMeetingPinEnabled
        {
            // PIN entry is offered only when the user's vanity name has a non-empty passcode.
            get { return !string.IsNullOrEmpty(CurrentUser?.VanityName?.Passcode); }
        }

        /// <summary>
        /// A free time wins over a busy time, as in FreeBusyHelper.
        /// </summary>
        public string CurrentUserFreeBusyDescription
        {
            get
            {
                // Reads CurrentUser once so both checks use the same profile.
                var user = CurrentUser;
                // The "t" format gives the short time in the current culture, for example 3:30 PM.
                if (user != null && user.FreeAt.HasValue)
                    return string.Format(Resources.AppWindowViewModel_CurrentUserFreeBusyDescription____Free_at__0_, user.FreeAt.Value.ToString("t"));
                if (user != null && user.BusyAt.HasValue)
                    return string.Format(Resources.AppWindowViewModel_CurrentUserFreeBusyDescription____Busy_at__0_, user.BusyAt.Value.ToString("t"));
                return string.Empty;
            }
        }

        public List<Meeting> JoinableMeetings
        {
            get { return joinableMeetings; }
            set { SetValueAndRaiseEvent(ref joinableMeetings, value, () => JoinableMeetings); }
        }

        /// <summary>
        /// The web app reports its own count in hybrid mode; natively it is summed from the lists.
        /// </summary>
        public int TotalUnreadCount
        {
            // In hybrid mode the stored value set by the setter is returned. Otherwise the
            // setter's value is ignored and the count is recomputed on each read.
            get { return UserManager.Instance.IsHybridMode ? _totalUnreadCount : GetAllUnreadCount(); }
            set { _totalUnreadCount = value; }
        }

        public bool IsRoomExpanded
        {
            get { return _isRoomExpanded; }
            set
            {
                // The room total is recomputed on every set, even when the value does not change.
                SetValueAndRaiseEvent(ref _isRoomExpanded, value, () => IsRoomExpanded);
                RefreshTotalRoomMessageCount();
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set { SetValueAndRaiseEvent(ref _searchText, value, () => SearchText); }
        }

        public bool IsSearching
        {
            get { return _isSearching; }
            set { SetValueAndRaiseEvent(ref _isSearching, value, () => IsSearching); }
        }

        public bool IsJumping { get; set; }

        public string ConnectingStatus
        {
            get { return _connectingStatus; }
            set { SetValueAndRaiseEvent(ref _connectingStatus, value, () => ConnectingStatus); }
        }

        public bool ShowConnectingStatus
        {
            get { return _showConnectingStatus; }
            set { SetValueAndRaiseEvent(ref _showConnectingStatus, value, () => ShowConnectingStatus); }
        }

        public bool IsHybridAppLoaded
        {
            get { return _isHybridAppLoaded; }
            set { SetValueAndRaiseEvent(ref _isHybridAppLoaded, value, () => IsHybridAppLoaded); }
        }

        public bool IsHybridAppLoadedError
        {
            get { return _isHybridAppLoadedError; }
            set { SetValueAndRaiseEvent(ref _isHybridAppLoadedError, value, () => IsHybridAppLoadedError); }
        }

        /// <summary>
        /// The id under which the main window's web view registers with JSInjectionHelper.
        /// </summary>
        public string HostedBrowserID { get; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Makes value the current tab of the given slot and clears the other slots. True when a new,
        /// non-null tab was selected.
        /// </summary>
        private bool SelectTab<T>(ref T field, T value, Expression<Func<T>> property, int slot) where T : class
        {
            // Clearing the other slots calls their setters with null. A slot that is already null
            // returns here at once. A slot that is not yet null stops at the null check below
            // before clearing anything, so one selection never cascades further.
            if (ReferenceEquals(field, value))
                return false;
            // Only conversations and rooms derive from AbstractConversationViewModel, so only they
            // are deselected; searches and meetings have no selection flag to reset.
            var old = field as AbstractConversationViewModel;
            if (old != null)
                old.IsSelected = false;
            field = value;
            RaisePropertyChanged(property);
            // Setting a slot to null deselects it and raises the change, but leaves the other
            // slots and the home view alone.
            if (value == null)
                return false;
            // For example, selecting a room (slot 2) sets the conversation, favorite, search and
            // meeting slots to null.
            if (slot != 0) CurrentConversationViewModel = null;
            if (slot != 1) CurrentFavoriteConversationViewModel = null;
            if (slot != 2) CurrentRoomViewModel = null;
            if (slot != 3) CurrentSearchViewModel = null;
            if (slot != 4) CurrentMeeting = null;
            // Any real selection hides the home view.
            NeedShowHome = false;
            return true;
        }

        private void ShowConversation(ConversationViewModel viewModel)
        {
            // Marks the conversation as selected before any history loads. A search hit skips the
            // load because it brings its own history.
            viewModel.IsSelected = true;
            if (!viewModel.IsSearchResult)
                viewModel.LoadCurrentConversationMessages();
        }

        private void SetCurrentConversation(ConversationViewModel viewModel, bool isFavorite = false)
        {
            if (isFavorite)
                CurrentFavoriteConversationViewModel = viewModel;
            else
                CurrentConversationViewModel = viewModel;
        }

        /// <summary>
        /// The batch is queued on the UI thread, and done runs after it there.
        /// </summary>
        private void UpdateMessagesInMainQueueForDisplay(ConversationViewModel viewModel, List<TextMessage> messages, Action done)
        {
            viewModel.UpdateMessageCollection(messages, true);
            // done is queued behind the work already on the UI dispatcher, not run inline.
            UIRunner.Instance.BeginInvoke(() => done());
        }

        private void RefreshTotalRoomMessageCount()
        {
            // Adds the unread counts of all active rooms; for example, rooms with 2, 0 and 5
            // unread give 7.
            var count = 0;
            foreach (var room in _activeRooms)
                count += room.UnreadMessageCount;
            UnreadMessageCount = count;
        }

        private void LaunchSettingsWindow()
        {
            // Opens Settings modally with the main window as its owner.
            WindowManager.Instance.ShowModalWindow(typeof(SettingsViewModel), true, null, typeof(AppWindowViewModel));
        }

        /// <summary>
        /// The current tab is in view again, so its messages count as read.
        /// </summary>
        private void OnMainWindowActivated()
        {
            // Conversation wins over favorite, and favorite over room. A search or meeting tab
            // leaves nothing to mark.
            var current = (AbstractConversationViewModel)_currentConversationViewModel ?? _currentFavoriteConversationViewModel ?? (AbstractConversationViewModel)_currentRoomViewModel;
            current?.MarkAllMessagesAsRead();
            // Onboarding tips are offered while the user is at the main window; the manager shows them at most daily.
            System.Threading.Tasks.Task.Run(() => EventManager.Instance.Send(new OnboardingTaskEvent()));
        }

        private void OnMainWindowDeactivated()
        {
            // Text conversations are moved to the background before other listeners hear about the
            // deactivation.
            TextConversationManager.Instance.BackgroundsApp();
            EventManager.Instance.Send(new ApplicationDeactivatedEvent());
        }

        private void CheckUpgradeAutomatically()
        {
            // The feature flag is checked on every run, so turning it on or off takes effect at
            // the next interval.
            if (FeatureManager.Instance.GetIsDesktopAutoUpgradeEnabled())
            {
                // The result arrives asynchronously, and EnsureUpgradeBannerAndCountdown receives
                // whether an upgrade is required.
                EvmevoUpgradeManager.Instance.CheckIsUpdateRequiredAsync(isRequired => EnsureUpgradeBannerAndCountdown(isRequired));
            }
            // Re-arms the timer even when the feature is off, so checks continue every 30 minutes.
            // The null check covers a timer that is not assigned yet.
            checkUpgradeTimer?.Change(CheckUpgradeInterval, Timeout.Infinite);
        }
    }
}
