/*
 * Part of the roster view model that merges roster updates into the current call and runs the
 * call's audio session. DoRosterMagic applies a roster only when its revision is newer, hands it
 * to AssignCall and then recomputes the group-call flags. UpdateCallParticipation rebuilds the
 * call's participant list and reuses existing call participation objects, so their per-call state
 * survives each update. Audio start and stop pick either the singleton audio client or the
 * session-manager client by the same feature flag, and both wire in the same handler methods.
 * OnConnectionEvent turns audio connection events into paused or unpaused views, audio cues,
 * dialogs and leaving the meeting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Models;
using RenveDex.Helpers;
using RenveDex.Events;
using RenveDex.Audio;
using RenveDex.Controls;
using RenveDex.Notifications;

namespace RenveDex.ViewModels
{
    public partial class RosterViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Helper method to compare old and new roster
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="roster"></param>
        /// <returns></returns>
        private bool? IsAdminBefore(string profileId, Roster roster)
        {
            // Gives null when no participation in roster has this ProfileId; otherwise the admin
            // flag of the first match, so duplicate entries after the first are never looked at.
            return roster.Participations.FirstOrDefault(p => p.ProfileId == profileId)?.IsRosterParticipantAdmin;
        }

        /// <summary>
        /// Helper method to compare old and new roster
        /// </summary>
        /// <param name="adminList"></param>
        /// <param name="roster"></param>
        /// <returns></returns>
        private RosterParticipation NonAdminOldRoster(List<RosterParticipation> adminList, Roster roster)
        {
            // Holds the first entry of adminList that was not an admin in roster, or stays null
            // when the list is empty or every entry was already an admin.
            RosterParticipation adminDemote = null;

            // Example: adminList holds A and B, and roster has A flagged admin and no entry for B;
            // A is passed over, B gives null and B is returned.
            foreach (RosterParticipation newAdmin in adminList)
            {
                var admin = IsAdminBefore(newAdmin.ProfileId, roster);
                // Null means the profile is missing from roster, and it counts the same as having
                // been a non-admin.
                if (admin == null || admin == false)
                {
                    adminDemote = newAdmin;
                    break;
                }
            }

            return adminDemote;
        }

        /// <summary>
        /// Function that preserves the call participations while handling roster updates
        /// </summary>
        /// <param name="roster"></param>
        /// <param name="call"></param>
        private void UpdateCallParticipation(Roster roster, Call call)
        {
            // It's convenient just to swap out the call participation list on the call.
            List<CallParticipation> participations = new List<CallParticipation>();

            // Each roster participation yields exactly one entry in the new list, in roster order.
            // Call participations with no match in the roster are left out, because the whole list
            // is replaced at the end.
            foreach (RosterParticipation rp in roster.Participations)
            {
                // Update CanBeMessaged per participant
                System.Diagnostics.Debug.Assert(rp.CanBeMessaged != null);
                // The assert fires only in debug builds; in release builds a null CanBeMessaged is
                // read as false and logged that way.
                var canBeMessaged = rp.CanBeMessaged != null ? rp.CanBeMessaged.GetValueOrDefault() : false;
                LogManager.Instance.LogInfo($"UpdateCallParticipation, profile id = {rp.ProfileId}, CanBeMessaged={canBeMessaged}");

                // Profile should always be non null
                if (rp.Profile == null)
                {
                    // Builds a profile from the participation's own name, id and email, and takes
                    // both the registration state and the messaging flag from canBeMessaged.
                    var profile = new Profile()
                    {
                        DisplayName = rp.FullName,
                        FullName = rp.FullName,
                        IsRegistered = canBeMessaged,
                        CanBeMessaged = canBeMessaged,
                        Id = rp.ProfileId,
                        Email = rp.Email
                    };

                    rp.Profile = profile;
                }

                bool matched = false;
                // A match is decided by RosterParticipation.Equals against each call participation
                // in turn.
                foreach (var p in call.Participations)
                {
                    // look for an exist matching call participation and copy all the previous values.
                    if (rp.Equals(p))
                    {
                        // Only the fields assigned below are overwritten; every other value on the
                        // existing object is kept, and the same instance goes into the new list.
                        matched = true;

                        // copy over only the relevant info to preserve things like IsSpeaking
                        p.Muter = rp.Muter;
                        p.Status = rp.Status; // we want to keep the status valid for the reroute case
                        p.Pots = rp.Pots;
                        p.Vtc = rp.Vtc;
                        p.SharedScreenIndicator = rp.SharedScreenIndicator;
                        p.VideoIndicator = rp.VideoIndicator;
                        p.IsSpeaker = rp.IsSpeaker;
                        p.LateETA = rp.LateETA;

                        // On profile icon change, do not overwrite it.
                        p.Icon = rp.Icon;

                        // Update per participant
                        p.Profile.CanBeMessaged = canBeMessaged;

                        // add this participant to the new running list
                        participations.Add(p);

                        // Stops at the first match, so at most one existing call participation is
                        // reused for each roster entry.
                        break; // done with this
                    }
                }

                // no matching call participation to match to. add to the new list.
                if (!matched)
                {
                    // The roster participation object itself is added, which compiles only because
                    // it is a CallParticipation. The new list can therefore mix reused call
                    // objects with fresh roster objects.
                    participations.Add(rp);
                }
            }

            // Now switch the instance of the call participations list.
            call.Participations = participations;
        }

        /// <summary>
        /// Roster revisions gate the update. A null revision is always applied and resets the
        /// stored revision to 0; a revision no higher than the stored one is ignored. Example:
        /// stored 5, incoming 6 is applied and stored; a second 6 is skipped; a null is applied and
        /// stores 0, so a later 1 is applied again.
        /// </summary>
        private void DoRosterMagic(Roster roster, Meeting m)
        {
            // Only increment the meeting counter if a newer revision is available
            if ((roster.Revision == null) || (roster.Revision > rosterRevision))
            {
                // The call is captured here because the UI callback below reads it later, after
                // the meeting's call may have changed.
                Call tempCall = m.Call;

                // Raise an event for the CurrentMeeting so that the compact call UI reflects the updated roster info gratuitously
                RaisePropertyChanged(() => this.CurrentMeeting);

                // The participant counts below are read from tempCall.Roster after this call, not
                // from the roster argument.
                AssignCall(tempCall, roster, true);

                // Only a locked ad hoc bridge with exactly two participants counts as a one-to-one
                // call. A scheduled meeting or an ad hoc call of three or more sets
                // IsMultipersonOrScheduled to true.
                if (m.IsBridgeLocked && m.IsAdhocMeeting && tempCall.Roster.Participations.Count == 2)
                    IsMultipersonOrScheduled = false;
                else
                    IsMultipersonOrScheduled = true;

                // The group-call flag is set later on the UI dispatcher at DataBind priority, and
                // the count is read when that runs rather than now.
                if (vcvm != null)
                    UIRunner.Instance.BeginInvoke(DispatcherPriority.DataBind, () =>
                    {
                        // A null list or exactly two participants means not a group call; one
                        // participant, or three and more, sets IsGroupCall to true.
                        if (tempCall.Roster.Participations == null || tempCall.Roster.Participations.Count == 2)
                            vcvm.IsGroupCall = false;
                        else
                        {
                            vcvm.IsGroupCall = true;
                        }
                    });

                // update this for the next round.
                rosterRevision = roster.Revision == null ? 0 : roster.Revision.Value;
            }
        }

        // Timer used to let GUI know to display participants who are running late
        private void Timer_Tick(object sender)
        {
            // Use a new list to force notifiying property was changed
            RunningLateCallParticipations = new List<CallParticipation>(RunningLateCallParticipations);
        }

        /// <summary>
        /// Receives log lines from the native audio client. The thread id is read here, on the
        /// calling thread, before the work moves to the logging thread, whose id would differ.
        /// </summary>
        void ACLogCallback(audio_client_loglevel_t level, string msg, IntPtr ctx)
        {
            string message = string.Format("AudioClient ({0})::{1}", NativeHelper.GetCurrentWin32ThreadId(), msg);

            // dispatch the logging to the logging thread
            this.loggingDispatchThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate()
            {
                // Debug, info and trace all go to LogInfo, warning goes to LogWarning, and error
                // and fatal go to LogError; any other level is dropped.
                switch (level)
                {
                    case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_DEBUG:
                        LogManager.Instance.LogInfo(message);
                        break;

                    case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_INFO:
                        LogManager.Instance.LogInfo(message);
                        break;

                    case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_TRACE:
                        LogManager.Instance.LogInfo(message);
                        break;

                    case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_WARNING:
                        LogManager.Instance.LogWarning(message);
                        break;

                    case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_ERROR:
                        LogManager.Instance.LogError(message);
                        break;

                    case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_FATAL:
                        LogManager.Instance.LogError(message);
                        break;

                    default:
                        // do nothing
                        break;
                }
            });
        }

        /// <summary>
        /// The feature flag picks the client, and after the session starts a metrics event records
        /// which path was taken. StopAudio reads the same flag to pick which client to stop, so
        /// both must agree for the session that was started.
        /// </summary>
        private void StartAudio(string currentUserId, Call returnedCall)
        {
            if (FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
            {
                StartAudioSingleton(currentUserId, returnedCall);

                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.DesktopAudioSingleton);
            }
            else
            {
                StartAudioOriginal(currentUserId, returnedCall);

                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.DesktopAudioLegacy);
            }
        }

        /// <summary>
        /// Starts the session on the shared audio client and passes the call's host, port,
        /// websocket url and id, plus one callback for each kind of event.
        /// </summary>
        private void StartAudioSingleton(string currentUserId, Call returnedCall)
        {
            string call_audio_host                        = returnedCall.AudioHost;
            int    call_audio_port                        = returnedCall.AudioPort;
            string call_audio_ws_url                      = returnedCall.AudioWsUrl;
            string call_uuid                              = returnedCall.Id;
            AudioSingleton.ConnectionEvent.Callback ce_cb = OnConnectionEvent;
            Action ss_succ_act                            = OnStartSessionSucceed;
            Action<AudioSingleton.AudioClientSession.FailureCode,string> ss_fail_act = OnStartSessionFailure;
            AudioSingleton.VolumeMessage.Callback vcb     = OnVolumeChangeSingleton;
            AudioSingleton.QualityMessage.Callback qcb    = OnQualityChangeSingleton;
            // The audio metrics callback is passed only when key health indicators are enabled;
            // otherwise null is passed.
            AudioSingleton.AudioMetrics.Callback amcb     = FeatureManager.Instance.GetIsKeyHealthIndicatorsEnabled() ? OnAudioMetricsMessage : null;
            AudioSingleton.DeviceEvent.Callback dcb       = AcSetDevicesEventCallbackSingleton;
            // When useMyAudio is false, the session starts with both microphone and speaker muted.
            bool micMuted                                 = !useMyAudio;
            bool spkMuted                                 = !useMyAudio;
            // In a webinar, the user presents only when isCurrentUserSpeaker is true; in any other
            // meeting the user always presents.
            bool presenter                                = _currentMeeting.IsWebinar ? isCurrentUserSpeaker : true;

            // Runs before StartSession, which is then given the fields inputDeviceId and
            // outputDeviceId as they stand after this call.
            AudioDevicesInitialize();

            AudioSingleton.AudioClient.Instance.StartSession(
                             call_audio_host, // session ip
                             call_audio_port, // session port
                             call_audio_ws_url, // websocket url
                             call_uuid, // session id
                             currentUserId, // user id
                             ce_cb,
                             ss_succ_act,
                             ss_fail_act,
                             vcb,
                             qcb,
                             amcb,
                             dcb,
                             micMuted,
                             spkMuted,
                             presenter,
                             inputDeviceId,
                             outputDeviceId);
        }

        /// <summary>
        /// Starts the session through AudioSessionManager. Its settings are packed into an
        /// AudioSessionInfo, with the same mute and presenter rules as the singleton path and Opus
        /// medium codecs in both directions.
        /// </summary>
        private void StartAudioOriginal(string currentUserId, Call returnedCall)
        {
            AudioSessionInfo asInfo = new AudioSessionInfo();
            asInfo.call_uuid = returnedCall.Id;
            asInfo.host = returnedCall.AudioHost;
            asInfo.port = returnedCall.AudioPort;
            asInfo.micMute = !useMyAudio;
            asInfo.spkMute = !useMyAudio;
            asInfo.presenter = _currentMeeting.IsWebinar ? isCurrentUserSpeaker : true;
            asInfo.micCodec = AudioClient.CodecMode.kCodecOpusMedium;
            asInfo.spkCodec = AudioClient.CodecMode.kCodecOpusMedium;
            // An empty or missing device name in the settings becomes null for both the microphone
            // and the speaker.
            asInfo.mic_device_id = string.IsNullOrEmpty(ConfigManager.AppSettings.DefaultInputAudioDevice) ? null : ConfigManager.AppSettings.DefaultInputAudioDevice;
            asInfo.spk_device_id = string.IsNullOrEmpty(ConfigManager.AppSettings.DefaultOutputAudioDevice) ? null : ConfigManager.AppSettings.DefaultOutputAudioDevice;
            asInfo.ws_url = returnedCall.AudioWsUrl;
            asInfo.features = UserManager.Instance.GetFeaturesForCurrentUser();
            // The base module set comes from the echo-cancel setting alone, either 7 or 0. The cvp
            // preference is 0 when AutoGain is on and 1 when it is off.
            asInfo.cvp = (AudioClient.cvp_module)(ConfigManager.AppSettings.EnhancedEchoCancel ? 7 : 0);
            asInfo.cvp_pref = (AudioClient.cvp_pref)((ConfigManager.AppSettings.AutoGain ? 0 : 1));

            // Each enabled feature ORs one more module bit onto the base. Example: with echo
            // cancel off and only debug recording enabled, cvp holds just the debug-recording bit.
            if (FeatureManager.Instance.GetIsAudioDelayEstimatorV2Enabled())
            {
                asInfo.cvp |= AudioClient.cvp_module.CVP_MODULE_DELAY_ESTIMATOR_V2;
            }
            if (FeatureManager.Instance.GetIsAudioDebugRecordingEnabled())
            {
                asInfo.cvp |= AudioClient.cvp_module.CVP_MODULE_DEBUG_RECORDING;
            }
            if (FeatureManager.Instance.GetIsAudioCvpAecEnabled())
            {
                asInfo.cvp |= AudioClient.cvp_module.CVP_MODULE_SUBBAND_AEC;
            }
            asInfo.is_khi_enabled = FeatureManager.Instance.GetIsKeyHealthIndicatorsEnabled();

            LogManager.Instance.LogInfo("RosterViewModel::StartAudio: cvp_module_flag is ", asInfo.cvp);

            // Unlike the singleton path, this client gets the separate volume, quality and device
            // handlers, and the metrics handler whatever the key health setting, plus the stored
            // native log callback.
            AudioSessionManager.Instance.StartSession(
                         currentUserId,
                         asInfo,
                         new Action<ConnectionEvent>(OnConnectionEvent),
                         new Action<IList<VolumeMessage>>(OnVolumeChange),
                         new Action<IList<QualityMessage>>(OnQualityChange),
                         new Action<AudioMetricsMessage>(OnAudioMetricsMessage),
                         new Action(OnStartSessionSucceed),
                         new Action<AudioClient.audio_client_session_failure_code, string>(OnStartSessionFailure),
                         new Set_devices_event_callback(AcSetDevicesEventCallback),
                         this.audioClientLogCallback);
        }
        /// <summary>
        /// Do whatever cleanup is necessary, and close all the windows
        /// </summary>
        private void DoWindowCleanup(bool showFeedbackView = false)
        {
            // All cleanup is handed to LeaveMeeting, whose first argument is true here, with
            // showFeedbackView passed through.
            LeaveMeeting(true, showFeedbackView);
        }

        private void StopAudio()
        {
            if (FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
                StopAudioSingleton();
            else
                StopAudioOriginal();
        }

        private void StopAudioSingleton()
        {
            // This check only logs. StopSession below is still called whatever the result.
            if (!AudioSingleton.AudioClient.Instance.IsAudioAvailable)
            {
                LogManager.Instance.LogInfo("RosterViewModel::StopAudio: Audio is not available, skip stopping the session...");
            }

            // Success and failure are only logged; nothing else here waits on the result.
            AudioSingleton.AudioClient.Instance.StopSession(
                // On Success
                () =>
                {
                    LogManager.Instance.LogInfo("RosterViewModel:LeaveMeeting: Audio session stopped successfully.");
                }, // On Failure
                (err) =>
                {
                    LogManager.Instance.LogWarning("RosterViewModel:LeaveMeeting: Audio session could not be stopped. Error: " + err);
                });
        }

        private void StopAudioOriginal()
        {
            if (!AudioSessionManager.IsAudioAvailable)
            {
                LogManager.Instance.LogInfo("RosterViewModel::StopAudio: Audio is not available, skip stopping the session...");
            }

            // As with the singleton path, the availability check above does not prevent this call.
            AudioSessionManager.Instance.StopSession(
                                    // OnSuccess
                                    () => 
                                    {
                                        LogManager.Instance.LogInfo("RosterViewModel:LeaveMeeting: Audio session stopped successfully.");
                                    }, // OnFailure
                                    (err) =>
                                    {
                                        LogManager.Instance.LogWarning("RosterViewModel:LeaveMeeting: Audio session could not be stopped. Error: " + err);
                                    });
            // The static client reference is cleared right after the stop is requested, without
            // waiting for either callback.
            AudioClient.StaticAudioClient = null;
        }

        /// <summary>
        /// Stops video viewing, presenting and screen viewing together; the connection handlers
        /// below call it when the audio connection is lost.
        /// </summary>
        private void CloseScreenAndVideo()
        {
            StopViewingVideo(false);
            StopPresenting();
            StopViewing();
        }

        /// <summary>
        /// Events not listed below are ignored. Several cases start LeaveMeeting or DisableAudio on
        /// a new thread, so this handler returns without waiting for them to finish.
        /// </summary>
        private void OnConnectionEvent(AudioSingleton.ConnectionEvent.Event conEvent)
        {
            switch (conEvent)
            {
                // The looping reconnecting cue is stopped before the failure cue plays, and any
                // open reconnecting dialog is closed before the reconnect dialog is shown.
                case AudioSingleton.ConnectionEvent.Event.RECONNECT_FAILED:
                    CloseScreenAndVideo();
                    AudioSingleton.AudioClient.Instance.StopAudioCue(AudioSingleton.audio_cue_id.kAudioCueReconnecting);
                    AudioSingleton.AudioClient.Instance.PlayAudioCue(AudioSingleton.audio_cue_id.kAudioCueReconnectFailed, false);
                    LogManager.Instance.LogError("Call reconnect failed");
                    if (reconnectingStatusDialog != null)
                        WindowManager.Instance.CloseNotificationWindow(reconnectingStatusDialog);
                    ShowReconnectDialog();
                    break;

                case AudioSingleton.ConnectionEvent.Event.CONNECTION_FAILURE:
                    CloseScreenAndVideo();
                    LogManager.Instance.LogError("Call connection failed");
                    ShowReconnectDialog();
                    break;

                // Pauses the video and screen views and plays the reconnecting cue with true,
                // while the failed and reconnected cues are played with false.
                case AudioSingleton.ConnectionEvent.Event.RECONNECT_START:
                    // Pause Meeting Views when establishing connection
                    if (vcvm != null)
                    {
                        vcvm.PauseAll();
                    }

                    if (scvm != null)
                    {
                        scvm.ShowPaused = true;
                    }

                    LogManager.Instance.LogInfo("Call Reconnect Start");
                    AudioSingleton.AudioClient.Instance.PlayAudioCue(AudioSingleton.audio_cue_id.kAudioCueReconnecting, true);
                    // The dialog is opened from a new thread. Its callback stores the window in
                    // reconnectingStatusDialog, then fills the dialog's view model on the UI
                    // thread with Invoke.
                    new Thread(new ThreadStart(() => {
                        WindowManager.Instance.ShowNotificationWindow(typeof(AudioReconnect), (win) =>
                        {
                            reconnectingStatusDialog = win;
                            UIRunner.Instance.Invoke(DispatcherPriority.Normal, (Action)delegate()
                            {
                                AudioReconnectViewModel vm = win.DataContext as AudioReconnectViewModel;

                                if (vm != null)
                                {
                                    // The dial-in number and formatted passcode come from the
                                    // current meeting for the current user; if there is no
                                    // meeting, the dialog's view model is left unfilled.
                                    Meeting m = this.CurrentMeeting;
                                    if (m != null)
                                    {
                                        // Update the properties
                                        vm.DialIn = m.GetDialInForProfile(this.CurrentUser);
                                        vm.Passcode = MeetingPinHelper.GetFormattedPIN(m.GetPasscodeForProfile(this.CurrentUser));
                                        vm.window = win;
                                    }
                                }
                            });
                        }, null);
                    })).Start();
                    break;

                // Reverses RECONNECT_START: it unpauses the views, closes the reconnecting dialog
                // if one was stored, and swaps the reconnecting cue for the reconnected cue.
                case AudioSingleton.ConnectionEvent.Event.RECONNECT_OK:
                    // Unpause Meeting Views when establishing connection
                    if (vcvm != null)
                    {
                        vcvm.UnPauseAll();
                    }

                    if (scvm != null)
                    {
                        scvm.ShowPaused = false;
                    }

                    LogManager.Instance.LogInfo("Call connected");
                    if (reconnectingStatusDialog != null)
                        WindowManager.Instance.CloseNotificationWindow(reconnectingStatusDialog);
                    AudioSingleton.AudioClient.Instance.StopAudioCue(AudioSingleton.audio_cue_id.kAudioCueReconnecting);
                    AudioSingleton.AudioClient.Instance.PlayAudioCue(AudioSingleton.audio_cue_id.kAudioCueReconnected, false);
                    break;

                // The user cancelled reconnecting, so the meeting is left in the background with
                // no dialog.
                case AudioSingleton.ConnectionEvent.Event.RECONNECT_CANCELLED:
                    new Thread(new ThreadStart(() => {
                        LeaveMeeting(true, false);
                    })).Start();
                    break;

                // The meeting is left in the background while the dialog, owned by the app
                // window's view model, tells the user the call was joined from another device.
                case AudioSingleton.ConnectionEvent.Event.SERVER_HUNGUP_OTHER_DEVICE:
                    new Thread(new ThreadStart(() => {
                        LeaveMeeting(true, false);
                    })).Start();
                    DialogHelper.Instance.ShowDialogEx(WindowManager.Instance.GetAppWindowViewModel()
                        , Properties.Resources.RosterViewModel_OnConnectionEvent_Call
                        , Properties.Resources.RosterViewModel_OnConnectionEvent_You_have_joined_this_call_from_another_device_
                        , null, new string[] { Properties.Resources.RosterViewModel_IsCurrentUserMuted_OK }
                        , DialogHelper.InfoIcon);
                    break;

                // Only audio is disabled here and the meeting is kept. The dialog uses the same
                // message as above but is owned by this view model.
                case AudioSingleton.ConnectionEvent.Event.SERVER_HUNGUP_DISCONNECT_AUDIO:
                    new Thread(new ThreadStart(() => {
                        DisableAudio();
                    })).Start();
                    DialogHelper.Instance.ShowDialogEx(
                        this
                        , Properties.Resources.RosterViewModel_OnConnectionEvent_Call
                        , Properties.Resources.RosterViewModel_OnConnectionEvent_You_have_joined_this_call_from_another_device_
                        , null
                        , new string[] { Properties.Resources.RosterViewModel_IsCurrentUserMuted_OK }
                        , DialogHelper.InfoIcon);
                    break;

                // Unlike the other cases, the capacity dialog is shown before leaving starts, and
                // it has no owner.
                case AudioSingleton.ConnectionEvent.Event.SERVER_HUNGUP_CALL_FULL:
                    string[] buttonsCapacity = new string[] { Properties.Resources.RosterViewModel_IsCurrentUserMuted_OK };
                    DialogHelper.Instance.ShowDialogEx(null,
                        Properties.Resources.RosterViewModel_OnConnectionEvent_Unable_to_Join_Meeting,
                        Properties.Resources.RosterViewModel_OnConnectionEvent_Unable_to_Join_Meeting,
                        Properties.Resources.RosterViewModel_OnConnectionEvent_This_meeting_has_reached_the_maximum_number_of_attendees__You_will_not_be_able_to_join_the_meeting_,
                        buttonsCapacity, DialogHelper.ErrorIcon);
                    new Thread(new ThreadStart(() => {
                        LeaveMeeting(true, false);
                    })).Start();
                    break;

                // A ProxyAuthErrorEvent is broadcast through EventManager before the meeting is
                // left in the background.
                case AudioSingleton.ConnectionEvent.Event.PROXY_AUTH_ERROR:
                    EventManager.Instance.Send<ProxyAuthErrorEvent>(new ProxyAuthErrorEvent());
                    new Thread(new ThreadStart(() => {
                        LeaveMeeting(true, false);
                    })).Start();
                    break;

                // The meeting is left in the background while an error dialog reports that the
                // audio server disconnected the user.
                case AudioSingleton.ConnectionEvent.Event.SERVER_HUNGUP:
                    new Thread(new ThreadStart(() => {
                        LeaveMeeting(true, false);
                    })).Start();
                    DialogHelper.Instance.ShowDialogEx(WindowManager.Instance.GetAppWindowViewModel()
                        , Properties.Resources.RosterViewModel_OnConnectionEvent_Unable_to_Join_Meeting
                        , Properties.Resources.RosterViewModel_OnConnectionEvent_Unable_to_Join_Meeting
                        , Properties.Resources.RosterViewModel_OnConnectionEvent_The_audio_server_has_disconnected_you___Please_check_your_meeting_and_try_again_
                        , new string[] { Properties.Resources.RosterViewModel_IsCurrentUserMuted_OK }
                        , DialogHelper.ErrorIcon);
                    break;

                // The audio device could not start: the error dialog is shown first, and leaving
                // begins after that.
                case AudioSingleton.ConnectionEvent.Event.START_AUDIO:
                    // Inform user that audio failed to start
                    DialogHelper.Instance.ShowDialogEx(this
                        , Properties.Resources.RosterViewModel_OnConnectionEvent_Start_Audio_Fail
                        , Properties.Resources.RosterViewModel_OnConnectionEvent_Start_Audio_Fail
                        , Properties.Resources.RosterViewModel_OnConnectionEvent_Could_Not_Start_Audio_Device
                        , new string[] { Properties.Resources.RosterViewModel_IsCurrentUserMuted_OK }
                        , DialogHelper.ErrorIcon);
                    new Thread(new ThreadStart(() => {
                        LeaveMeeting(true, false);
                    })).Start();
                    break;
            }
        }
    }
}
