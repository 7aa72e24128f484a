/*
 * Connects the roster screen's meeting to a video client service and reacts to its callbacks, then
 * subscribes the screen to meeting, settings and roster updates. The video client is rebuilt on
 * the UI thread from the current call's id, control URL and STUN URL, and the client calls back
 * for log lines, rendered frames, service state changes, camera slot availability, TURN credential
 * requests and capture device changes. The callbacks read and write the same fields: videoClient,
 * vcvm, oldServiceState and the selected capture device. After joining, ShowRoster starts the
 * audio and screen clients and registers update handlers whose handles are kept in fields, which
 * lets the moderator handler remove itself once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RenveDex.Controls;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Managers.Juggernaut;
using RenveDex.Models;
using RenveDex.Views;
using RenveDex.Video;
using CefSharp;
using System.Windows.Controls;

namespace RenveDex.ViewModels
{
    public partial class RosterViewModel : BaseViewModel, IDisposable
    {
        #region VC Methods

        #region Video

        /// <summary>
        /// Stops any existing video client first, so only one client instance is alive for this
        /// view model. It then creates a new client only when there is a current meeting with a
        /// call; otherwise videoClient keeps its previous reference.
        /// </summary>
        private void IntializeVideoClient(video_client_service_type_t video_client_service_type)
        {
            LogManager.Instance.LogInfo("Intialize video client");
            // The work runs through the UI runner, so tearing down and replacing videoClient
            // happen on the UI thread. vcvm.Init runs after this call returns.
            UIRunner.Instance.Invoke(() =>
            {
                // A local copy is taken so the null check and the stop call both use the same
                // instance, even if the field is reassigned meanwhile.
                var vc = videoClient;
                if (vc != null)
                {
                    StopAndDestroyVideoClientService(vc);
                }
                else
                {
                    LogManager.Instance.LogInfo("IntializeVideoClient: video client was null");
                }
                // Each delegate is cached in a field only once, so every re-initialization passes
                // the same delegate instances and they stay referenced for as long as this view
                // model lives.
                if (vcRenderCallback == null)
                {
                    vcRenderCallback = VcRenderCallback;
                }
                if (vcLoggingCallback == null)
                {
                    vcLoggingCallback = VcLoggingCallback;
                }
                if (vcObserverCallback == null)
                {
                    vcObserverCallback = VcObserverCallback;
                }
                if (vcCameraSendAvailableCallback == null)
                {
                    vcCameraSendAvailableCallback = VcCameraSendAvailableCallback;
                }
                if (vcRequestTurnCredsCallback == null)
                {
                    vcRequestTurnCredsCallback = VcRequestTurnCredsCallback;
                }
                if (vcCaptureDeviceEventsCallback == null)
                {
                    vcCaptureDeviceEventsCallback = VcCaptureDeviceEventsCallback;
                }

                try
                {
                    // Reading CurrentMeeting once into a local keeps the Call checks and the
                    // values passed to CreateVideoClient consistent with each other.
                    var currMeeting = CurrentMeeting;
                    if (currMeeting != null && currMeeting.Call != null)
                    {
                        // The auth token and the call's id, control URL and STUN URL are what the
                        // new client is given for its connection, together with the requested
                        // service type and all six callbacks.
                        videoClient = VideoClientManager.Instance.CreateVideoClient(RestRequestManager.Instance.AuthToken,
                                                                                    currMeeting.Call.Id,
                                                                                    currMeeting.Call.ControlUrl,
                                                                                    currMeeting.Call.StunServerUrl,
                                                                                    video_client_service_type,
                                                                                    vcRenderCallback,
                                                                                    vcObserverCallback,
                                                                                    vcCameraSendAvailableCallback,
                                                                                    vcRequestTurnCredsCallback,
                                                                                    vcLoggingCallback,
                                                                                    vcCaptureDeviceEventsCallback);
                    }
                }
                catch (Exception ex)
                {
                    // A creation failure is only logged; the rest of the lambda ends, and
                    // videoClient is not set to a new instance.
                    LogManager.Instance.LogError("Failed initializing video client. Bailing out, " + ex.Message);
                }
            });

            // vcvm is initialized with this view model even when no client was created, for
            // example when there is no current meeting.
            if (vcvm != null)
            { 
                vcvm.Init(this);
            }

        }
        /// <summary>
        /// Maps native log levels to LogManager calls: DEBUG, INFO and TRACE go to LogInfo, WARNING
        /// to LogWarning, and ERROR and FATAL to LogError. Any other level is dropped silently.
        /// </summary>
        public void VcLoggingCallback(VideoClient.video_client_loglevel_t level, string message, IntPtr ctx)
        {
            // The Win32 thread id is read here, on the thread that invoked the callback, so the
            // prefix names the calling thread and not the logging thread.
            message = string.Format("VideoClient ({0})::{1}", NativeHelper.GetCurrentWin32ThreadId(), message);
            // BeginInvoke queues the write on the logging thread and returns at once, so the
            // callback does not wait on log I/O.
            loggingDispatchThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                switch (level)
                {
                    case VideoClient.video_client_loglevel_t.VIDEO_CLIENT_LOG_LEVEL_DEBUG:
                        LogManager.Instance.LogInfo(message);
                        break;
                    case VideoClient.video_client_loglevel_t.VIDEO_CLIENT_LOG_LEVEL_INFO:
                        LogManager.Instance.LogInfo(message);
                        break;
                    case VideoClient.video_client_loglevel_t.VIDEO_CLIENT_LOG_LEVEL_TRACE:
                        LogManager.Instance.LogInfo(message);
                        break;
                    case VideoClient.video_client_loglevel_t.VIDEO_CLIENT_LOG_LEVEL_WARNING:
                        LogManager.Instance.LogWarning(message);
                        break;
                    case VideoClient.video_client_loglevel_t.VIDEO_CLIENT_LOG_LEVEL_ERROR:
                        LogManager.Instance.LogError(message);
                        break;
                    case VideoClient.video_client_loglevel_t.VIDEO_CLIENT_LOG_LEVEL_FATAL:
                        LogManager.Instance.LogError(message);
                        break;
                    default:
                        break;
                }
            }));
        }

        /// <summary>
        /// Called for each frame with pointers to a track description, image bytes and the width,
        /// height and HD flag; the width, height and HD flag pointers are also written back to the
        /// caller here.
        /// </summary>
        private void VcRenderCallback(IntPtr peer, IntPtr track_definition, IntPtr image_data, uint len, IntPtr p_width, IntPtr p_height, IntPtr hd_mode)
        {
            // Width and height are read before any early return, so the values given to
            // RenderImage are the ones passed in.
            int video_width = Marshal.ReadInt32(p_width);
            int video_height = Marshal.ReadInt32(p_height);
            // A null image pointer marks a black frame; that flag goes to UpdateVideoState whether
            // or not the track is paused.
            bool blackFrame = image_data == IntPtr.Zero;
            // The callback can still arrive after the client has been cleared; frames are then
            // ignored.
            if (videoClient == null)
            {
                return;
            }

            // The track struct is copied from native memory, and its display id is used as the
            // slot number.
            var trackInfo = (video_client_track_info_t)Marshal.PtrToStructure(track_definition, typeof(video_client_track_info_t));

            // Display ids from 0 to 16 inclusive are accepted; for example, an id of 17 is logged
            // as an error and the frame is dropped without rendering or HD write-back.
            if (trackInfo.display_id < 0 || trackInfo.display_id > 16)
            {
                LogManager.Instance.LogError(String.Format("VideoClient render callback received track display id = {0} which is outside of the valid range (0 - {1}).", trackInfo.display_id, 16));
                return;
            }

            // Only unpaused tracks are rendered; paused tracks still get their video state updated
            // so the UI can show the pause.
            if (trackInfo.pause_type == video_client_pause_type_t.VIDEO_CLIENT_PAUSED_NONE)
            {
                vcvm.UpdateVideoState(trackInfo, blackFrame);
                vcvm.RenderImage(trackInfo, image_data, len, video_width, video_height);
            }
            else
            {
                // The pause reason decides only which log line and level are written; the UI
                // update is the same for every reason.
                vcvm.UpdateVideoState(trackInfo, blackFrame);
                if (trackInfo.pause_type == video_client_pause_type_t.VIDEO_CLIENT_LOCAL_PAUSED_BY_BAD_NETWORKING)
                {
                    LogManager.Instance.LogWarning("Local Network is bad video is paused. Up video is paused.");
                }
                else if (trackInfo.pause_type == video_client_pause_type_t.VIDEO_CLIENT_REMOTE_PAUSED_BY_LOCAL_BAD_NETWORK)
                {
                    LogManager.Instance.LogWarning("Remote Network is bad video is paused. Down video is paused.");
                }
                else if (trackInfo.pause_type == video_client_pause_type_t.VIDEO_CLIENT_REMOTE_PAUSED_BY_USER)
                {
                    LogManager.Instance.LogInfo("Video was paused of another user.  On this client that video should be paused.");
                }
                else
                {
                    LogManager.Instance.LogInfo("Video is paused because audio component wants it .");
                }
            }
            // HD is requested only in a one-on-one call with no screen being viewed. For example,
            // a two-person call showing faces writes 1 to hd_mode, and a group call writes 0.
            if (!vcvm.IsGroupCall && !vcvm.IsViewingScreen)
            {
                // Writing 1 into hd_mode hands the HD request back through the pointer the caller
                // passed.
                Marshal.WriteInt32(hd_mode, 1);
                // Only display id 1 has its requested size overwritten with the current view size;
                // other tracks keep the size they arrived with.
                if (trackInfo.display_id == 1)
                {
                    Marshal.WriteInt32(p_width, vcvm.VideoViewWidth);
                    Marshal.WriteInt32(p_height, vcvm.VideoViewHeight);
                }
            }
            else
            {
                Marshal.WriteInt32(hd_mode, 0);
            }
        }

        /// <summary>
        /// Only logs whether camera send slots are open; is_available equal to 1 means available,
        /// and any other value is logged as none available.
        /// </summary>
        private void VcCameraSendAvailableCallback(IntPtr peer, int is_available)
        {
            if (is_available == 1)
            {
                LogManager.Instance.LogInfo("Camera slots are available");
            }
            else
            {
                LogManager.Instance.LogInfo("No Camera slots available");
            }
        }

        /// <summary>
        /// async void, so the caller is not held while credentials are fetched, and exceptions are
        /// caught here because nothing else can observe them.
        /// </summary>
        private async void VcRequestTurnCredsCallback(IntPtr peer)
        {
            try
            {
                LogManager.Instance.LogInfo("Rvm:: VcRequestTurnCredsCallback");
                // The feature flag is the starting value; the check below can switch it on but
                // never off.
                var isVideoCoturnAccessEnabled = FeatureManager.Instance.GetIsVideoCoturnAccessEnabled();
                TurnSession newTurnCredentials = null;
                var currMeeting = CurrentMeeting;

                if (currMeeting != null)
                {
                    // When the flag is off, TURN is still enabled if the call has a non-blank STUN
                    // URL that does not match the regular expression.
                    if (!isVideoCoturnAccessEnabled)
                    {
                        if (currMeeting.Call is Call call
                            && !string.IsNullOrWhiteSpace(call.StunServerUrl)
                            && Regex.IsMatch(call.StunServerUrl, @".*\.(ue1|uw2)\.app\.meetingservice\.example:3478$") == false)
                        {
                            isVideoCoturnAccessEnabled = true;
                            LogManager.Instance.LogInfo("Rvm:: VcRequestTurnCredsCallback: override the feature flag and enable TURN.");
                        }
                    }

                    // Credentials are fetched only when TURN is enabled; otherwise
                    // newTurnCredentials stays null and is passed on as null together with a false
                    // flag.
                    if (isVideoCoturnAccessEnabled)
                    {
                        newTurnCredentials = await MeetingHelper.GetTurnSessionWithRetryAsync(currMeeting);
                    }
                }

                // videoClient is read after the await, so the credentials reach whichever client
                // exists at that point, or are skipped if there is none.
                var vc = videoClient;
                if (vc != null)
                {
                    LogManager.Instance.LogInfo("Rvm:: UpdateTurnCreds isVideoCoturnAccessEnabled = " + isVideoCoturnAccessEnabled);
                    vc.UpdateTurnCreds(newTurnCredentials, isVideoCoturnAccessEnabled);
                }
                else
                {
                    LogManager.Instance.LogInfo("Rvm:: UpdateTurnCreds is skipped because video client is null");
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError($"Rvm:: VcRequestTurnCredsCallback, error = ", ex.Message);
            }
        }

        /// <summary>
        /// Returns VIDEO_CLIENT_SERVICE_STOPPED when no client exists and VIDEO_CLIENT_OK in every
        /// other case. Only a NOT_AVAILABLE event for the selected device changes state; an
        /// AVAILABLE event only produces the log line.
        /// </summary>
        private VideoClient.video_client_status_t VcCaptureDeviceEventsCallback(video_client_capture_device_event_t type, IntPtr device, IntPtr user_data)
        {
            video_capture_device_t device_struct;
            VideoCaptureDevice changedDevice;

            //there's a chance that the callback could fire during a race condition
            //that could null the video client out
            if (videoClient is null)
            {
                // Returning before reading the device pointer means nothing is marshaled once the
                // client is gone.
                return VideoClient.video_client_status_t.VIDEO_CLIENT_SERVICE_STOPPED;
            }

            // The device struct is copied out of native memory and wrapped together with its
            // pointer, so Id and Name can be compared and logged.
            device_struct = ((video_capture_device_t)Marshal.PtrToStructure(device, typeof(video_capture_device_t)));
            changedDevice = new VideoCaptureDevice(device_struct, device);

            LogManager.Instance.LogInfo($"Video Capture Devices event callback.  Type: {type}, Device name: {changedDevice.Name}");

            switch (type)
            {
                case video_client_capture_device_event_t.VIDEO_CLIENT_CAPTURE_DEVICE_EVENT_NOT_AVAILABLE:
                    // Only the loss of the device currently selected matters; removing any other
                    // camera changes nothing.
                    if (selectedVideoCaptureDevice != null && changedDevice.Id == selectedVideoCaptureDevice.Id)
                    {
                        VideoCaptureDevice replacementDevice = null;
                        try
                        {
                            // The first enumerated device is the candidate replacement; an
                            // ApplicationException is shown as an error dialog and leaves the
                            // candidate null.
                            replacementDevice = VideoClient.GetVideoCaptureDevices().FirstOrDefault();
                        }
                        catch (ApplicationException ex1)
                        {
                            ShowErrorMessage(ex1.Message);
                        }
                        // With no camera left, the selection is cleared and the client switches to
                        // receive-only camera service. If another camera exists, sending video is
                        // turned off instead.
                        if (replacementDevice is null)
                        {
                            SelectedVideoCaptureDevice = null;
                            videoClient.ServiceType = video_client_service_type_t.VIDEO_CLIENT_SERVICE_CAMERA_RECEIVE;
                        }
                        else
                        {
                            IsViewingVideo = false;
                        }
                    }
                    break;
                case video_client_capture_device_event_t.VIDEO_CLIENT_CAPTURE_DEVICE_EVENT_AVAILABLE:
                    break;
            }

            return VideoClient.video_client_status_t.VIDEO_CLIENT_OK;
        }

        /// <summary>
        /// Logs the message and shows it in an info dialog with a single OK button.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            LogManager.Instance.LogError(message);
            DialogHelper.Instance.ShowDialogEx(this, Properties.Resources.RosterViewModel_ShowErrorMessage_Video_Client_Interface_Error, message,
                "", new string[] { Properties.Resources.RosterViewModel_IsCurrentUserMuted_OK }, DialogHelper.InfoIcon);
        }

        /// <summary>
        /// With shareScreen true the dialog offers only Close, and any result sets
        /// ShowScreenClientConnectionFailed. With false it also offers a Web Browser button at
        /// index 0: result 0 opens the web view, and any other result sets the failed flag.
        /// </summary>
        private void ShowScreenClientConnectIssueDialog(bool shareScreen = true)
        {
            if (shareScreen)
            {
                string[] buttons = { Properties.Resources.RosterViewModel_ShowJoinByDialin_Close };
                string rightButtonText = Properties.Resources.RosterViewModel_ShowScreenClientConnectIssueDialog_Evmevo_was_not_able_to_connect_to_the_Screen_Share_Server__A_firewall_may_be_preventing_you_from_connecting__You_will_not_be_able_to_share_your_screen_in_this_meeting_;

                DialogHelper.Instance.ShowDialogEx(this, Properties.Resources.RosterViewModel_ShowScreenClientConnectIssueDialog_Unable_to_Connect,
                       Properties.Resources.RosterViewModel_ShowScreenClientConnectIssueDialog_Unable_to_Connect_to_Screen_Share_Server, rightButtonText,
                       buttons, DialogHelper.ErrorIcon, (result) =>
                       {
                           ShowScreenClientConnectionFailed = true;
                       }, defaultButtonIndex: 0);
            }
            else
            {
                string[] buttons = { Properties.Resources.RosterViewModel_ShowScreenClientConnectIssueDialog_Web_Browser, Properties.Resources.RosterViewModel_ShowJoinByDialin_Close };
                string rightButtonText = Properties.Resources.RosterViewModel_ShowScreenClientConnectIssueDialog_Evmevo_was_not_able_to_connect_to_the_Screen_Share_Server__A_firewall_may_be_preventing_you_from_connecting__Would_you_like_to_use_your_Web_browser_to_view_the_shared_screen_;

                DialogHelper.Instance.ShowDialogEx(this, Properties.Resources.RosterViewModel_ShowScreenClientConnectIssueDialog_Unable_to_Connect,
                        Properties.Resources.RosterViewModel_ShowScreenClientConnectIssueDialog_Unable_to_Connect_to_Screen_Share_Server, rightButtonText,
                        buttons, DialogHelper.ErrorIcon, (result) =>
                        {
                            if (result == 0)
                            {
                                ShowWeb();
                            }
                            else
                            {
                                ShowScreenClientConnectionFailed = true;
                            }
                        }, defaultButtonIndex: 0);
            }
        }

        /// <summary>
        /// Any result from the single Close button sets ShowVideoConnectionFailed; a later
        /// CONNECTED state sets it back to false.
        /// </summary>
        private void ShowVideoClientConnectIssueDialog()
        {
            string[] buttons = { Properties.Resources.RosterViewModel_ShowJoinByDialin_Close };
            string rightButtonText = Properties.Resources.RosterViewModel_ShowVideoClientConnectIssueDialog_Evmevo_was_not_able_to_connect_to_the_Video_Server__A_firewall_may_be_preventing_you_from_connecting__You_will_not_be_able_to_display_your_video_in_this_meeting_;

            DialogHelper.Instance.ShowDialogEx(this, Properties.Resources.RosterViewModel_ShowScreenClientConnectIssueDialog_Unable_to_Connect,
                   Properties.Resources.RosterViewModel_ShowVideoClientConnectIssueDialog_Unable_to_Connect_to_Video_Server, rightButtonText,
                   buttons, DialogHelper.ErrorIcon, (result) =>
                   {
                       ShowVideoConnectionFailed = true;
                   }, defaultButtonIndex: 0);
        }

        /// <summary>
        /// Bound flag saying the video server could not be reached; the setter raises a change
        /// notification through SetValueAndRaiseEvent.
        /// </summary>
        public bool ShowVideoConnectionFailed
        {
            get
            {
                return _showVideoConnectionFailed;
            }
            set
            {
                SetValueAndRaiseEvent<bool>(ref _showVideoConnectionFailed, value, () => ShowVideoConnectionFailed);
            }
        }
        /// <summary>
        /// Turns service state changes into UI actions; oldServiceState keeps the previous state so
        /// a reconnect can be told apart from a first connect.
        /// </summary>
        private void VcObserverCallback(IntPtr peer, VideoClient.video_client_service_state_t state, VideoClient.video_client_status_t status, int control_status)
        {
            switch (state)
            {
                case VideoClient.video_client_service_state_t.VIDEO_CLIENT_STATE_CONNECTED:
                    // A successful connection clears any earlier failure flag before the capacity
                    // check.
                    ShowVideoConnectionFailed = false;
                    // A view-only capacity status still counts as connected, but the current
                    // user's video is turned off through Display9thCaller.
                    if (control_status == VIDEO_CLIENT_STATUS_CALL_AT_CAPACITY_VIEW_ONLY)
                    {
                        Display9thCaller();
                    }

                    LogManager.Instance.LogInfo("VcObserverCallback:: Video client connected.");
                    // Unpausing here undoes the PauseAll from the reconnect branch below.
                    vcvm.UnPauseAll();
                    break;
                case VideoClient.video_client_service_state_t.VIDEO_CLIENT_STATE_CONNECTING:
                    LogManager.Instance.LogInfo("VcObserverCallback:: Video client connecting.");
                    // CONNECTING right after CONNECTED is treated as a reconnect, so the tracks
                    // are paused in place; any other earlier state shows the spinner.
                    if (oldServiceState == VideoClient.video_client_service_state_t.VIDEO_CLIENT_STATE_CONNECTED)
                    {
                        vcvm.PauseAll();
                    }
                    else
                    {
                        vcvm.RenderSpinner();
                    }
                    break;
                case VideoClient.video_client_service_state_t.VIDEO_CLIENT_STATE_FAILED:
                    LogManager.Instance.LogError("VcObserverCallback:: Video client FAILED.");
                    // On failure a capacity status shows the limit dialog, an exceeded retry
                    // period shows the connect issue dialog, and otherwise, while a meeting
                    // exists, video viewing is stopped.
                    if (control_status == VIDEO_CLIENT_STATUS_CALL_AT_CAPACITY_TX_ONLY)
                    {
                        Display9thCaller();
                    }
                    else if (status == VideoClient.video_client_status_t.VIDEO_CLIENT_ERR_MAX_RETRY_PERIOD_EXCEEDED)
                    {
                        ShowVideoClientConnectIssueDialog();
                    }
                    else if (CurrentMeeting != null)
                    {
                        // The current viewing state is saved before stopping, so it can be read
                        // back later from IsViewingVideoOldState.
                        IsViewingVideoOldState = IsViewingVideo;
                        StopViewingVideo(false);
                    }
                    break;
                case VideoClient.video_client_service_state_t.VIDEO_CLIENT_STATE_INIT:
                    LogManager.Instance.LogInfo("VcObserverCallback:: Video client intializing.");
                    vcvm.RenderSpinner();
                    break;
                case VideoClient.video_client_service_state_t.VIDEO_CLIENT_STATE_STARTING:
                    LogManager.Instance.LogInfo("VcObserverCallback:: Video client starting.");
                    vcvm.RenderSpinner();
                    break;
                case VideoClient.video_client_service_state_t.VIDEO_CLIENT_STATE_STOPPED:
                    LogManager.Instance.LogInfo("VcObserverCallback:: Video client stopped.");
                    break;
                case VideoClient.video_client_service_state_t.VIDEO_CLIENT_STATE_STOPPING:
                    LogManager.Instance.LogInfo("VcObserverCallback:: Video client stopping.");
                    break;
                case VideoClient.video_client_service_state_t.VIDEO_CLIENT_STATE_UNKNOWN:
                    LogManager.Instance.LogInfo("VcObserverCallback:: Video client is in an unknown state.");
                    break;
                default:
                    break;
            }
            // Stored after every state, including UNKNOWN and values outside the cases, so the
            // next call compares against the most recent one.
            oldServiceState = state;
        }

        /// <summary>
        /// Shows the video sender limit warning and switches the user's outgoing video off.
        /// </summary>
        private void Display9thCaller()
        {
            string[] buttons = { Properties.Resources.RosterViewModel_IsCurrentUserMuted_OK };
            DialogHelper.Instance.ShowDialogEx(this, Properties.Resources.RosterViewModel_Display9thCaller_Video_Limit_Reached,
                    Properties.Resources.RosterViewModel_Display9thCaller_Your_video_is_not_being_shared,
                    Properties.Resources.RosterViewModel_Display9thCaller_This_call_has_reached_the_maximum_number_of_video_senders_,
                    buttons, DialogHelper.WarningIcon);
            // Set after the dialog call, so whether this waits on the dialog depends on
            // ShowDialogEx.
            IsViewingVideo = false;
        }
        #endregion Video
        #endregion VC Methods



        /// <summary>
        /// Runs once the call has been joined: starts the per-call audio client unless the
        /// singleton audio client feature is on, then the screen client, then the update
        /// subscriptions, and finally keeps the system from taking its idle action.
        /// </summary>
        private void ShowRoster(String currentUserProfileId, String currentUserProfileDisplayName)
        {
            LogManager.Instance.LogInfo("Joined call");
            RaisePropertyChanged(() => IsMultipersonOrScheduled);
            if (!FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
            {
                InitializeAudioClient();
            }

            InitializeScreenClient(currentUserProfileId, currentUserProfileDisplayName);

            InitializeJuggHandles();
            SystemHelper.Instance.BlockSystemActionWhenIdleTimeout();
        }

        /// <summary>
        /// Does nothing without a current meeting. Otherwise it checks the join mute state, then
        /// registers three meeting update handlers and a roster channel handler, keeping each
        /// handle in a field, and starts a timer.
        /// </summary>
        private void InitializeJuggHandles()
        {
            Meeting meeting = CurrentMeeting;

            if (meeting == null)
            {
                return;
            }

            // The mute state is checked at join, before any updates arrive.
            CheckIsCurrentUserMutedOnJoin(meeting);

            // Main meeting update handler: stale updates are dropped, an update that shows the
            // meeting ended by someone else leaves the meeting, and any other update replaces
            // CurrentMeeting.
            updateMeetingHandle = meeting.AddUpdateAction<Meeting>((meetingUpdate) =>
            {
                var currentMeeting = CurrentMeeting;
                if (currentMeeting == null)
                {
                    return;
                }

                // Summary and P2P are copied before the IsNewerThan check, so even an older update
                // changes them.
                if(meetingUpdate != null)
                {
                    MeetingSummary = meetingUpdate.Summary;
                    IsP2p = meetingUpdate.P2P;
                }

                if (meetingUpdate == null)
                {
                    return;
                }

                LogManager.Instance.LogInfo("updateMeetingHandle:: Updating current meeting...");
                // For example, an update that is not newer than the current meeting is only
                // logged, and CurrentMeeting stays as it is.
                if (!meetingUpdate.IsNewerThan(currentMeeting))
                {
                    LogManager.Instance.LogWarning("updateMeetingHandle:: Received an update for an old meeting, skip updating.");
                    return;
                }

                Profile currUser = UserManager.Instance.GetUser();

                // Only an end by someone other than the current user triggers leaving; when the
                // current user is the ender, the update falls through and replaces CurrentMeeting.
                if (meetingUpdate.EndedAt != null && currUser != null && !currUser.Equals(meetingUpdate.Ender))
                {
                    // callEndedDialogShowed makes LeaveMeeting run once, even when several end
                    // pushes arrive.
                    if (!callEndedDialogShowed)
                    {
                        callEndedDialogShowed = true;
                        LogManager.Instance.LogInfo("Rvm:meeting prompt is ", meetingPrompt);
                        LeaveMeeting(false, true);
                    }
                    else
                    {
                        LogManager.Instance.LogInfo("We received jugg multiple jugg pushes after a call was ended for meeting: ", meetingUpdate.Id);
                    }
                    return;
                }

                CurrentMeeting = meetingUpdate;

                if (meetingUpdate == null)
                {
                    return;
                }

                Call call = meetingUpdate.Call;
                if (call != null)
                {
                    // IsLargeCall is simply the opposite of IsRosterNotify.
                    IsLargeCall = !IsRosterNotify;
                    IsMeetingRecorded = call.IsRecording;
                    // True unless the captured pre-update meeting is bridge-locked, ad hoc and has
                    // exactly two participations; for example, a locked ad hoc meeting with three
                    // participations still gives true.
                    IsMultipersonOrScheduled = !currentMeeting.IsBridgeLocked || !currentMeeting.IsAdhocMeeting || currentMeeting.Call.Participations.Count != 2;
                    // Any non-null MuteOnJoinBy marks mute-all-on-join as checked.
                    IsMuteAllOnJoinChecked = call.MuteOnJoinBy != null ? true : false;
                }
            });

            // Watches moderated meetings for the current user becoming call admin while someone
            // else is organizer. It shows the promotion dialog once and then removes its own
            // handle.
            updateModeratorMeetingHandle = meeting.AddUpdateAction<Meeting>((meetingUpdate) =>
            {
                if (meetingUpdate == null || meetingUpdate.ModeratedStatus != "moderated")
                {
                    return;
                }

                Meeting newMeeting = CurrentMeeting;
                // Only a newer update is examined; unlike the main handler, this one never assigns
                // CurrentMeeting.
                if (meetingUpdate.IsNewerThan(newMeeting))
                {
                    newMeeting = meetingUpdate;
                    if (newMeeting.ParticipationForCurrentUser.IsCallAdmin == true && newMeeting.ParticipationForOrganizer.IsCurrentUser == false)
                    {
                        DialogHelper.Instance.ShowDialogEx(this, Properties.Resources.Moderator,
                            null, Properties.Resources.ModeratorSucess, new string[] { Properties.Resources.OkButton },
                            DialogHelper.InfoIcon, null, null, null, double.NaN, true);


                        DisplayCurrentUserPromotionDialog = true;

                        // Clearing the handle also stops CheckUserPromotionUpdate from trying to
                        // remove it again.
                        meetingUpdate.RemoveCreateAction(updateModeratorMeetingHandle);
                        updateModeratorMeetingHandle = null;
                        LogManager.Instance.LogInfo("RosterViewModel::Moderator promotion has succeded and removing create action updateModeratorMeetingHandle");
                    }
                }
            });

            // Copies the three disable flags from a settings change onto the current meeting and
            // derives the attendee unmute and event mode states from them.
            updateMeetingSettingsHandle = meeting.AddUpdateAction<MeetingSettingsChangeEvent>((change) =>
            {
                    LogManager.Instance.LogInfo("Receieved new settings for meeting: ", change.MeetingID);
                    Meeting currMeeting = CurrentMeeting;
                    if (null != currMeeting)
                    {
                        currMeeting.DisableRecordMeeting = change.DisableRecordMeeting;
                        currMeeting.DisableAttendeeUnmute = change.DisableAttendeeUnmute;
                        currMeeting.DisableRemoteMute = change.DisableRemoteMute;
                        IsAttendeeUnmuteEnabled = !change.DisableAttendeeUnmute;
                        // Event mode needs both remote mute and recording disabled; for example,
                        // DisableRemoteMute true with DisableRecordMeeting false leaves event mode
                        // off.
                        IsEventModeEnabled = change.DisableRemoteMute && change.DisableRecordMeeting;

                        // In event mode a presenter who is neither call admin nor speaker stops
                        // presenting.
                        if (isEventModeEnabled && isPresenting && this._currentMeeting != null && this._currentMeeting.Call != null && this._currentMeeting.Call.CallParticipations != null && this.CurrentParticipant != null)
                        {
                            if (false == CurrentParticipant.IsCallAdmin && false == CurrentParticipant.IsSpeaker)
                            {
                                IsPresenting = false;
                            }
                        }

                        // In event mode video viewing also stops, unless the current user is the
                        // organizer; with no organizer set it always stops.
                        if (isEventModeEnabled && isViewingVideo)
                        {
                            //if its a meeting scenario, then always stop viewing, else only if curr user is not organizer stop viewing
                            if (currMeeting.Organizer == null || !currMeeting.Organizer.IsCurrentUser)
                            {
                                IsViewingVideo = false;  
                            }

                        }

                        LogManager.Instance.LogInfo("IsEventModeEnabled: ", IsEventModeEnabled.ToString());
                    }
            });

            // Registered on the call's roster channel; only create and update messages are
            // handled, and the call's roster is swapped for the new one.
            createUpdatePrimeRosterHandle = JuggernautManager.Instance.AddChannelAction<Roster>(meeting.Call.RosterChannel, (type, roster) =>
            {
                if (type.Equals("create") || type.Equals("update"))
                {
                    Meeting currentMeeting = CurrentMeeting;
                    if(currentMeeting == null)
                    {
                        return;
                    }

                    Call call = currentMeeting.Call;
                    if(call == null)
                    {
                        return;
                    }

                    // The previous roster is kept so promotions can be found by comparing old and
                    // new.
                    Roster oldRoster = call.Roster;
                    call.Roster = roster;

                    // The first roster, received while call.Roster is still null, never triggers
                    // promotion checks, and neither does a roster in an unmoderated meeting.
                    if(oldRoster != null)
                    {
                        if (currentMeeting.ModeratedStatus == "moderated")
                        {
                            CheckUserPromotionUpdate(oldRoster, roster);
                            NotifyAdminsAboutNewPromotion(oldRoster, roster);
                        }
                    }

                    // Call participation and the roster processing run for every create or update
                    // message, whether or not promotion checks ran.
                    UpdateCallParticipation(roster, call);

                    DoRosterMagic(roster, currentMeeting);
                }
            });
            // Timer_Tick runs at once (due time 0) and then every 10000 ms, about every 10
            // seconds, on a thread pool thread.
            timer = new System.Threading.Timer(Timer_Tick, null, 0, 10000);
        }
        /// <summary>
        /// For a current user who is admin in the new roster and was already admin in the old one,
        /// finds another admin through NonAdminOldRoster and shows a dialog naming them.
        /// </summary>
        private void NotifyAdminsAboutNewPromotion(Roster oldRoster, Roster newRoster)
        {
            foreach (var participant in newRoster.Participations)
            {
                if (participant.IsCurrentUser && participant.IsRosterParticipantAdmin == true)
                {
                    // Compared with true, so a null or false result from IsAdminBefore skips the
                    // notice; the null case belongs to CheckUserPromotionUpdate.
                    if (IsAdminBefore(participant.ProfileId, oldRoster) == true)
                    {
                        // The current user is left out of the admin list, so they are not named as
                        // the new moderator.
                        List<RosterParticipation> admins = FindAllAdminsExceptUser(newRoster, participant);
                        RosterParticipation newAdmin = NonAdminOldRoster(admins, oldRoster);
                        //render ok dialog to existant admins that new promotion changes
                        if (newAdmin != null)
                        {
                            DialogHelper.Instance.ShowDialogEx(null, Properties.Resources.Moderator,
                                            null, newAdmin.FullName + " " + Properties.Resources.NewModerator, new String[]{ Properties.Resources.OkButton },
                                            DialogHelper.InfoIcon);
                            IsCurrentUserMeetingAdmin = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Collects every participation in the roster marked as admin, except the one given, using
        /// the != operator; returns an empty list when there are none.
        /// </summary>
        private List<RosterParticipation> FindAllAdminsExceptUser(Roster roster, RosterParticipation rpn)
        {
            
            List<RosterParticipation> admins = new List<RosterParticipation>();
            foreach (var participant2 in roster.Participations)
            {
                if (participant2 != rpn && participant2.IsRosterParticipantAdmin == true)
                {
                    admins.Add(participant2);
                }
            }
            return admins;
        }

        /// <summary>
        /// Shows the promotion dialog when the current user is admin in the new roster and
        /// IsAdminBefore returns null for them in the old roster.
        /// </summary>
        private void CheckUserPromotionUpdate(Roster oldRoster, Roster newRoster)
        {
            foreach(var participant in newRoster.Participations)
            {
                if (participant.IsCurrentUser && participant.IsRosterParticipantAdmin == true)
                {
                    // Only a null result, not false, counts as a fresh promotion here.
                    bool? wasAdmin = IsAdminBefore(participant.ProfileId, oldRoster);
                    if (wasAdmin == null)
                    {
                        Meeting meeting = CurrentMeeting;
                        DialogHelper.Instance.ShowDialogEx(this, Properties.Resources.Moderator,
                            null, Properties.Resources.ModeratorSucess, new string[] { Properties.Resources.OkButton },
                            DialogHelper.InfoIcon);

                        DisplayCurrentUserPromotionDialog = true;
                        RaisePropertyChanged(() => IsCallAdmin);
                        RaisePropertyChanged(() => DisplayCurrentUserPromotionDialog);
                        IsCurrentUserMeetingAdmin = true;

                        // Removing the moderator meeting handler keeps the meeting update path
                        // from showing a second promotion dialog.
                        if (updateModeratorMeetingHandle != null)
                        {
                            CurrentMeeting.RemoveCreateAction(updateModeratorMeetingHandle);
                            updateModeratorMeetingHandle = null;
                            LogManager.Instance.LogInfo("RosterViewModel::Moderator promotion has succeded and removing create action updateModeratorMeetingHandle");
                        }
                     }
                }
            }
        }
    }
}
