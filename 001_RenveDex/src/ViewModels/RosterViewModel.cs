/*
 * Holds the roster and meeting state for one call and exposes it to WPF bindings as properties
 * that raise change notifications, plus commands. Refresh is the entry point. It picks the hosted
 * web view or the native view from hybrid mode and rebuilds the zoom commands. It then checks that
 * the audio library can load, and finally either registers events and assigns the meeting for the
 * logged-in user, or leaves the meeting when no user is found. Most mutable fields come paired
 * with their own lock object, so code touching such a field should take its matching lock. Native
 * screen-client log messages arrive through a static callback that turns its context pointer back
 * into the instance and queues the formatted text on a dedicated logging dispatcher thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using RenveDex.Audio;
using RenveDex.AudioSingleton;
using RenveDex.Controls;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;
using RenveDex.Screen;
using RenveDex.Video;
using RenveDex.Views;
using CefSharp;
using CefSharp.Wpf;
using static RenveDex.Video.VideoClient;

namespace RenveDex.ViewModels
{
    public partial class RosterViewModel : BaseViewModel, IDisposable
    {
        private string _hostedBrowserID;
        private bool _isHostedChatReady;
        private string _meetingRegion;
        private bool _showKeypadMenu;
        private string _hostedViewURL;
        private bool _isBusinessCallEnabled;
        private bool _screenShareOptionsVisible;
        private bool _moreOptionsVisible;
        private bool _settingOptionsVisible;
        private MeetingPrompt meetingPrompt;
        private ICommand _toggleMuteCommand;
        private ICommand _viewVideoCommand;
        private ICommand _endOrLeaveCommand;
        private ICommand _stopSharingCommand;
        private ICommand _showMeetingInfoCommand;
        private ICommand _stopAudioRecordCommand;
        /// <summary>
        /// Starts as an empty list rather than null, so it can be enumerated before any roster
        /// arrives.
        /// </summary>
        private List<CallParticipationViewModel> _presentParticipants = new List<CallParticipationViewModel>();
        /// <summary>
        /// Starts empty rather than null, so touch-tone text can be appended to without a null
        /// check.
        /// </summary>
        private string _dtmf = string.Empty;

        #region Properties
        /// <summary>
        /// Read from UserManager on every access instead of being cached, so it follows logins and
        /// logouts and may be null.
        /// </summary>
        public Profile CurrentUser
        {
            get { return UserManager.Instance.GetUser(); }
        }

        /// <summary>
        /// Gives false when nobody is logged in; otherwise the result is the user's Messaging
        /// permission.
        /// </summary>
        public bool IsCurrentUserEnableMessaging
        {
            get
            {
                if (CurrentUser == null)
                {
                    return false;
                }
                return CurrentUser.IsPermissionEnabled(PermissionEnum.Messaging);
            }
        }

        /// <summary>
        /// A caller counts as anonymous whenever UserManager holds an anonymous session, whatever
        /// else is set.
        /// </summary>
        public bool IsAnonymous { get { return UserManager.Instance.GetAnonymousSession() != null; } }
        public bool IsNonAnonymousCallAdmin { get { return !IsAnonymous && IsCallAdmin; } }
        /// <summary>
        /// The expression reduces to !IsAnonymous || IsCallAdmin, because the inner IsAnonymous
        /// test is always true in that branch. For example, anonymous with IsCallAdmin false gives
        /// false, and anonymous with IsCallAdmin true gives true.
        /// </summary>
        public bool IsAuthenticatedOrModerator { get { return (!IsAnonymous || (IsAnonymous && IsCallAdmin)); } }
        
        /// <summary>
        /// if user's setting is enabled
        /// </summary>
        public bool IsRegionIndicatorEnabled { get { return FeatureManager.Instance.GetIsRegionIndicatorEnabled(); } }
        /// <summary>
        /// Contains region title to display
        /// </summary>
        public string MeetingRegion
        {
            get { return _meetingRegion; }
            // The setter is private, so only this class sets the region text, and every change
            // notifies bound controls.
            private set { _meetingRegion = value; RaisePropertyChanged(() => MeetingRegion); }
        }
        public bool ShowKeypadMenu { get { return _showKeypadMenu; } set { _showKeypadMenu = value; RaisePropertyChanged(() => ShowKeypadMenu); } }
        /// <summary>
        /// Refresh always sets this and ShowNativeMeetingView as opposites, so exactly one of the
        /// two meeting views is shown after a refresh.
        /// </summary>
        public bool ShowHostedMeetingView { get { return _showHostedView; } set { _showHostedView = value; RaisePropertyChanged(() => ShowHostedMeetingView); } }
        public bool ShowNativeMeetingView { get { return _showNativeMeetingView; } set { _showNativeMeetingView = value; RaisePropertyChanged(() => ShowNativeMeetingView); } }
        /// <summary>
        /// Subscription is judged only by whether the meeting-update handle is non-null, so that
        /// handle must be cleared when unsubscribing for this to read false.
        /// </summary>
        public bool IsMeetingChannelSubscribed { get { return updateMeetingHandle != null;} }
        public bool IsHostedChatReady { get { return _isHostedChatReady; } set { _isHostedChatReady = value; RaisePropertyChanged(() => IsHostedChatReady); } }

        /// <summary>
        /// The setter is private; Refresh sets it from the ExpressUrl app setting each time it
        /// runs.
        /// </summary>
        public string HostedViewURL { get { return _hostedViewURL; } private set { _hostedViewURL = value; RaisePropertyChanged(() => HostedViewURL); } }

        /// <summary>
        /// True in any of three cases: the meeting organizer is the current user, the current
        /// user's own participation is marked call admin, or the meeting is "moderated" and the
        /// current user is a meeting admin.
        /// </summary>
        public bool IsCurrentUserMeetingOrganizerOrAdmin
        {
            get
            {
                // CurrentMeeting is read once into a local, so the organizer and moderation checks
                // all see the same meeting.
                Meeting currentMeeting = CurrentMeeting;
                return (currentMeeting != null && ((currentMeeting.Organizer != null && currentMeeting.Organizer.IsCurrentUser)
                    || (_currentMeeting.ParticipationForCurrentUser != null && _currentMeeting.ParticipationForCurrentUser.IsCallAdmin)
                    || (currentMeeting.ModeratedStatus == "moderated" && this.IsCurrentUserMeetingAdmin)));
            }
        }

        /// <summary>
        /// Holds the touch-tone digits as text; it goes through SetValueAndRaiseEvent so bound
        /// keypad controls refresh.
        /// </summary>
        public string Dtmf { get { return _dtmf; } set { SetValueAndRaiseEvent(ref _dtmf, value, () => Dtmf); } }

        public bool IsBusinessCallEnabled
        {
            get { return _isBusinessCallEnabled; }
            set { SetValueAndRaiseEvent(ref _isBusinessCallEnabled, value, () => IsBusinessCallEnabled); }
        }

        /// <summary>
        /// These two flags are exact complements of the same feature setting, so exactly one audio
        /// client path is active: the original one or the singleton one.
        /// </summary>
        public bool IsAudioOriginalEnabled { get { return !FeatureManager.Instance.GetIsSingletonAudioClientEnabled(); } }
        public bool IsAudioSingletonEnabled { get { return FeatureManager.Instance.GetIsSingletonAudioClientEnabled(); } }

        public IScreenClient ScreenClient { get { return screenClient; } }
        /// <summary>
        /// The cast uses 'as', so this gives null whenever the held video client is not a
        /// VideoClient.
        /// </summary>
        public VideoClient VideoClient { get { return videoClient as VideoClient; } }

        public VideoClientViewModel Vcvm { get { return this.vcvm; } set { SetValueAndRaiseEvent(ref this.vcvm, value, () => Vcvm); } }

        /// <summary>
        /// Decides whether the zoom commands change the text font scale or the shared pan-and-zoom
        /// border.
        /// </summary>
        public bool IsMouseInText { get; set; }

        /// <summary>
        /// The zoom commands are created in Refresh, so they are null on an instance that has never
        /// been refreshed.
        /// </summary>
        public ICommand IncreaseZoomCommand { get; private set; }
        public ICommand DecreaseZoomCommand { get; private set; }
        public ICommand ExitZoomCommand { get; private set; }

        #endregion

        /// <summary>
        /// If the mouse is over text, only the font scale grows. Otherwise the static pan-and-zoom
        /// border scales up, and nothing happens when no border exists.
        /// </summary>
        private void OnIncreaseZoom()
        {
            if (IsMouseInText)
            {
                UIHelper.IncreaseFontScale();
                return;
            }
            if (PanAndZoomBorder.zoomborder != null)
            {
                PanAndZoomBorder.zoomborder.IncreaseScale();
            }
        }

        /// <summary>
        /// Mirrors OnIncreaseZoom: it shrinks the font scale when over text, otherwise shrinks the
        /// border, if one exists.
        /// </summary>
        private void OnDecreaseZoom()
        {
            if (IsMouseInText)
            {
                UIHelper.DecreaseFontScale();
                return;
            }
            if (PanAndZoomBorder.zoomborder != null)
            {
                PanAndZoomBorder.zoomborder.DecreaseScale();
            }
        }

        /// <summary>
        /// Resets whichever target is active: the font scale when over text, otherwise the border's
        /// zoom.
        /// </summary>
        private void OnExitZoom()
        {
            if (IsMouseInText)
            {
                UIHelper.ResetScale();
                return;
            }
            if (PanAndZoomBorder.zoomborder != null)
            {
                PanAndZoomBorder.zoomborder.Reset();
            }
        }

        /// <summary>
        /// A new command is built on every get. It flips the sidebar by reading the backing field
        /// and writing through the property.
        /// </summary>
        public ICommand SideBarDisplayCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    IsAttendeesSidebarExpanded = !isAttendeesSidebarExpanded;
                });
            }
        }

        /// <summary>
        /// Built once and cached. It passes the request to the presenter controls view model's own
        /// stop command and does nothing when either of those is missing.
        /// </summary>
        public ICommand StopSharingCommand
        {
            get
            {
                if (_stopSharingCommand == null)
                {
                    _stopSharingCommand = new DelegateCommand(() =>
                    {
                        if (presenterControlsVM == null || presenterControlsVM.StopSharingCommand == null)
                        {
                            return;
                        }
                        presenterControlsVM.StopSharingCommand.Execute(null);
                    });
                }
                return _stopSharingCommand;
            }
        }

        public ICommand ShowDevToolCommand
        {
            get { return new DelegateCommand(OnShowDevTool); }
        }

        /// <summary>
        /// Developer tools are opened only in hybrid mode, for the browser named by
        /// HostedBrowserID.
        /// </summary>
        private void OnShowDevTool()
        {
            if (UserManager.Instance.IsHybridMode)
                JSInjectionHelper.ShowDevTool(HostedBrowserID);
        }

        /// <summary>
        /// With no current meeting, the ?. operator passes a null call to the tones window.
        /// </summary>
        public ICommand SendCallTonesCommand => new DelegateCommand(() => WindowManager.Instance.ShowWindow(typeof(SendCallTonesViewModel), new SendCallTonesViewModel(CurrentMeeting?.Call), typeof(RosterViewModel)));

        public ICommand EnterModeratorPasscode
        {
            get { return new DelegateCommand(enterModeratorPasscode); }
        }

        /// <summary>
        /// Does nothing when there is no current meeting. The meeting is captured in a local first,
        /// so the passcode window gets the meeting that was current when the command ran, even if
        /// it changes before the window opens.
        /// </summary>
        private void enterModeratorPasscode()
        {
            Meeting currentMeeting = CurrentMeeting;
            if (currentMeeting != null)
            {
                WindowManager.Instance.ShowNotificationWindow(typeof(ModeratedMeetingPasscodeView), (Window window) =>
                {
                    // The window's view model is filled in through UIRunner at normal dispatcher
                    // priority, because the window and its DataContext belong to the UI thread.
                    UIRunner.Instance.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // The passcode window's DataContext is taken as an IncomingCallViewModel
                        // and given both the window and the meeting.
                        IncomingCallViewModel viewModel = window.DataContext as IncomingCallViewModel;
                        viewModel.Window = window;
                        viewModel.Meeting = currentMeeting;
                    }));
                }, null, -1, true, typeof(RosterViewModel));
            }
        }

        #region Private Variables

        /// <summary>
        /// Each lock object below guards the field or list whose name it shares.
        /// </summary>
        private object callUpdateLock = new object();
        private object gcHandleLock = new object();
        /// <summary>
        /// ScreenLogCallback turns its ctx pointer back into a RosterViewModel with
        /// GCHandle.FromIntPtr; gcHandleLock sits beside this handle.
        /// </summary>
        private GCHandle hRvm;

        private object assignMeetingLock = new object();

        private VideoClientViewModel vcvm = new VideoClientViewModel();

        /// <summary>
        /// Two named background dispatcher threads. ScreenLogCallback queues its log writes on the
        /// logging one, so that work runs off the calling thread.
        /// </summary>
        private EvmevoDispatcherThread loggingDispatchThread = new EvmevoDispatcherThread("LoggingDispatchThread", ThreadPriority.Normal);
        private EvmevoDispatcherThread remoteControlCC = new EvmevoDispatcherThread("RemoteControlCCThread", ThreadPriority.Normal);

        /// <summary>
        /// Keeping callback delegates in instance fields keeps them reachable for the garbage
        /// collector for as long as this view model lives.
        /// </summary>
        private AudioClientLogCallback audioClientLogCallback;

        private SelectionCallback selectionCallback;

        private RemoteControlJoinRequestCallback remoteControlJoinRequestCallback;
        private RemoteControlHostDisplayDialog displayDialogCallback;
        private RemoteControlBeginSession beginSessionCallback;
        private RemoteControlAddParticipant addParticipantCallback;
        private RemoteControlRemoveParticipant removeParticipantCallback;
        private RemoteControlRenderParticipantEvent renderParticipantEventCallback;
        private RemoteControlEventCallback remoteControlEventCallback;
        /// <summary>
        /// A raw context pointer stored next to the remote-control event callback.
        /// </summary>
        private IntPtr remoteControlEventCallbackCtx;
        private RemoteControlSessionEnded sessionEndedCallback;

        /// <summary>
        /// These video client callbacks are static, so a single set is shared by every
        /// RosterViewModel instance.
        /// </summary>
        private static VideoClient.VideoClientRendererRender vcRenderCallback;
        private static VideoClient.VideoClientLoggingLog vcLoggingCallback;
        private static VideoClient.VideoClientObserverServiceState vcObserverCallback;
        private static VideoClient.VideoClientObserverCameraSendAvailable vcCameraSendAvailableCallback;
        private static VideoClient.VideoClientObserverRequestTurnCreds vcRequestTurnCredsCallback;
        private static VideoClient.VideoClientCaptureDeviceEvents vcCaptureDeviceEventsCallback;

        /// <summary>
        /// Static and starting at IntPtr.Zero, so every instance shares one share-source pointer.
        /// </summary>
        private static IntPtr shareSource = IntPtr.Zero;
        private IScreenClient screenClient;
        private IVideoClient videoClient;

        private int originalPresentVideoCount;
        private ScreenClientViewModel scvm = new ScreenClientViewModel();

        private bool useMyAudio;

        /// <summary>
        /// Parallel volume and quality lists, one pair for each audio client kind, matching the
        /// feature flag that picks the original or the singleton client.
        /// </summary>
        private IList<Audio.VolumeMessage> volumeList = new List<Audio.VolumeMessage>();
        private IList<Audio.QualityMessage> qualityList = new List<Audio.QualityMessage>();
        private IList<AudioSingleton.VolumeMessage.volume_message_t> volumeListSingleton = new List<AudioSingleton.VolumeMessage.volume_message_t>();
        private IList<AudioSingleton.QualityMessage.quality_message_t> qualityListSingleton = new List<AudioSingleton.QualityMessage.quality_message_t>();

        private NotificationDialog callRecordingStartedDialog;
        private NotificationDialog callRecordingStoppedDialog;

        private PresenterControlsViewModel presenterControlsVM;

        private bool _showScreenClientConnectionFailed;
        private bool _haveExperienceScreenClientConnectionIssue;

        private object actionHandleLock = new object();
        private object createUpdatePrimeRosterHandleLock = new object();
        private object createUpdateRosterHandleLock = new object();
        private object recordingEventHandleLock = new object();
        private object updateMeetingHandleLock = new object();
        private object updateMeetingSettingsHandleLock = new object();
        private object updateModeratorMeetingHandleLock = new object();

        private Timer timer;

        private Meeting _currentMeeting;
        private bool isEnableEventModeVisible;
        private RoomViewModel _currentMeetingRoom;
        private object actionHandle;
        private object createUpdatePrimeRosterHandle;
        private object createUpdateRosterHandle;
        private object recordingEventHandle;
        private object updateMeetingHandle;
        private object updateMeetingSettingsHandle;
        private object updateModeratorMeetingHandle;
        private Window reconnectingStatusDialog;

        private bool _isFullScreenMode;
        private bool isCurrentUserMuted;
        private bool isCurrentUserNotCheckedIn;
        private bool isCurrentUserPresent;
        private bool isP2p;
        private bool displayCurrentUserPromotionDialog;
        private bool isMultipersonOrScheduled;
        private bool isCurrentUserMeetingAdmin;
        private bool enableShareButton;
        private bool isCurrentUserSpeaker;
        private bool shouldStartScreenShare;
        private Profile someonePresenting;
        private bool isViewing;
        private bool _isVideoViewVisible;
        private bool _isMultiScreenMenuVisible;
        private bool isControlled;
        /// <summary>
        /// Nullable, so null means no earlier video viewing state has been saved.
        /// </summary>
        private bool? isViewingVideoOldState;
        private bool isViewingVideo;
        private bool isRosterVisible;
        private WindowState originalMainWindowState;
        private bool isVideoSideBarVisibleBeforeScreenShare;
        private bool isPresenting;
        private Visibility isEmptyMode;
        private CallParticipation _currentParticipant;
        private bool isPresentCallersWithAudioGreaterThanZero;

        private const int VIDEO_CLIENT_STATUS_CALL_AT_CAPACITY_VIEW_ONLY = 206;
        private const int VIDEO_CLIENT_STATUS_CALL_AT_CAPACITY_TX_ONLY = 509;

        private int _presentInactiveCount;
        private int _invitedCount;
        private int _runningLateCount;
        private int _droppedCount;
        private int _leftCount;
        private int _declinedCount;

        /// <summary>
        /// The selected device fields are also split by audio client kind; only the pair that
        /// matches the active client applies.
        /// </summary>
        private Audio.AudioDevice selectedInputAudioDevice;
        private AudioSingleton.AudioDevice selectedInputAudioDeviceSingleton;
        private Audio.AudioDevice selectedOutputAudioDevice;
        private AudioSingleton.AudioDevice selectedOutputAudioDeviceSingleton;
        private VideoCaptureDevice selectedVideoCaptureDevice;

        private int _unreadMessageCount;
        /// <summary>
        /// Unsigned counters, kept separately for the poor-network dialog with video and without
        /// video, each beside its own is-up flag.
        /// </summary>
        private uint networkIsPoorDialogShown;
        private bool networkIsPoorDialogIsUp;
        private bool networkIsPoorWithoutVideoDialogIsUp;
        private uint networkIsPoorDialogShownWithoutVideo;
        private bool needShowSelfMutedBanner;
        private bool _isMuteAllOnJoinChecked;
        private bool _isVideoWindowManuallyClosed;
        private bool _isVideoAlwaysInFront;
        private bool _showVideoConnectionFailed;
        private bool callEndedDialogShowed;
        private Window _screenNotificationWindow;
        private Window _screenPresenterSwitchNotificationWindow;
        private NotificationDialog _remoteControlRequestDialog;
        private bool _firewall_UX_Shown_for_audio;
        private bool audioInitFailureMessagePresented;
        private bool playFirstCallerBeep;
        private bool _viewingEnabled;
        private bool alreadySentLeaveCallByPin;
        private BaseViewModel childVM;
        private string meetingSummary;
        private bool isDetailedMeetingInfoExpended;
        private bool isMuteMenuChecked;
        private bool isMeetingRecorded;
        private Window meetingInfoWindow;
        private bool isEventModeEnabled;
        private string headerAttendees;
        private bool isLargeCall;
        private Window answerCallPopupWin;

        /// <summary>
        /// Both start at int.MinValue, the lowest int value, so any other value compares as
        /// greater.
        /// </summary>
        private int callLockVersion = int.MinValue;
        private int rosterRevision = int.MinValue;
        private object titleLock = new object();
        /// <summary>
        /// The title starts as an empty string, not null.
        /// </summary>
        private string title = "";
        private object mutedLock = new object();
        private object checkedInLock = new object();
        private object useMyAudioLock = new object();
        private object presentLock = new object();
        private object shareButtonLock = new object();
        private object shouldStartScreenShareLock = new object();
        private object someoneLock = new object();
        private object viewingLock = new object();
        private bool videoFirstAppear = true;
        private object viewingVideoLock = new object();
        private object rosterLock = new object();
        private object presenterLock = new object();
        private object isJoinableLock = new object();
        /// <summary>
        /// Collapsed until something marks the meeting as joinable.
        /// </summary>
        private Visibility isJoinableMeetingMode = Visibility.Collapsed;
        private object isEmptyLock = new object();
        private object presentPartsLock = new object();
        /// <summary>
        /// Each participant bucket below is a separate list with its own lock, so one bucket can be
        /// changed without holding the others.
        /// </summary>
        private object invitedPartsLock = new object();
        private List<CallParticipation> invitedCallParticipations = new List<CallParticipation>();
        private object hungupPartsLock = new object();
        private List<CallParticipation> hungupCallParticipations = new List<CallParticipation>();
        private object droppedPartsLock = new object();
        private List<CallParticipation> droppedCallParticipations = new List<CallParticipation>();
        private object runningLatePartsLock = new object();
        private List<CallParticipation> runningLateCallParticipations = new List<CallParticipation>();
        private object checkedinPartsLock = new object();
        private List<CallParticipation> checkedinCallParticipations = new List<CallParticipation>();
        private object declinedPartsLock = new object();
        private List<CallParticipation> declinedCallParticipations = new List<CallParticipation>();
        private object inactivePartsLock = new object();
        private List<CallParticipation> inactiveCallParticipations = new List<CallParticipation>();

        private ObservableCollection<Audio.AudioDevice> inputAudioDevices = new ObservableCollection<Audio.AudioDevice>();
        private ObservableCollection<AudioSingleton.AudioDevice> inputAudioDevicesSingleton = new ObservableCollection<AudioSingleton.AudioDevice>();
        private ObservableCollection<Audio.AudioDevice> outputAudioDevices = new ObservableCollection<Audio.AudioDevice>();
        private ObservableCollection<AudioSingleton.AudioDevice> outputAudioDevicesSingleton = new ObservableCollection<AudioSingleton.AudioDevice>();
        /// <summary>
        /// A "same as system" device entry for input and for output, built once for each audio
        /// client kind.
        /// </summary>
        private Audio.AudioDevice inputSameAsSystem = new Audio.AudioDevice(Constants.SAMEASSYSTEM, "1", 5);
        private Audio.AudioDevice outputSameAsSystem = new Audio.AudioDevice(Constants.SAMEASSYSTEM, "1", 6);
        private AudioSingleton.AudioDevice inputSameAsSystemSingleton = new AudioSingleton.AudioDevice(Constants.SAMEASSYSTEM, "1", 5);
        private AudioSingleton.AudioDevice outputSameAsSystemSingleton = new AudioSingleton.AudioDevice(Constants.SAMEASSYSTEM, "1", 6);
        private string inputDeviceId = string.Empty;
        private string outputDeviceId = string.Empty;
        private ObservableCollection<VideoCaptureDevice> videoCaptureDevices = new ObservableCollection<VideoCaptureDevice>();

        private object isMuteAllOnJoinCheckedLock = new object();
        private object isVideoAlwaysInFrontLock = new object();
        /// <summary>
        /// The last video service state starts as unknown, so the first real state always differs
        /// from it.
        /// </summary>
        private video_client_service_state_t oldServiceState = video_client_service_state_t.VIDEO_CLIENT_STATE_UNKNOWN;
        private object assignCallLock = new object();
        private object viewingEnabledLock = new object();
        private readonly object _lockSendLeaveCallByPin = new object();
        /// <summary>
        /// The attendees sidebar starts expanded, and meeting lock and attendee unmute start
        /// enabled.
        /// </summary>
        private bool isAttendeesSidebarExpanded = true;
        private bool isLockMeetingEnabled = true;
        private bool isAttendeeUnmuteEnabled = true;
        #endregion

        /// <summary>
        /// Leaves every field at its default. The meeting is set up only when Refresh runs.
        /// </summary>
        internal RosterViewModel() { }

        /// <summary>
        /// Chains to the empty constructor, then runs Refresh right away with the given meeting and
        /// audio choice.
        /// </summary>
        internal RosterViewModel(Meeting dataContext, bool useMyAudio = true)
            :this()
        {
            this.Refresh(dataContext, useMyAudio);
        }

        /// <summary>
        /// Can run again on the same instance. The view flags, business-call flag and zoom commands
        /// are reset before the audio check and the meeting null check, so they change even when
        /// the refresh stops early.
        /// </summary>
        internal void Refresh(Meeting dataContext, bool useMyAudio = true, RosterParticipation selfRoster = null)
        {
            ShowKeypadMenu = false;

            // The hosted meeting view is the web app, turned to the meeting's chat room once loaded.
            HostedViewURL = ConfigManager.AppSettings.ExpressUrl;
            ShowHostedMeetingView = UserManager.Instance.IsHybridMode;
            ShowNativeMeetingView = !UserManager.Instance.IsHybridMode;

            LogManager.Instance.LogInfo("RosterViewModel:: Refresh, _showHostedView = ", _showHostedView.ToString());

            // For anonymous sessions, the leave-by-pin flag is reset under its lock so this
            // session can send that leave again. Other users instead get the business-call flag
            // from FeatureManager.
            if (IsAnonymous)
            {
                lock (_lockSendLeaveCallByPin)
                {
                    alreadySentLeaveCallByPin = false;
                }
            }
            else
            {
                IsBusinessCallEnabled = FeatureManager.Instance.GetIsBusinessCallEnabled();
            }

            IncreaseZoomCommand = new DelegateCommand(OnIncreaseZoom);
            DecreaseZoomCommand = new DelegateCommand(OnDecreaseZoom);
            ExitZoomCommand = new DelegateCommand(OnExitZoom);

            //Check audio library state.
            if ((FeatureManager.Instance.GetIsSingletonAudioClientEnabled() && !AudioSingleton.Helper.CheckLoadAudioClientDLL())
                || AudioSessionManager.Instance == null)
            {
                DialogHelper.Instance.ShowDialog(Resources.RosterViewModel_Refresh_Audio_Error,
                    RenveDex.Properties.Resources.RosterViewModel_Refresh_Failed_to_initialize_Audio__Audio_library_or_one_of_its_dependencies_is_missing__Please_install_Windows_Media_feature_pack_or_contact_Evmevo_support_, MessageBoxButton.OK, null);
                // Returning here skips the meeting null check, event registration and meeting
                // assignment, so the roster stays on its earlier meeting, if any.
                return;
            }
            // A null meeting ends the refresh after the view flags and commands were already
            // updated.
            if (dataContext == null)
            {
                return;
            }

            // A fresh video client view model replaces the old one through the Vcvm setter, so
            // bindings switch to it.
            Vcvm = new VideoClientViewModel();
            IsDetailedMeetingInfoExpended = false;

            // The audio choice is stored before the meeting is assigned, so assignment can read
            // it.
            UseMyAudio = useMyAudio;
            Profile user = UserManager.Instance.GetUser();
            // Events are registered before AssignMeeting, so they are in place when the meeting is
            // assigned. With no logged-in user, the meeting is left instead.
            if (user != null)
            {
                RegisterEvents();
                AssignMeeting(dataContext, user.Id, user.DisplayName, selfRoster);
            }
            else
            {
                LeaveMeeting(true, false);
            }
        }

        /// <summary>
        /// Creates presenterControlsVM once if it is missing, but always opens the window with a
        /// second, new PresenterControlsViewModel. The cached instance is the one
        /// StopSharingCommand uses.
        /// </summary>
        private void ExecutePresentingSignal()
        {
            if (presenterControlsVM == null)
            {
                presenterControlsVM = new PresenterControlsViewModel(this);
            }
            PresenterControlsViewModel viewModel = new PresenterControlsViewModel(this);
            RenveDex.Managers.WindowManager.Instance.ShowWindow(typeof(PresenterControlsViewModel), viewModel, typeof(RosterViewModel), 0, HorizontalPosition.Center, 0, false, false, false);
        }

        public bool ShowScreenClientConnectionFailed
        {
            get { return _showScreenClientConnectionFailed; }
            set { SetValueAndRaiseEvent(ref _showScreenClientConnectionFailed, value, () => ShowScreenClientConnectionFailed); }
        }

        /// <summary>
        /// Static so it can be handed to native code with no instance. The instance comes back from
        /// the ctx pointer through GCHandle.FromIntPtr.
        /// </summary>
        private static void ScreenLogCallback(screen_client_loglevel_t level, string msg, IntPtr ctx)
        {
            RosterViewModel rvm = null;           
            // The thread id is taken only for the error messages below.
            int tid = AppDomain.GetCurrentThreadId();
            try
            {
                rvm = (RosterViewModel)GCHandle.FromIntPtr(ctx).Target;                
            }
            catch (InvalidOperationException)
            {
                LogManager.Instance.LogError("ScreenLogCallback -- invalid ctx passed to callback" + " -- tid: " + tid);
                return;
            }
            catch (InvalidCastException)
            {
                LogManager.Instance.LogError("ScreenLogCallback -- invalid ctx passed to callback" + " -- bad cast" + String.Format(" -- msg was {0}", msg) + " tid:" + tid);
                return;
            }

            if (rvm != null)
            {
                string input = msg;
                System.Object[] InpArg = new System.Object[2];
                // Tags each line with the native thread id, so a message "init done" on thread
                // 4120 becomes "ScreenClient (4120)::init done".
                InpArg[0] = NativeHelper.GetCurrentWin32ThreadId();
                InpArg[1] = input;
                string output = String.Format("ScreenClient ({0})::{1}", InpArg);

                // BeginInvoke queues the write and returns at once, so the native caller does not
                // wait for logging. The text is already formatted at this point, so the work item
                // uses only captured values.
                rvm.loggingDispatchThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // Debug, info and trace all go to LogInfo, warning goes to LogWarning, and
                        // error and fatal go to LogError. A level not listed here is dropped
                        // without logging.
                        switch (level)
                        {
                            case screen_client_loglevel_t.SCREEN_CLIENT_LOG_LEVEL_DEBUG:
                                LogManager.Instance.LogInfo(output);
                                break;
                            case screen_client_loglevel_t.SCREEN_CLIENT_LOG_LEVEL_INFO:
                                LogManager.Instance.LogInfo(output);
                                break;
                            case screen_client_loglevel_t.SCREEN_CLIENT_LOG_LEVEL_TRACE:
                                LogManager.Instance.LogInfo(output);
                                break;
                            case screen_client_loglevel_t.SCREEN_CLIENT_LOG_LEVEL_WARNING:
                                LogManager.Instance.LogWarning(output);
                                break;
                            case screen_client_loglevel_t.SCREEN_CLIENT_LOG_LEVEL_ERROR:
                                LogManager.Instance.LogError(output);
                                break;
                            case screen_client_loglevel_t.SCREEN_CLIENT_LOG_LEVEL_FATAL:
                                LogManager.Instance.LogError(output);
                                break;
                        }
                    }));
            }
        }
    }

}
