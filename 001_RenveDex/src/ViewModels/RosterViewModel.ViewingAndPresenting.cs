/*
 * Manages screen viewing, screen presenting, local and remote video, the option-menu flags and the
 * roster's participant lists and counts for a meeting. Setting IsViewing to true starts viewing
 * through the screen client, and setting it to false stops viewing. ShareScreenCommand has the
 * screen client pick a source, stores it in shareSource and sets IsPresenting, which shares that
 * source and minimizes the main windows; clearing IsPresenting unshares and restores them.
 * IsViewingVideo checks permissions and event mode, then starts the video client in duplex or
 * receive-only mode, or switches the mode of a client that is already running. These paths share
 * the screenClient, videoClient, scvm and vcvm fields and the saved main-window state.
 */
using RenveDex.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Security;
using System.ServiceModel;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using RenveDex.Controls;
using RenveDex.Screen;
using RenveDex.Video;
using RenveDex.Audio;
using RenveDex.Models;
using RenveDex.Helpers;
using RenveDex.Managers;
using System.Windows.Controls;
using System.Media;

namespace RenveDex.ViewModels
{
    public partial class RosterViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Once the value is stored, the setter always runs its side effects, with no check that
        /// the value changed. True starts viewing only while the share button is enabled; otherwise
        /// it may show the connection-issue dialog and the flag stays true. False always calls
        /// StopViewing.
        /// </summary>
        public bool IsViewing
        {
            get { return isViewing; }
            set
            {
                SetValueAndRaiseEvent(ref isViewing, value, () => IsViewing, viewingLock);

                // Mirrors the flag onto the video view model on every assignment, so the video UI
                // can tell whether a screen is also being viewed.
                if (Vcvm != null)
                    Vcvm.IsViewingScreen = IsViewing;

                if (value)
                {
                    if (EnableShareButton)
                        StartViewing();
                    else if (_haveExperienceScreenClientConnectionIssue)
                        ShowScreenClientConnectIssueDialog(false);
                }
                else
                    StopViewing();

            }
        }
        /// <summary>
        /// When the view becomes visible for the first time and the ShouldPopOutVideo setting is
        /// on, the video is popped out instead of the sidebar state being applied. Because
        /// videoFirstAppear is cleared after any true assignment, later appearances always go
        /// through SetVideoSideBarState.
        /// </summary>
        public bool IsVideoViewVisible
        {
            get => _isVideoViewVisible;
            set
            {
                SetValueAndRaiseEvent(ref _isVideoViewVisible, value, () => IsVideoViewVisible);
                if (value)
                {
                    if (videoFirstAppear && ConfigManager.AppSettings.ShouldPopOutVideo && vcvm != null)
                    {
                        vcvm.IsPoppedOut = true;
                    }
                    else
                    {
                        SetVideoSideBarState();
                    }
                    videoFirstAppear = false;
                }
                else
                {
                    SetVideoSideBarState();
                }
            }
        }

        public bool IsMultiScreenMenuVisible
        {
            get { return _isMultiScreenMenuVisible; }
            set { SetValueAndRaiseEvent(ref _isMultiScreenMenuVisible, value, () => IsMultiScreenMenuVisible); }
        }

        /// <summary>
        /// Derived from the screen client view model on every read, with no backing field and no
        /// change notification from this property.
        /// </summary>
        public bool IsControlling { get { return scvm != null && scvm.IsControlling; } }

        public bool IsControlled
        {
            get { return isControlled; }
            set
            {
                // Remoting mode on the shared zoom border stays on while either side controls, so
                // it is true when this side is controlled or is controlling.
                if (PanAndZoomBorder.zoomborder != null) {
                    PanAndZoomBorder.zoomborder.IsRemoting = value || IsControlling;
                }
                SetValueAndRaiseEvent(ref isControlled, value, () => IsControlled);
            }
        }

        /// <summary>
        /// A plain nullable holder with no change notification, so bindings are not told when it is
        /// set.
        /// </summary>
        public bool? IsViewingVideoOldState { get { return isViewingVideoOldState; } set { isViewingVideoOldState = value; } }

        /// <summary>
        /// The value is stored and announced first, and then validated. In each rejection path the
        /// backing field is reset directly and PropertyChanged is raised by hand. Using the setter
        /// with false there would run its false branch and change the video client's mode.
        /// </summary>
        public bool IsViewingVideo
        {
            get { return isViewingVideo; }
            set
            {
                SetValueAndRaiseEvent(ref isViewingVideo, value, () => IsViewingVideo, viewingVideoLock);
                if (value)
                {
                    // A user whose role has video sharing disabled can still receive other
                    // people's video: receive-only viewing starts before the flag is reset and the
                    // permission dialog appears.
                    if (CurrentUser != null && !CurrentUser.IsPermissionEnabled(PermissionEnum.VideoSharing))
                    {
                        StartViewingVideoOnly();

                        isViewingVideo = false;
                        RaisePropertyChanged(() => IsViewingVideo);
                        RolePermissionHelper.ShowRolePermissionDisabledDialog(Resources.RosterViewModel_IsViewingVideo_Your_administrator_has_disabled_sharing_video_, this);
                        return;
                    }
                    else if (CurrentMeeting != null && IsEventModeEnabled)
                    {
                        // In event mode, attendees who are neither call admin nor speaker get
                        // receive-only video and a dialog. Admins and speakers in a webinar get
                        // neither; they see only the not-available dialog.
                        var currentParticipant = CurrentParticipant;
                        if (!currentParticipant.IsCallAdmin && !currentParticipant.IsSpeaker)
                        {                        
                            StartViewingVideoOnly();

                            isViewingVideo = false;
                            RaisePropertyChanged(() => IsViewingVideo);
                            DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_IsViewingVideo_Video_Disabled, Resources.RosterViewModel_IsViewingVideo_Starting_your_webcam_has_been_disabled_by_the_host_, string.Empty, new string[] { Resources.RosterViewModel_IsCurrentUserMuted_OK }, DialogHelper.ErrorIcon);
                            return;
                        }
                        else if (CurrentMeeting.IsWebinar)
                        {
                            isViewingVideo = false;
                            RaisePropertyChanged(() => IsViewingVideo);
                            DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_IsViewingVideo_Video_Not_Available, Resources.RosterViewModel_IsViewingVideo_Video_is_not_available_for_this_meeting_, string.Empty, new string[] { Resources.RosterViewModel_IsCurrentUserMuted_OK }, DialogHelper.ErrorIcon);
                            return;
                        }                            
                    }

                    // When the video view is already showing, no new client is started. The
                    // existing client is switched to duplex so the local camera is sent as well.
                    if (IsVideoViewVisible)
                    {
                        if(!CameraExists())
                        {
                            ShowNoVideoDevicesInitFailedDialog();
                        }
                           
                        BringVideoWindowToFront();

                        if (videoClient != null && vcvm != null)
                        {
                            CheckSelectedVideoCaptureDevice();

                            videoClient.ServiceType = video_client_service_type_t.VIDEO_CLIENT_SERVICE_CAMERA_DUPLEX;
                        }                     
                    }
                    else
                    {                        
                        // Without a camera, receive-only viewing starts only if some participant's
                        // VideoIndicator is "present". For example, indicators "present" and
                        // "none" give a count of 1, so video is received. If none are present, the
                        // flag goes back through this setter as false.
                        if (!CameraExists())
                        {
                            ShowNoVideoDevicesInitFailedDialog();

                            var currentMeeting = CurrentMeeting;
                            if (currentMeeting != null)
                            {
                                var presentParticipants = new List<CallParticipation>(currentMeeting.Call.Participations.
                                    Where(p => p.VideoIndicator == "present"));

                                if (presentParticipants != null && presentParticipants.Count > 0 && !IsVideoViewVisible)
                                {
                                    LogManager.Instance.LogInfo("IsViewingVideo 1: StartViewingVideo");
                                    StartViewingVideo(video_client_service_type_t.VIDEO_CLIENT_SERVICE_CAMERA_RECEIVE);
                                }
                                else
                                {
                                    IsViewingVideo = false;
                                }
                            }
                        }
                        else
                        {
                            // With a camera, the saved capture device is checked again first, so a
                            // device that was unplugged is replaced before the duplex start.
                            CheckSelectedVideoCaptureDevice();

                            if (CurrentMeeting != null)
                            {
                                LogManager.Instance.LogInfo("IsViewingVideo 2: StartViewingVideo");
                                StartViewingVideo(video_client_service_type_t.VIDEO_CLIENT_SERVICE_CAMERA_DUPLEX);
                            }
                        }            
                    }
                }
                else if (IsVideoViewVisible && videoClient != null && vcvm != null)
                {
                    videoClient.ServiceType = video_client_service_type_t.VIDEO_CLIENT_SERVICE_CAMERA_RECEIVE;
                }
            }
        }

        /// <summary>
        /// One backing field drives both the meeting and presenter menus. Only the alias for the
        /// current mode gets a change notification, and this property raises none for itself.
        /// </summary>
        public bool ScreenShareOptionsVisible
        {
            get { return _screenShareOptionsVisible; }
            set
            {
                _screenShareOptionsVisible = value;
                if (isPresenting)
                    RaisePropertyChanged(() => PresenterScreenShareOptionsVisible);
                else
                    RaisePropertyChanged(() => MeetingScreenShareOptionsVisible);
            }
        }
        /// <summary>
        /// An alias that writes through ScreenShareOptionsVisible, so the mode check decides which
        /// notification fires.
        /// </summary>
        public bool MeetingScreenShareOptionsVisible
        {
            get { return _screenShareOptionsVisible; }
            set
            {
                ScreenShareOptionsVisible = value;
            }
        }
        public bool PresenterScreenShareOptionsVisible
        {
            get { return _screenShareOptionsVisible; }
            set
            {
                ScreenShareOptionsVisible = value;
            }
        }

        /// <summary>
        /// Follows the same single-field, mode-dependent notification pattern as
        /// ScreenShareOptionsVisible.
        /// </summary>
        public bool MoreOptionsVisible
        {
            get { return _moreOptionsVisible; }
            set
            {
                _moreOptionsVisible = value;
                if (isPresenting)
                    RaisePropertyChanged(() => PresenterMoreOptionsVisible);
                else
                    RaisePropertyChanged(() => MeetingMoreOptionsVisible);
            }
        }
        public bool MeetingMoreOptionsVisible
        {
            get { return _moreOptionsVisible; }
            set
            {
                MoreOptionsVisible = value;
            }
        }
        public bool PresenterMoreOptionsVisible
        {
            get { return _moreOptionsVisible; }
            set
            {
                MoreOptionsVisible = value;
            }
        }

        /// <summary>
        /// Unlike the two menus above, this flag has no meeting or presenter aliases and notifies
        /// under its own name.
        /// </summary>
        public bool SettingOptionsVisible
        {
            get { return _settingOptionsVisible; }
            set
            {
                _settingOptionsVisible = value;
                RaisePropertyChanged(() => SettingOptionsVisible);
            }
        }

        /// <summary>
        /// A new command object is built on every read. A null restriction skips the check, and a
        /// restriction that fails leaves the menu closed.
        /// </summary>
        public ICommand OpenScreenShareOptionsCommand
        {
            get
            {
                return new DelegateCommandWithParam<CommandRestriction?>(restriction =>
                {
                    if (restriction.HasValue && !HasPassedRestrictions(restriction.Value))
                        return;

                    ScreenShareOptionsVisible = true;
                }, null);
            }
        }

        /// <summary>
        /// Has the screen client pick the source ("Window": a window, otherwise the desktop); the
        /// picked source is stored and presenting starts with it, under the presenter controls.
        /// </summary>
        public ICommand ShareScreenCommand
        {
            get
            {
                return new DelegateCommandWithParam<string>(choice =>
                {
                    // With no screen client nothing is selected, and the callback field keeps
                    // whatever it held before.
                    if (screenClient == null)
                        return;
                    // Kept in the field, as the native side calls it after the Select call returns.
                    selectionCallback = (source, ctx) => UIRunner.Instance.BeginInvoke(() =>
                    {
                        shareSource = source;
                        IsPresenting = true;
                        // IsPresenting is read again because its setter can leave it false when
                        // StartPresenting fails. If presenting was already on, the setter returns
                        // early: the new source is stored but not shared, and the signal still
                        // runs.
                        if (IsPresenting)
                            ExecutePresentingSignal();
                    });
                    if (choice == "Window")
                        screenClient.SelectWindow(selectionCallback);
                    else
                        screenClient.SelectDesktop(selectionCallback);
                }, null);
            }
        }
        /// <summary>
        /// Like OpenScreenShareOptionsCommand, a fresh command is built on each read, and it only
        /// opens the menu once the restriction passes.
        /// </summary>
        public ICommand OpenMoreOptionsCommand
        {
            get
            {
                return new DelegateCommandWithParam<CommandRestriction?>(restriction =>
                {
                    if (restriction.HasValue && !HasPassedRestrictions(restriction.Value))
                        return;

                    MoreOptionsVisible = true;
                }, null);
            }
        }
        public ICommand OpenSettingOptionsCommand
        {
            get
            {
                return new DelegateCommandWithParam<CommandRestriction?>(restriction =>
                {
                    if (restriction.HasValue && !HasPassedRestrictions(restriction.Value))
                        return;

                    SettingOptionsVisible = true;
                }, null);
            }
        }

        /// <summary>
        /// The command is built once and cached in _endOrLeaveCommand, so every binding gets the
        /// same instance.
        /// </summary>
        public ICommand EndOrLeaveCallCommand
        {
            get
            {
                if (_endOrLeaveCommand == null)
                {
                    _endOrLeaveCommand = new DelegateCommandWithParam<CommandRestriction?>(restriction =>
                    {
                        if (restriction.HasValue && !HasPassedRestrictions(restriction.Value))
                            return;

                        // A non-admin in a multiperson or scheduled meeting leaves. Every other
                        // case calls EndMeeting.
                        if (isMultipersonOrScheduled && !isCurrentUserMeetingAdmin)
                            LeaveMeeting();
                        else
                            EndMeeting();

                    }, null);
                }
                return _endOrLeaveCommand;
            }
        }

        /// <summary>
        /// Starts receive-only video when at least one participant is presenting video and the
        /// video view isn't already visible. Otherwise, and when there is no current meeting, it
        /// does nothing.
        /// </summary>
        void StartViewingVideoOnly()
        {
            var currentMeeting = CurrentMeeting;
            if (currentMeeting != null)
            {
                var presentParticipants = new List<CallParticipation>(currentMeeting.Call.Participations.
                    Where(p => p.VideoIndicator == "present"));

                if (presentParticipants != null && presentParticipants.Count > 0 && !IsVideoViewVisible)
                {
                    LogManager.Instance.LogInfo("StartViewingVideoOnly: StartViewingVideo");
                    StartViewingVideo(video_client_service_type_t.VIDEO_CLIENT_SERVICE_CAMERA_RECEIVE);
                }
            }
        }

        /// <summary>
        /// If nothing is selected, or the selection is no longer in the enumerated device list, the
        /// first enumerated device becomes the selection. If the list is empty, or enumeration
        /// throws an ApplicationException (shown to the user), the selection is left unchanged and
        /// nothing is applied. A selection that is still listed is simply applied to the client
        /// again.
        /// </summary>
        private void CheckSelectedVideoCaptureDevice()
        {
            if (selectedVideoCaptureDevice == null || !RenveDex.Video.VideoClient.GetVideoCaptureDevices().Contains(selectedVideoCaptureDevice))
            {
                VideoCaptureDevice default_video_capture_device = null;
                try
                {
                    default_video_capture_device = RenveDex.Video.VideoClient.GetVideoCaptureDevices().FirstOrDefault();                   
                }
                catch (ApplicationException e)
                {
                    ShowErrorMessage(e.Message);
                }
                
                if (default_video_capture_device != null)
                {
                    SelectedVideoCaptureDevice = default_video_capture_device;
                    SetCurrentVideoCaptureDevice(SelectedVideoCaptureDevice.Id);
                }
            }
            else
            {
                SetCurrentVideoCaptureDevice(SelectedVideoCaptureDevice.Id);
            }
        }

        /// <summary>
        /// The client's result is only logged, and no error reaches the caller. When VideoClient is
        /// null the call does nothing, not even log.
        /// </summary>
        void SetCurrentVideoCaptureDevice(string deviceId)
        {
            if (VideoClient != null)
            {
                if (VideoClient.SetCurrentVideoCaptureDevice(deviceId))
                {
                    LogManager.Instance.LogInfo("Saving DefaultVideoCaptureDevice to ", deviceId);
                }
                else
                {
                    LogManager.Instance.LogError(string.Format("Failed to save DefaultVideoCaptureDevice to {0}", deviceId));
                }
            }
        }

        /// <summary>
        /// The command is built once and toggles IsViewingVideo, clearing the manually-closed flag
        /// so the video window may appear again. The branches read the backing field after the
        /// setter has run, so a request the setter rejected follows the turned-off path.
        /// </summary>
        public ICommand ViewVideoCommand
        {
            get
            {
                if (_viewVideoCommand == null)
                {
                    _viewVideoCommand = new DelegateCommandWithParam<CommandRestriction?>(restriction =>
                    {
                        if (restriction.HasValue && !HasPassedRestrictions(restriction.Value))
                            return;
                        
                        IsViewingVideo = !isViewingVideo;
                        IsVideoWindowManuallyClosed = false;
                        if (NeedShowPreviewForMyVideo)
                        {
                            // With the preview shown, a member count of 1 after turning off leads
                            // to a full stop; larger counts keep the client running.
                            if (!isViewingVideo && vcvm != null && vcvm.MemberCount == 1)
                            {
                                StopViewingVideo();
                            }
                        }
                        else if (!isViewingVideo)
                        {
                            // Without the preview, the client is stopped only when no members
                            // remain. The "no longer sharing" notice is skipped in event mode,
                            // while the "now sharing" notice is always shown.
                            if (vcvm != null && vcvm.MemberCount == 0)
                            {
                                StopViewingVideo();
                            }
                            if (!IsEventModeEnabled)
                            {
                                WindowManager.Instance.LaunchNewRosterNotification(CurrentMeeting, Resources.RosterViewModel_NoLongerSharingVideo);
                            }
                        }
                        else
                        {
                            WindowManager.Instance.LaunchNewRosterNotification(CurrentMeeting, Resources.RosterViewModel_NowSharingVideo);
                        }
                    }, null);
                }

                return _viewVideoCommand;
            }
        }

        /// <summary>
        /// Showing the roster with no current meeting is ignored before anything is stored. For
        /// anonymous users only the flag changes, and no window is opened or closed.
        /// </summary>
        public bool IsRosterVisible
        {
            get { return isRosterVisible; }
            set
            {
                if (value && _currentMeeting == null) return;

                SetValueAndRaiseEvent(ref isRosterVisible, value, () => IsRosterVisible, rosterLock);

                if (!IsAnonymous)
                {
                    if (IsRosterVisible)
                        WindowManager.Instance.ShowWindow(typeof(RosterViewModel), this, null, 0d, HorizontalPosition.Default, 0d, true, true, false);
                    else
                        WindowManager.Instance.CloseWindow(typeof(RosterViewModel));
                }
            }
        }

        public bool ShowViewButton { get; set; }

        /// <summary>
        /// Setting the current value again returns at once, and in that case SetVideoSideBarState
        /// at the end is skipped as well.
        /// </summary>
        public bool IsPresenting
        {
            get { return isPresenting; }
            set
            {
                if (value == isPresenting)
                    return;

                if (value)
                {
                    // The flag becomes true only after sharing has actually started. If no source
                    // was picked, false is stored and announced instead.
                    if (StartPresenting ())
                    {

                        SetValueAndRaiseEvent (ref isPresenting, value, () => IsPresenting, presenterLock);

                        // This runs synchronously on the UI thread. It leaves full screen and
                        // records the main window's state, which RestoreMainWindow later puts
                        // back.
                        UIRunner.Instance.Invoke(() =>
                        {
                            IsFullScreenMode = false;

                            if (WindowManager.Instance.ActiveWindows.TryGetValue(typeof(AppWindowViewModel), out var window))
                            {
                                originalMainWindowState = window.WindowState;
                            }
                        });

                        // Records whether the video window was popped out when sharing began.
                        isVideoSideBarVisibleBeforeScreenShare = vcvm != null && vcvm.IsPoppedOut;
                        // Signed-in users have the main and roster windows minimized, while an
                        // anonymous session minimizes the join-by-PIN window.
                        if (UserManager.Instance.GetAnonymousSession() == null)
                        {
                            WindowManager.Instance.MinimizeWindow(typeof(AppWindowViewModel));
                            WindowManager.Instance.MinimizeWindow(typeof(RosterViewModel));
                        }
                        else
                        {
                            WindowManager.Instance.MinimizeWindow(typeof(JoinByPinViewModel));
                        }
                    }
                    else
                    {
                        SetValueAndRaiseEvent(ref isPresenting, false, () => IsPresenting, presenterLock);
                    }
                }
                else
                {
                    // The flag is cleared before unsharing, so bindings see presenting end before
                    // the windows are rearranged.
                    SetValueAndRaiseEvent(ref isPresenting, false, () => IsPresenting, presenterLock);
                    StopPresenting();
                    // Windows are reopened only for a signed-in user or an anonymous session, and
                    // not while the app is shutting down.
                    if ((UserManager.Instance.GetUser() != null || UserManager.Instance.GetAnonymousSession() != null) && !WindowManager.Instance.IsAppShuttingDown)
                    {
                        WindowManager.Instance.CloseWindow(typeof(PresenterControlsViewModel));

                        RestoreMainWindow();

                        if (IsAnonymous)
                        {
                            WindowManager.Instance.ShowWindow(typeof(JoinByPinViewModel), null, null, 0d, HorizontalPosition.Default, 0d, true, true, true);
                        }
                        else if (_currentMeeting != null)
                        {
                            WindowManager.Instance.ShowWindow(typeof(RosterViewModel), null, null, 0d, HorizontalPosition.Default, 0d, true, true, true);
                        }
                    }
                }

                SetVideoSideBarState();
            }
        }

        /// <summary>
        /// Applies the window state captured when presenting started. If the main window is not
        /// among the active windows, nothing happens.
        /// </summary>
        void RestoreMainWindow()
        {
            UIRunner.Instance.Invoke(() =>
            {
                if (WindowManager.Instance.ActiveWindows.TryGetValue(typeof(AppWindowViewModel), out var window))
                {
                    window.WindowState = originalMainWindowState;
                }
            });
        }

        /// <summary>
        /// The viewer window is hidden and the receiver-stop event is sent before the native
        /// unview. An ApplicationException from the native calls, which the log text ties to a
        /// repeated UnView, is logged and not rethrown.
        /// </summary>
        void StopViewing()
        {
            WindowManager.Instance.HideWindow(typeof(ScreenClientViewModel));
            RenveDex.Managers.EventManager.Instance.Send(new Events.StopScreenSessionReceiverEvent { Sender = "Roster" });

            try
            {
                ScreenClientViewModel scvm = Scvm;
                if (scvm != null)
                {
                    scvm.ResetScreenShareImage();
                }
                if (screenClient != null)
                    screenClient.UnView();         
            }
            catch (ApplicationException e)
            {
                LogManager.Instance.LogError(string.Format("This error is thrown when we call unview twice: {0}", e.Message));
            }
        }

        /// <summary>
        /// Clearing IsViewingVideo first runs its setter, which may switch a visible client to
        /// receive-only before the service is stopped on the UI thread. Callers that are already
        /// closing the video window pass true, so the view flag is left alone.
        /// </summary>
        public void StopViewingVideo(bool videoWindowBeingClosed = false)
        {
            LogManager.Instance.LogInfo("Stopping viewing video.");

            IsViewingVideo = false;

            try
            {
                if (videoClient != null)
                {
                    UIRunner.Instance.Invoke(() =>
                    {
                        StopVideoClientService();
                    });
                }
            }
            catch (ApplicationException e)
            {
                LogManager.Instance.LogError(string.Format("This error is thrown if we call videoClient.Stop twice: {0}", e.Message));
            }

            if (!videoWindowBeingClosed)
                IsVideoViewVisible = false;
        }

        /// <summary>
        /// The fields are copied to locals so that both are checked and used as the same instances.
        /// IsPresenting is cleared first, so any active share is stopped before viewing begins. The
        /// image is reset before View so an old frame is not shown.
        /// </summary>
        void StartViewing()
        {
            var sc = screenClient;
            var scvm = this.scvm;

            if (sc != null && scvm != null)
            {
                var screenPan = PanAndZoomBorder.zoomborder;
                IsPresenting = false;

                ViewingEnabled = true;
                scvm.ResetScreenShareImage();
                scvm.SetProperties(this, false);
                sc.View();
                WindowManager.Instance.ShowWindow(typeof(ScreenClientViewModel), scvm, typeof(RosterViewModel));

                // The pan and zoom reset runs on the UI thread after the viewer window is shown,
                // so the new session starts unzoomed.
                if (screenPan != null)
                {
                    UIRunner.Instance.Invoke(() =>
                    {
                        screenPan.Reset();
                    });
                }

            }
            else
            {
                ShowScreenInitFailedDialog();
            }
        }

        /// <summary>
        /// Enumerates the devices on every call. Unlike CheckSelectedVideoCaptureDevice, it does
        /// not catch an exception from enumeration.
        /// </summary>
        public bool CameraExists()
        {
            return RenveDex.Video.VideoClient.GetVideoCaptureDevices().Count > 0;
        }

        /// <summary>
        /// The capture device has to be set before the client is created, which is why it comes
        /// ahead of IntializeVideoClient. The fields are then read into locals for the checks that
        /// follow.
        /// </summary>
        void StartViewingVideo(video_client_service_type_t video_client_service_type)
        {
            if (SelectedVideoCaptureDevice != null)
            {
                RenveDex.Video.VideoClient.SetCurrentVideoCaptureDeviceBeforeCreate(SelectedVideoCaptureDevice.Id);
            }

            IntializeVideoClient(video_client_service_type);

            var vc = videoClient;
            var vcvm = this.vcvm;
            var meeting = CurrentMeeting;

            if (vc != null && vcvm != null && meeting != null && meeting.Call != null)
            {
                if (vcvm.MyVideoImage != null)
                {
                    vcvm.MyVideoImage.Image = null;
                }

                vcvm.RenderSpinner();

                SetVideoVisible(meeting.Call);

                // Any participant count other than 2 marks a group call. For example, 2 gives
                // false, 3 gives true and 1 gives true. A null list gives false.
                vcvm.IsGroupCall = meeting.Call.Participations != null && meeting.Call.Participations.Count != 2;

                // The client is started only after the spinner and the visible-video setup, so the
                // view already shows a loading state when frames begin to arrive.
                vc.Start();                                         
            }
            else
            {
                ShowVideoInitFailedDialog();
            }           
        }

        /// <summary>
        /// The presenter controls are closed even when there is no screen client to unshare.
        /// </summary>
        public void StopPresenting()
        {
            if (screenClient != null)
            {
                LogManager.Instance.LogInfo("RosterViewModel:: trying to unshare screen");
                screenClient.Unshare();
            }


            WindowManager.Instance.CloseWindow(typeof(PresenterControlsViewModel));
        }

        /// <summary>
        /// A zero handle means no source was picked, so sharing is not attempted and false is
        /// returned, which makes the IsPresenting setter store false.
        /// </summary>
        bool StartPresenting()
        {
            var canStart = true;
            if (shareSource != IntPtr.Zero)
            {
                Present(shareSource);
            }
            else
            {
                canStart = false;
            }

            return canStart;
        }

        /// <summary>
        /// Viewing is turned off first, which runs StopViewing, so this side is not viewing and
        /// sharing at the same time.
        /// </summary>
        void Present(IntPtr source)
        {
            IsViewing = false;
            screenClient.Share(source);
        }

        /// <summary>
        /// Both Visibility properties store and notify under their own locks.
        /// </summary>
        public Visibility IsJoinableMeetingsMode
        {
            get { return isJoinableMeetingMode; }
            set { SetValueAndRaiseEvent(ref isJoinableMeetingMode, value, () => IsJoinableMeetingsMode, isJoinableLock); }
        }
        public Visibility IsEmptyMode
        {
            get { return isEmptyMode; }
            set { SetValueAndRaiseEvent(ref isEmptyMode, value, () => IsEmptyMode, isEmptyLock); }
        }

        /// <summary>
        /// A plain holder with no change notification, read by the event-mode checks in
        /// IsViewingVideo.
        /// </summary>
        CallParticipation CurrentParticipant
        {
            get { return _currentParticipant; }
            set { _currentParticipant = value; }
        }

        /// <summary>
        /// Each participant list is replaced as a whole, never changed in place, and is stored
        /// under its own lock before listeners are told. Bindings therefore see a new list
        /// reference each time.
        /// </summary>
        public List<CallParticipationViewModel> PresentParticipants
        {
            get { return _presentParticipants; }
            set { SetValueAndRaiseEvent(ref _presentParticipants, value, () => PresentParticipants, presentPartsLock); }
        }
        public bool IsPresentCallersWithAudioGreaterThanZero
        {
            get { return isPresentCallersWithAudioGreaterThanZero; }
            set { SetValueAndRaiseEvent(ref isPresentCallersWithAudioGreaterThanZero, value, () => IsPresentCallersWithAudioGreaterThanZero); }
        }
        public List<CallParticipation> InvitedCallParticipations
        {
            get { return invitedCallParticipations; }
            set { SetValueAndRaiseEvent(ref invitedCallParticipations, value, () => InvitedCallParticipations, invitedPartsLock); }
        }
        public List<CallParticipation> HungupCallParticipations
        {
            get { return hungupCallParticipations; }
            set { SetValueAndRaiseEvent(ref hungupCallParticipations, value, () => HungupCallParticipations, hungupPartsLock); }
        }
        public List<CallParticipation> DroppedCallParticipations
        {
            get { return droppedCallParticipations; }
            set { SetValueAndRaiseEvent(ref droppedCallParticipations, value, () => DroppedCallParticipations, droppedPartsLock); }
        }
        public List<CallParticipation> RunningLateCallParticipations
        {
            get { return runningLateCallParticipations; }
            set { SetValueAndRaiseEvent(ref runningLateCallParticipations, value, () => RunningLateCallParticipations, runningLatePartsLock); }
        }
        public List<CallParticipation> CheckedinCallParticipations
        {
            get { return checkedinCallParticipations; }
            set { SetValueAndRaiseEvent(ref checkedinCallParticipations, value, () => CheckedinCallParticipations, checkedinPartsLock); }
        }
        public List<CallParticipation> DeclinedCallParticipations
        {
            get { return declinedCallParticipations; }
            set { SetValueAndRaiseEvent(ref declinedCallParticipations, value, () => DeclinedCallParticipations, declinedPartsLock); }
        }
        public List<CallParticipation> InactiveCallParticipations
        {
            get { return inactiveCallParticipations; }
            set { SetValueAndRaiseEvent(ref inactiveCallParticipations, value, () => InactiveCallParticipations, inactivePartsLock); }
        }

        /// <summary>
        /// The count properties notify on set but take no lock, unlike the lists they summarize.
        /// </summary>
        public int PresentInactiveCount
        {
            get { return _presentInactiveCount; }
            set { SetValueAndRaiseEvent(ref _presentInactiveCount, value, () => PresentInactiveCount); }
        }
        public int InvitedCount
        {
            get { return _invitedCount; }
            set { SetValueAndRaiseEvent(ref _invitedCount, value, () => InvitedCount); }
        }
        public int RunningLateCount
        {
            get { return _runningLateCount; }
            set { SetValueAndRaiseEvent(ref _runningLateCount, value, () => RunningLateCount); }
        }
        public int DroppedCount
        {
            get { return _droppedCount; }
            set { SetValueAndRaiseEvent(ref _droppedCount, value, () => DroppedCount); }
        }
        public int LeftCount
        {
            get { return _leftCount; }
            set { SetValueAndRaiseEvent(ref _leftCount, value, () => LeftCount); }
        }
        public int DeclinedCount
        {
            get { return _declinedCount; }
            set { SetValueAndRaiseEvent(ref _declinedCount, value, () => DeclinedCount); }
        }

        /// <summary>
        /// Two audio device types are used side by side: AudioDevice and AudioSingleton.AudioDevice
        /// each have their own selection and input list.
        /// </summary>
        public AudioDevice SelectedInputAudioDevice
        {
            get { return selectedInputAudioDevice; }
            set { SetValueAndRaiseEvent(ref selectedInputAudioDevice, value, () => SelectedInputAudioDevice); }
        }

        /// <summary>
        /// Read-only property. The collection is changed in place, so its own change events update
        /// bindings.
        /// </summary>
        public ObservableCollection<AudioDevice> InputAudioDevices
        {
            get { return inputAudioDevices; }
        }

        public AudioSingleton.AudioDevice SelectedInputAudioDeviceSingleton
        {
            get { return selectedInputAudioDeviceSingleton; }
            set { SetValueAndRaiseEvent(ref selectedInputAudioDeviceSingleton, value, () => SelectedInputAudioDeviceSingleton); }
        }

        public ObservableCollection<AudioSingleton.AudioDevice> InputAudioDevicesSingleton
        {
            get { return inputAudioDevicesSingleton; }
        }

        public AudioDevice SelectedOutputAudioDevice
        {
            get { return selectedOutputAudioDevice; }
            set { SetValueAndRaiseEvent(ref selectedOutputAudioDevice, value, () => SelectedOutputAudioDevice); }
        }
    }
}
