/*
 * Manages the roster window's device selection, event wiring and in-call commands. Audio device
 * ids chosen through SelectDeviceCommand are kept in inputDeviceId and outputDeviceId. The
 * InputDeviceId and OutputDeviceId properties hand these ids on only while a matching device is
 * still listed, and SetDevices then applies them to whichever audio client the singleton feature
 * flag selects. Video capture selection follows the same pattern: it is applied to the video
 * client and persisted to the app settings. RegisterEvents connects application-wide events to
 * handlers here, and the remaining commands drive mute, meeting exit, presenter removal, dial-in
 * and chat-sidebar behaviour.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;

using RenveDex.Managers;
using RenveDex.Controls;
using RenveDex.Video;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Audio;
namespace RenveDex.ViewModels
{
    public partial class RosterViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Returns the first device that is both the system default and an output device, as
        /// reported by the singleton audio client, or null when none matches (for example after the
        /// last output device is unplugged).
        /// </summary>
        private AudioSingleton.AudioDevice GetSystemDefaultOutputDeviceSingleton()
        {
            return AudioSingleton.AudioClient.Instance.GetAudioDevices().Where(x => x.IsSystemDefaultDevice && x.IsOutputDevice).FirstOrDefault();
        }

        /// <summary>
        /// Validates the stored input id against the live device list of the active audio client
        /// and returns it only if a device with that exact Id is currently present. A null return,
        /// for instance after the chosen microphone is unplugged, makes SetDevicesOriginal and
        /// SetDevicesSingleton switch the selection back to the "same as system" entry.
        /// </summary>
        private string InputDeviceId
        {
            get
            {
                // The feature flag picks the client on every read, so a flag change between calls
                // switches which device list is consulted.
                if (FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
                {
                    if (AudioSingleton.AudioClient.Instance.GetAudioDevices().Where(x => x.Id == inputDeviceId).FirstOrDefault() != null)
                    {
                        return inputDeviceId;
                    }
                    return null;
                }
                else
                {
                    // The non-singleton client may not exist yet, and its device list may also be
                    // null; either case counts as "device not found" rather than throwing.
                    if (AudioClient.StaticAudioClient == null)
                    {
                        return null;
                    }

                    var audioDevices = AudioClient.StaticAudioClient.GetAudioDevices();

                    if (audioDevices == null)
                    {
                        return null;
                    }

                    if (audioDevices.Where(x => x.Id == inputDeviceId).FirstOrDefault() != null)
                    {
                        return inputDeviceId;
                    }

                    return null;
                }
            }
        }
        /// <summary>
        /// Mirrors InputDeviceId for the output side: the stored outputDeviceId comes back only
        /// when the current device list still contains a device with that Id, otherwise null.
        /// </summary>
        private string OutputDeviceId
        {
            get
            {
                if (FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
                {
                    if (AudioSingleton.AudioClient.Instance.GetAudioDevices().Where(x => x.Id == outputDeviceId).FirstOrDefault() != null)
                    {
                        return outputDeviceId;
                    }
                    return null;
                }
                else
                {
                    if (AudioClient.StaticAudioClient == null)
                    {
                        return null;
                    }

                    var audioDevices = AudioClient.StaticAudioClient.GetAudioDevices();

                    if (audioDevices == null)
                    {
                        return null;
                    }

                    if (audioDevices.Where(x => x.Id == outputDeviceId).FirstOrDefault() != null)
                    {
                        return outputDeviceId;
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Each read of this property builds a new command whose parameter type depends on the
        /// feature flag at that moment. The singleton branch expects AudioSingleton.AudioDevice and
        /// the other branch expects AudioDevice, so the bound parameter must match the flag's
        /// current setting.
        /// </summary>
        public ICommand SelectDeviceCommand
        {
            get
            {
                if (FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
                {
                    return new DelegateCommandWithParam<AudioSingleton.AudioDevice>(delegate (AudioSingleton.AudioDevice device)
                    {

                        // A null parameter is ignored completely; SetDevices is not called in that
                        // case.
                        if (device == null)
                        {
                            return;
                        }

                        if (device.IsInputDevice)
                        {
                            // Re-selecting the device already shown as selected skips storing and
                            // saving, but execution still reaches SetDevices at the end, so the
                            // client is re-applied anyway.
                            if (!device.Equals(SelectedInputAudioDeviceSingleton))
                            {
                                this.SelectedInputAudioDeviceSingleton = device;

                                // Per the existing comment, Id "1" stands for the system-device
                                // entry. It is not stored as-is; it is resolved to the real Id of
                                // the current system default input device, so the audio client
                                // receives a concrete device id.
                                if (device.Id == "1")
                                { // system device
                                    var systemDevice =
                                    GetSystemDefaultInputDeviceSingleton();
                                    // If no system default input exists, the method returns here.
                                    // By then the selection property has already changed, but the
                                    // stored id, the saved setting and the audio client are all
                                    // left as they were.
                                    if (systemDevice == null)
                                    {
                                        LogManager.Instance.LogError(
                                            "This is an edge case where we have unplugged the last input device and we are here before the callback.");
                                        return;

                                    }

                                    inputDeviceId = systemDevice.Id;
                                }
                                else
                                {
                                    inputDeviceId = device.Id;
                                }

                                // The device object itself is saved rather than the resolved id,
                                // so for the system entry the saved value is the "1" entry, not
                                // the concrete device.
                                SaveSelectedInputDevice(device);
                            }
                        }
                        else if (device.IsOutputDevice)
                        {
                            if (!device.Equals(SelectedOutputAudioDeviceSingleton))
                            {
                                this.SelectedOutputAudioDeviceSingleton = device;

                                // Same resolution as the input branch: Id "1" is replaced by the
                                // current system default output device's Id before it is stored.
                                if (device.Id == "1")
                                { // system device
                                    var systemDevice = GetSystemDefaultOutputDeviceSingleton();
                                    if (systemDevice == null)
                                    {
                                        LogManager.Instance.LogError(
                                            "This is an edge case where we have unplugged the last output device and we are here before the callback.");
                                        return;
                                    }

                                    outputDeviceId = systemDevice.Id;
                                }
                                else
                                {
                                    outputDeviceId = device.Id;
                                }

                                SaveSelectedOutputDevice(device);

                            }
                        }

                        // Runs for every non-null device that is neither a new input nor a new
                        // output that hit the early return, including a device flagged as neither
                        // input nor output.
                        SetDevices();
                    });
                }
                
                // Non-singleton path: identical logic to the block above, but it uses the
                // AudioDevice type, the non-singleton selection properties and the non-singleton
                // default-device lookups.
                return new DelegateCommandWithParam<AudioDevice>(delegate (AudioDevice device)
                {

                    if (device == null)
                    {
                        return;
                    }
                    
                    if (device.IsInputDevice)
                    {
                        if (!device.Equals(SelectedInputAudioDevice))
                        {
                            this.SelectedInputAudioDevice = device;

                            if (device.Id == "1")
                            { // system device
                                var systemDevice = GetSystemDefaultInputDevice();
                                if (systemDevice == null)
                                {
                                    LogManager.Instance.LogError(
                                        "This is an edge case where we have unplugged the last input device and we are here before the callback.");
                                    return;

                                }

                                inputDeviceId = systemDevice.Id;
                            }
                            else
                            {
                                inputDeviceId = device.Id;
                            }

                            SaveSelectedInputDevice(device);
                        }
                    }
                    else if (device.IsOutputDevice)
                    {
                        if (!device.Equals(SelectedOutputAudioDevice))
                        {
                            this.SelectedOutputAudioDevice = device;

                            if (device.Id == "1")
                            { // system device
                                var systemDevice = GetSystemDefaultOutputDevice();
                                if (systemDevice == null)
                                {
                                    LogManager.Instance.LogError(
                                        "This is an edge case where we have unplugged the last output device and we are here before the callback.");
                                    return;
                                }

                                outputDeviceId = systemDevice.Id;
                            }
                            else
                            {
                                outputDeviceId = device.Id;
                            }

                            SaveSelectedOutputDevice(device);

                        }
                    }

                    // Applies the current validated ids to the static audio client, or resets the
                    // selection to "same as system" when an id is no longer valid.
                    SetDevices();

                });
            }
        }
        /// <summary>
        /// Routes to the audio client chosen by the feature flag; the two paths differ only in the
        /// client and the selection fields they touch.
        /// </summary>
        private void SetDevices()
        {
            if (FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
            {
                SetDevicesSingleton();
                return;
            }
            SetDevicesOriginal();
        }

        /// <summary>
        /// Does nothing when no static audio client exists, so the selection is not reset in that
        /// case either.
        /// </summary>
        private void SetDevicesOriginal()
        {
            if (AudioClient.StaticAudioClient == null)
            {
                return;
            }

            // The validated properties are read, not the raw fields, so an id whose device has
            // disappeared is passed as null.
            AudioClient.StaticAudioClient.SetDevices(InputDeviceId, OutputDeviceId);

            // InputDeviceId is evaluated again after SetDevices; an empty or null result reselects
            // the inputSameAsSystem entry so the UI matches what the client was given.
            if (string.IsNullOrEmpty(InputDeviceId))
            {
                SelectedInputAudioDevice = inputSameAsSystem;
            }
            if (string.IsNullOrEmpty(OutputDeviceId))
            {
                SelectedOutputAudioDevice = outputSameAsSystem;
            }
        }

        /// <summary>
        /// Same as SetDevicesOriginal but for the singleton client, which is accessed through
        /// Instance with no null check.
        /// </summary>
        private void SetDevicesSingleton()
        {
            AudioSingleton.AudioClient.Instance.SetDevices(InputDeviceId, OutputDeviceId);

            if (string.IsNullOrEmpty(InputDeviceId))
            {
                SelectedInputAudioDeviceSingleton = inputSameAsSystemSingleton;
            }
            if (string.IsNullOrEmpty(OutputDeviceId))
            {
                SelectedOutputAudioDeviceSingleton = outputSameAsSystemSingleton;
            }
        }

        public VideoCaptureDevice SelectedVideoCaptureDevice
        {
            get { return selectedVideoCaptureDevice; }
            // Raises the property-change notification through SetValueAndRaiseEvent; the selection
            // is only stored here, not applied to the video client (SetVideoCaptureDevice does
            // that).
            set { SetValueAndRaiseEvent(ref selectedVideoCaptureDevice, value, () => SelectedVideoCaptureDevice); }
        }
        public ObservableCollection<VideoCaptureDevice> VideoCaptureDevices
        {
            get
            {
                return videoCaptureDevices;
            }
        }
        /// <summary>
        /// Rebuilds the device collection from the video client's current list, so bound views see
        /// a Clear followed by one Add per device.
        /// </summary>
        public void InitVideoDevices()
        {
            VideoCaptureDevices.Clear();

            var devices = RenveDex.Video.VideoClient.GetVideoCaptureDevices();
            foreach (var device in devices)
            {
                VideoCaptureDevices.Add(device);
            }

            // An existing selection is kept even if it is no longer in the refreshed list. A
            // default is taken from the video client only when nothing is selected and at least
            // one device was found.
            if (SelectedVideoCaptureDevice == null && VideoCaptureDevices.Any())
            {
                SelectedVideoCaptureDevice = RenveDex.Video.VideoClient.GetCurrentVideoCaptureDevice();
            }
        }
        public ICommand SelectVideoCaptureDeviceCommand
        {
            get
            {
                // A new command is created on each read. It ignores null and the device already
                // selected, so re-choosing the current camera neither re-applies nor re-saves it.
                return new DelegateCommandWithParam<VideoCaptureDevice>(delegate (VideoCaptureDevice device)
                {
                    if (device != null && !device.Equals(SelectedVideoCaptureDevice))
                    {
                        this.SelectedVideoCaptureDevice = device;

                        SetVideoCaptureDevice();

                    }
                });
            }
        }

        /// <summary>
        /// Applies the selected camera to the video client when one exists and persists its Id as
        /// DefaultVideoCaptureDevice. The setting is saved even when VideoClient is null, so the
        /// choice still takes effect on a later start.
        /// </summary>
        private void SetVideoCaptureDevice()
        {
            if (SelectedVideoCaptureDevice != null)
            {
                string id = SelectedVideoCaptureDevice.Id;

                if (VideoClient != null)
                {
                    SetCurrentVideoCaptureDevice(id);
                }

                ConfigManager.AppSettings.DefaultVideoCaptureDevice = id;
                ConfigManager.Save();
            }
        }
        /// <summary>
        /// Subscribes this view model to application events through EventManager; each handler
        /// below runs on whatever the event manager delivers.
        /// </summary>
        private void RegisterEvents()
        {
            // The web-view recreation event is subscribed only in hybrid mode, so outside hybrid
            // mode that event has no effect here.
            if (UserManager.Instance.IsHybridMode)
            {
                EventManager.Instance.Register<ReCreateMeetingWebViewEvent>(this, delegate (ReCreateMeetingWebViewEvent arg) { HandleRecreateMeetingWebViewEvent(arg); });
            }
            EventManager.Instance.Register<NetworkIsPoorEvent>(this, delegate (NetworkIsPoorEvent arg) { HandleAudioDownIsPoorEvent(arg); });
            EventManager.Instance.Register<EndCallEvent>(this, delegate (EndCallEvent arg) { HandleEndCallEvent(arg); });
            EventManager.Instance.Register<LeaveCallEvent>(this, delegate (LeaveCallEvent arg) { LeaveMeeting(); });
            EventManager.Instance.Register<StopScreenSessionReceiverEvent>(this, delegate (StopScreenSessionReceiverEvent arg) 
            {
                // Presentation stops signalled by this roster itself (Sender "Roster") are
                // skipped; any other sender clears IsPresenting.
                if(!"Roster".Equals(arg.Sender))
                    IsPresenting = false; 
            });
            EventManager.Instance.Register<ApplicationDeactivatedEvent>(this, delegate (ApplicationDeactivatedEvent e) { ApplicationDeactivated(e); });
            EventManager.Instance.Register<SetMuteToCurrentUserEvent>(this, delegate (SetMuteToCurrentUserEvent arg) { IsCurrentUserMuted = arg.IsCurrentUserMuted; });
            // Both branches run the same check. A device whose Id already matches the selection
            // causes no work, which also keeps SetVideoCaptureDevice from saving the config again
            // for an unchanged camera.
            EventManager.Instance.Register<VideoDeviceSetEvent>(this, delegate (VideoDeviceSetEvent arg) 
            { 
                // A null current selection is accepted whether the singleton flag is on or off.
                if (FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
                {

                    if (selectedVideoCaptureDevice == null || selectedVideoCaptureDevice.Id != arg.VideoDevice.Id)
                    {
                        // Writes the backing field directly rather than the property, so no
                        // SelectedVideoCaptureDevice change notification is raised from this
                        // handler.
                        selectedVideoCaptureDevice = arg.VideoDevice;

                        SetVideoCaptureDevice();
                    }
                }
                else if (selectedVideoCaptureDevice == null || selectedVideoCaptureDevice.Id != arg.VideoDevice.Id)
                {
                    selectedVideoCaptureDevice = arg.VideoDevice;

                    SetVideoCaptureDevice();
                }
            });
            // Only re-raises the change notification so bindings re-read UnreadMessageCount; the
            // stored count is not modified.
            EventManager.Instance.Register<RefreshEvmevoTitleEvent>(this, delegate (RefreshEvmevoTitleEvent arg)
            {
                RaisePropertyChanged(() => this.UnreadMessageCount);
            });
            EventManager.Instance.Register<ShowMessageInAppWindowEvent>(this, delegate (ShowMessageInAppWindowEvent arg)
            {
                var chatMessage = arg.Message as ChatRoomMessage;
                // Only chat-room messages for the meeting room currently open are acted on; any
                // other message type or room is dropped.
                if (chatMessage == null || chatMessage.RoomId != CurrentMeetingRoomID)
                {
                    return;
                }

                if (this.IsAnonymous)
                {
                    // When an anonymous user is within a business meeting then its a multi person meeting.
                    WindowManager.Instance.ShowWindow(typeof(JoinByPinViewModel));

                }
                else
                {
                    WindowManager.Instance.ShowWindow(typeof(RosterViewModel));
                }

                // After the window is shown, the unread-messages command expands the attendees
                // sidebar if it is collapsed.
                ViewUnreadChatMessagesCommand.Execute(null);
            });
            EventManager.Instance.Register<NetworkDiagnosticEvent>(this, delegate (NetworkDiagnosticEvent arg)
            {
                NetworkDiagnosticHelper.ShowNetworkDiagnosticDialog();
            });
        }
        /// <summary>
        /// The setter raises a change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public int UnreadMessageCount
        {
            get { return _unreadMessageCount; }
            set
            {
                _unreadMessageCount = value;
                RaisePropertyChanged(() => this.UnreadMessageCount);
            }
        }
        /// <summary>
        /// Shows a poor-network dialog whose content depends on whether video is on, at most twice
        /// per mode. Each mode has its own counter and its own "dialog is up" flag, so events
        /// arriving while a dialog is open are dropped. Example with video on: the first event
        /// shows the dialog and the counter becomes 1; further events are ignored until it closes;
        /// the next event shows it again (counter 2); every later event with video on is ignored.
        /// </summary>
        object HandleAudioDownIsPoorEvent(NetworkIsPoorEvent arg)
        {
            LogManager.Instance.LogInfo(String.Format("Received NetworkIsPoorEvent"));

            if (IsViewingVideo &&
                !networkIsPoorDialogIsUp &&
                networkIsPoorDialogShown < 2)
            {
                networkIsPoorDialogIsUp = true;
                networkIsPoorDialogShown++;

                DialogHelper.Instance.ShowDialogEx(
                    this,
                    Properties.Resources.RosterViewModel_HandleAudioDownIsPoorEvent_Poor_Internet_Connection,
                    Properties.Resources.RosterViewModel_HandleAudioDownIsPoorEvent_Poor_Internet_Connection,
                    Properties.Resources.RosterViewModel_HandleAudioDownIsPoorEvent_Your_Internet_connection_does_not_appear_to_be_strong_enough_for_both_audio_and_video_at_this_time__Turn_off_video_to_ensure_the_best_audio_quality_,
                    new string[] {
                                Properties.Resources.RosterViewModel_HandleAudioDownIsPoorEvent_Turn_Off_Video,
                                Properties.Resources.RosterViewModel_HandleAudioDownIsPoorEvent_Ignore },
                    DialogHelper.InfoIcon,
                    delegate (int result)
                    {
                        networkIsPoorDialogIsUp = false;
                        // Result 0 is treated as the first button, "Turn Off Video"; any other
                        // result just clears the open flag.
                        if (result == 0)
                        {
                            IsViewingVideo = false;
                            IsVideoViewVisible = false;
                        }
                    }, null, 1);
            }
            else if (!IsViewingVideo &&
                !networkIsPoorWithoutVideoDialogIsUp &&
                networkIsPoorDialogShownWithoutVideo < 2)
            {
                networkIsPoorWithoutVideoDialogIsUp = true;
                networkIsPoorDialogShownWithoutVideo++;
                DialogHelper.Instance.ShowDialogEx(
                    this,
                    Properties.Resources.RosterViewModel_HandleAudioDownIsPoorEvent_Poor_Internet_Connection,
                    Properties.Resources.RosterViewModel_HandleAudioDownIsPoorEvent_Poor_Internet_Connection,
                    Properties.Resources.RosterViewModel_HandleAudioDownIsPoorEvent_Your_Internet_connection_does_not_appear_to_be_strong_enough_for_Internet_audio_at_this_time__Would_you_like_to_dial_in_from_your_phone_instead_,
                    new string[] {
                                Properties.Resources.RosterViewModel_HandleAudioDownIsPoorEvent_Dial_In,
                                Properties.Resources.RosterViewModel_HandleAudioDownIsPoorEvent_Ignore },
                    DialogHelper.InfoIcon,
                    delegate (int result)
                    {
                        networkIsPoorWithoutVideoDialogIsUp = false;
                        // Result 0 is treated as the first button, "Dial In", which leaves the
                        // meeting and shows the dial-in details.
                        if (result == 0)
                        {
                            ShowJoinByDialin();
                        }
                    }, null, 1);
            }

            // Always returns null; the return value carries nothing.
            return null;
        }
        /// <summary>
        /// Rebuilds the hosted meeting web view: it hides the view, marks the hosted chat as not
        /// ready, removes the browser by HostedBrowserID, then shows the view again. The
        /// false-then-true order of ShowHostedMeetingView gives bindings an actual change so the
        /// view is created anew.
        /// </summary>
        void HandleRecreateMeetingWebViewEvent(ReCreateMeetingWebViewEvent arg)
        {
            LogManager.Instance.LogInfo("RosterViewModel:: start to recreate meeting web view");
            ShowHostedMeetingView = false;
            IsHostedChatReady = false;
            JSInjectionHelper.RemoveBrowser(HostedBrowserID);
            ShowHostedMeetingView = true;
            LogManager.Instance.LogInfo("RosterViewModel:: successfully show meeting web view");
        }
        void ShowJoinByDialin()
        {
            // The meeting and user are captured before LeaveMeeting, so the dial-in number and
            // passcode come from the meeting that is being left, whatever LeaveMeeting does to
            // these properties.
            var tempM = CurrentMeeting;
            var currentUser = CurrentUser;
            LeaveMeeting();

            // With no current meeting the user is still taken out of the meeting, but no dial-in
            // dialog appears.
            if (tempM != null)
            {
                string dialin = tempM.GetDialInForProfile(currentUser);
                string pin = tempM.GetPasscodeForProfile(currentUser);
                DialogHelper.Instance.ShowDialogEx(
                    this,
                    Properties.Resources.RosterViewModel_HandleAudioDownIsPoorEvent_Dial_In,
                    string.Format(Properties.Resources.RosterViewModel_ShowJoinByDialin_, dialin, MeetingPinHelper.GetFormattedPIN(pin)),
                    "",
                    new string[] { 
                        Properties.Resources.RosterViewModel_ShowJoinByDialin_Close
                    },
                    DialogHelper.InfoIcon,
                    res =>
                    {
                        if(res==0)
                        {
                            LogManager.Instance.LogInfo("Poor Connection, Join by dial-in. Dialin info  and passcode to user ", currentUser.Id);
                        }

                    });
            }
        }

        /// <summary>
        /// Window deactivation is routed to the same handler as ApplicationDeactivatedEvent,
        /// passing null because the handler does not read its argument.
        /// </summary>
        public ICommand WindowDeactivatedCommand
        {
            get
            {
                return new DelegateCommand(() => ApplicationDeactivated(null));
            }
        }

        public ICommand WindowActivatedCommand
        {
            get
            {
                return new DelegateCommand(delegate ()
                {
                    // Activating the window while the sidebar is open counts as having seen the
                    // chat, so the room's unread counter is reset to zero.
                    if (IsAttendeesSidebarExpanded && CurrentMeetingRoom != null)
                    {
                        CurrentMeetingRoom.UnreadMessageCount = 0;
                    }
                });
            }
        }

        public ICommand WindowInitializedCommand
        {
            get
            {
                return new DelegateCommand(delegate ()
                {
                    // For large calls a notification is shown. Organizer or admin status is passed
                    // only when the current participant is a RosterParticipation; otherwise false
                    // is passed.
                    if (this.IsLargeCall)
                    {
                        var participation = CurrentParticipant as RosterParticipation;
                        MeetingHelper.ShowLargeCallNotification(this, participation != null ? participation.IsOrganizer || participation.IsAdmin : false);
                    }
                });
            }
        }

        public ICommand ViewUnreadChatMessagesCommand
        {
            get
            {
                return new DelegateCommand(delegate ()
                {
                    if (!IsAttendeesSidebarExpanded)
                    {
                        IsAttendeesSidebarExpanded = true;
                    }
                });
            }

        }

        /// <summary>
        /// Shows the muted banner at most once per mute. ToggleMuteCommand and MuteSelfCommand arm
        /// needShowSelfMutedBanner when muting, and this method disarms it first. The banner
        /// appears only if the user is still muted and a meeting exists, and it is posted to the UI
        /// thread through BeginInvoke.
        /// </summary>
        private void ApplicationDeactivated(ApplicationDeactivatedEvent e)
        {
            if(needShowSelfMutedBanner)
            {
                needShowSelfMutedBanner = false;
                if (this.IsCurrentUserMuted)
                {
                    // The meeting is captured into a local before the deferred UI call, so the
                    // banner uses the meeting current at deactivation time.
                    var tempMeeting = CurrentMeeting;
                    if (tempMeeting != null)
                    {
                        UIRunner.Instance.BeginInvoke(new System.Action(() => 
                        {
                            WindowManager.Instance.LaunchNewMutedBanner(tempMeeting.Summary, 
                                Properties.Resources.RosterViewModel_ApplicationDeactivated_Muted, true);
                        }));
                    }
                }
            }
        }
        void HandleEndCallEvent(EndCallEvent arg)
        {
            LeaveMeeting();
        }
        public ICommand EndCall
        {
            get
            {
                return new DelegateCommandWithParam(EndMeeting, CanExecute);
            }
        }
        public ICommand WindowClosing
        {
            get
            {
                return new DelegateCommand(CleanupAndRemove, CanExecute);
            }
        }
        /// <summary>
        /// Window close does not always end the call. While presenting, the roster is only hidden.
        /// Otherwise, multiperson or scheduled meetings are left, while any other meeting is ended
        /// through EndMeeting. Without a current meeting nothing happens.
        /// </summary>
        private void CleanupAndRemove()
        {
            var tempM = CurrentMeeting;
            if (isPresenting)
            {
                IsRosterVisible = false;
            }
            else
            {
                if (tempM != null)
                {
                    if (tempM.IsMultipersonOrScheduled)
                    {
                        LeaveMeeting();
                    }
                    else
                    {
                        EndMeeting(null);
                    }
                }
            }
        }
        public ICommand SendDialIn
        {
            get
            {
                return new DelegateCommandWithParam(GetDialIn, CanExecute);
            }
        }

        public ICommand RemoveFromPresenters
        {
            get
            {
                return new DelegateCommandWithParam(OnRemoveFromPresenters, null);
            }
        }

        /// <summary>
        /// Asks the server to remove one participant from the presenters, sending a list that holds
        /// just that participant's Id. Parameters that are not a CallParticipation, or the lack of
        /// a current meeting, are ignored; the outcome is only logged.
        /// </summary>
        private void OnRemoveFromPresenters(object obj)
        {
            if (CurrentMeeting != null)
            {
                CallParticipation participant = obj as CallParticipation;
                if (participant != null)
                {
                    List<string> participations = new List<string>();
                    participations.Add(participant.Id);
                    EvmevoRepository<CallRemoveSpeakers>.Instance.Create(new CallRemoveSpeakers
                    {
                        Call = this.CurrentMeeting.Call,
                        ParticipationIds = participations
                    }, delegate (CallRemoveSpeakers ok)
                    {
                        LogManager.Instance.LogInfo("Successfully removing speakers...");
                    }, delegate (IEvmevoRepositoryError err)
                    {
                        LogManager.Instance.LogError("Error removing speakers...");
                    });
                }
            }
        }

        public ICommand SendDialInToNotPresent
        {
            get
            {
                return new DelegateCommand(OnSendDialInToNotPresent, CanExecute);
            }
        }

        /// <summary>
        /// Sends dial-in information to each participation whose status is anything other than
        /// present, one SendDialInInfo call per participant.
        /// </summary>
        private void OnSendDialInToNotPresent()
        {
            var tempM = CurrentMeeting;
            if (tempM != null)
            {
                foreach (var p in tempM.Call.Participations.Where(x => x.Status != CallParticipationStatus.present))
                {
                    SendDialInInfo(p.Profile);
                }
            }
        }

        public ICommand SendMessage
        {
            get
            {
                return new DelegateCommandWithParam(SendMess, CanExecute);
            }
        }
        public ICommand RemoveParticipant
        {
            get
            {
                return new DelegateCommandWithParam(RemoveParticipantInternal, CanExecute);
            }
        }
        /// <summary>
        /// Checks a command restriction. PresentingOnly passes only while presenting, and
        /// ControlExcluded passes only when not controlling; any other enum value falls through and
        /// fails.
        /// </summary>
        private bool HasPassedRestrictions(CommandRestriction restriction)
        {
            bool passes = false;
            switch (restriction)
            {
                case CommandRestriction.PresentingOnly:
                    passes = isPresenting;
                    break;
                case CommandRestriction.ControlExcluded:
                    passes = !IsControlling;
                    break;
            }

            return passes;
        }

        /// <summary>
        /// Unlike the other commands here, this one is created once and cached in
        /// _toggleMuteCommand, so every binding shares the same instance.
        /// </summary>
        public ICommand ToggleMuteCommand
        {
            get
            {
                if (_toggleMuteCommand == null)
                {
                    _toggleMuteCommand = new DelegateCommandWithParam<CommandRestriction?>(
                    delegate (CommandRestriction? restriction)
                    {
                        // A null restriction means no check; a supplied restriction that fails
                        // stops the toggle without changing mute state.
                        if (restriction.HasValue && !HasPassedRestrictions(restriction.Value))
                        {
                            return;
                        }

                        IsCurrentUserMuted = !this.isCurrentUserMuted;

                        // Muting arms the one-shot banner shown on deactivation; unmuting disarms
                        // it and closes any banner already on screen.
                        if (this.isCurrentUserMuted)
                        {
                            this.needShowSelfMutedBanner = true;
                        }
                        else
                        {
                            this.needShowSelfMutedBanner = false;
                            WindowManager.Instance.CloseMutedBanner();
                        }
                    });
                }

                return _toggleMuteCommand;
            }
        }

        /// <summary>
        /// Performs the same mute/unmute and banner handling as ToggleMuteCommand, without
        /// restrictions, and also unchecks the mute menu first.
        /// </summary>
        public ICommand MuteSelfCommand
        {
            get
            {
                return new DelegateCommand(delegate ()
                {
                    IsMuteMenuChecked = false;
                    if (IsCurrentUserMuted)
                    {
                        // we unmute our own microphone
                        IsCurrentUserMuted = false;
                        this.needShowSelfMutedBanner = false;
                        WindowManager.Instance.CloseMutedBanner();

                    }
                    else
                    {
                        // we mute our own microphone
                        IsCurrentUserMuted = true;
                        this.needShowSelfMutedBanner = true;
                    }
                });
            }
        }

        public ICommand MuteAllCommand
        {
            get
            {
                return new DelegateCommand(OnMuteAll);
            }
        }

        /// <summary>
        /// The mute menu is unchecked even when no mute is sent. The mute-all request is sent only
        /// when a meeting exists and CanExecuteRemoteMute allows it.
        /// </summary>
        private void OnMuteAll()
        {
            IsMuteMenuChecked = false;
            var tempM = CurrentMeeting;
            if (tempM != null)
            {
                if(!CanExecuteRemoteMute())
                {
                    return;
                }
                tempM.Call.SendMuteAll(null, null);
            }
        }

        public bool IsMuteAllOnJoinChecked
        {
            get { return _isMuteAllOnJoinChecked; }
            set
            {
                // Assignment goes through SetValueAndRaiseEvent with isMuteAllOnJoinCheckedLock,
                // so the field update and notification are guarded by that lock.
                SetValueAndRaiseEvent(ref _isMuteAllOnJoinChecked, value, () => this.IsMuteAllOnJoinChecked, isMuteAllOnJoinCheckedLock);
            }
        }

        /// <summary>
        /// Posts the check box's state for the current call, as the main window's
        /// MuteOthersOnAnswerCommand does; the box is not reverted on failure.
        /// </summary>
        public ICommand MuteAllOnJoinCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The check box value is read when the command runs, and nothing is posted
                    // when no meeting is current.
                    if (CurrentMeeting != null)
                        PostMuteOnJoin(IsMuteAllOnJoinChecked);
                });
            }
        }

        /// <summary>
        /// Enables or disables mute on join for the current meeting's call; a failure is logged and shown.
        /// </summary>
        internal void PostMuteOnJoin(bool enable)
        {
            // Precondition: CurrentMeeting must be non-null, because its Call is read directly;
            // MuteAllOnJoinCommand checks this before calling.
            if (enable)
            {
                var model = new EnableMuteOnJoin() { Call = CurrentMeeting.Call };
                // The success callback is empty, so a successful request changes no local state;
                // IsMuteAllOnJoinChecked keeps whatever value the UI gave it.
                EvmevoRepository<EnableMuteOnJoin>.Instance.Create(model, ok =>
                {
                    // do nothing
                }, err =>
                {
                    LogManager.Instance.LogError("Failed enable mute on join..." + err.Message);
                    err.ShowGeneralError();
                });
            }
            else
            {
                var model = new DisableMuteOnJoin() { Call = CurrentMeeting.Call };
                EvmevoRepository<DisableMuteOnJoin>.Instance.Create(model, ok =>
                {
                    // do nothing
                }, err =>
                {
                    LogManager.Instance.LogError("Failed disable mute on join..." + err.Message);
                    err.ShowGeneralError();
                });
            }
        }

        /// <summary>
        /// Each read creates a new command that runs OnAddCaller, with no can-execute check.
        /// </summary>
        public ICommand AddCallerCommand
        {
            get
            {
                return new DelegateCommand(OnAddCaller);
            }
        }

        /// <summary>
        /// Each read creates a new command that runs OnAddPresenters, with no can-execute check.
        /// </summary>
        public ICommand AddPresentersCommand
        {
            get
            {
                return new DelegateCommand(OnAddPresenters);
            }
        }
    }
}
