/*
 * Resolves which microphone and speaker a meeting uses, and fills the device lists the menu shows,
 * through two parallel paths: one on the singleton audio client and one on the static audio
 * client, picked by the same feature flag in AudioDevicesInitialize and OpenMoreMenuCommand. The
 * stored DefaultInputAudioDevice and DefaultOutputAudioDevice settings hold a device Id, "1" for
 * the same-as-system choice, or nothing when never chosen. The initialize methods turn those
 * settings into inputDeviceId and outputDeviceId and then call SetDevices. When both settings are
 * empty, they look for a matching pair of external devices and offer it in a dialog whose callback
 * saves the answer and calls SetDevices again. Init prepares the rest of the meeting state: title,
 * flags, roster, audio start, recording notice and feedback prompt.
 */
using System.Linq;
using System.Windows.Input;

namespace RenveDex.ViewModels {
    public partial class RosterViewModel : BaseViewModel, System.IDisposable {
        /// <summary>
        /// Backing list for the static-client path, rebuilt by InitAudioDevicesOriginal with
        /// outputSameAsSystem always as its first entry.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<RenveDex.Audio.AudioDevice> OutputAudioDevices {
            get {return outputAudioDevices;}
        }
        /// <summary>
        /// Setting this goes through SetValueAndRaiseEvent so bound views are notified;
        /// InitAudioDevicesSingleton is what normally assigns it.
        /// </summary>
        public RenveDex.AudioSingleton.AudioDevice SelectedOutputAudioDeviceSingleton {
            get {return selectedOutputAudioDeviceSingleton;}
            set {SetValueAndRaiseEvent(ref selectedOutputAudioDeviceSingleton, value, () => SelectedOutputAudioDeviceSingleton);}
        }
        /// <summary>
        /// Rebuilt by InitAudioDevicesSingleton on each menu open, with outputSameAsSystemSingleton
        /// always at index 0 ahead of the real devices.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<RenveDex.AudioSingleton.AudioDevice> OutputAudioDevicesSingleton {
            get {return outputAudioDevicesSingleton;}
        }
        #region AudioDevices Setup

        /// <summary>
        /// Get string in brackets e.g. (Brand) from string "Speakers (Brand)"
        /// </summary>
        /// <param name="name"></param>
        /// <returns>Empty string if something fails</returns>
        private string GetNameInBrackets(string name) {
            // When there is no "(", IndexOf gives -1, so startIdx becomes 0. For "Speakers
            // (Brand)", "(" is at 9 and ")" at 15, so startIdx is 10.
            int startIdx = name.IndexOf("(") + 1;
            int endIdx = name.IndexOf(")");

            // Covers no ")" at all (endIdx -1), empty brackets "()" (endIdx equals startIdx) and a
            // ")" that comes before the "(". With no "(" but a later ")", startIdx is 0, so "Mic)"
            // yields "Mic".
            if (endIdx <= startIdx)
                return string.Empty;

            // Length is endIdx minus startIdx: for "Speakers (Brand)" that is 15 - 10 = 5, giving
            // "Brand".
            return name.Substring(startIdx, endIdx - startIdx);
        }

        /// <summary>
        /// Pairs an external input device with an external output device whose bracketed names
        /// agree, using the singleton client; external here means neither built-in nor the system
        /// default.
        /// </summary>
        private RenveDex.AudioSingleton.AudioDevice[] FindFeaturedAudioDevice() {
            var audioDevices = RenveDex.AudioSingleton.AudioClient.Instance.GetAudioDevices();
            // Where is lazy, so this filter runs again each time the loop enumerates it, against
            // the same device list.
            var inputAudioDevices = audioDevices.Where(x => x.IsInputDevice && !x.IsBuiltInDevice && !x.IsSystemDefaultDevice);

            foreach(var inputAudioDevice in inputAudioDevices) {
                // The output filter is rebuilt for every input device, so each input is compared
                // against every qualifying output in list order.
                var outputAudioDevices = audioDevices.Where(y => y.IsOutputDevice && !y.IsBuiltInDevice && !y.IsSystemDefaultDevice);

                foreach (var outputAudioDevice in outputAudioDevices) {
                    // outputDeviceNameInBrackets holds the input device's bracket text and
                    // inputDeviceNameInBrackets holds the output's; equality is symmetric, so the
                    // match does not depend on which is which.
                    var outputDeviceNameInBrackets = GetNameInBrackets(inputAudioDevice.Name);
                    var inputDeviceNameInBrackets = GetNameInBrackets(outputAudioDevice.Name);

                    if (outputDeviceNameInBrackets == inputDeviceNameInBrackets) {
                        // Order is fixed as input at index 0 and output at index 1; the dialog
                        // callback in AudioDevicesInitializeSingleton reads them by those indexes.
                        return new AudioSingleton.AudioDevice[] { inputAudioDevice, outputAudioDevice };
                    }
                }
            }
            // Returned when no qualifying pair exists, including when there are no external
            // devices; the caller then shows no dialog.
            return null;
        }

        /// <summary>
        /// Same pairing search as FindFeaturedAudioDevice, but on the static audio client,
        /// returning null when that client or its device list is null.
        /// </summary>
        private RenveDex.Audio.AudioDevice[] GetAudioDeviceWithSameNameThatArentBuiltInOrSystemDefault() {
            var audioClient = RenveDex.Audio.AudioClient.StaticAudioClient;
            if (audioClient == null)
                return null;

            // The device list comes back as an array here; InitAudioDevicesOriginal relies on the
            // same shape.
            var audioDevices = audioClient.GetAudioDevices();
            if (audioDevices == null)
                return null;

            var inputAudioDevices = audioDevices.Where(x => x.IsInputDevice && !x.IsBuiltInDevice && !x.IsSystemDefaultDevice);

            foreach (var inputAudioDevice in inputAudioDevices) {
                var outputAudioDevices = audioDevices.Where(y => y.IsOutputDevice && !y.IsBuiltInDevice && !y.IsSystemDefaultDevice);

                foreach (var outputAudioDevice in outputAudioDevices) {
                    var outputDeviceNameInBrackets = GetNameInBrackets(inputAudioDevice.Name);
                    var inputDeviceNameInBrackets = GetNameInBrackets(outputAudioDevice.Name);

                    // The first matching pair in input-then-output order wins; later matches are
                    // never looked at.
                    if (outputDeviceNameInBrackets == inputDeviceNameInBrackets) {
                        return new Audio.AudioDevice[] { inputAudioDevice, outputAudioDevice };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reset saved default audio device if it's not currently plugged in
        /// </summary>
        /// <param name="defaultDevice"></param>
        /// <param name="isInput"></param>
        private void ValidateDefaultAudioDevice(out string defaultDevice, bool isInput) { 
            // Reads the stored value for the requested direction; the out parameter always
            // receives either this value or "1".
            defaultDevice = isInput ?RenveDex.Managers.ConfigManager.AppSettings.DefaultInputAudioDevice : RenveDex.Managers.ConfigManager.AppSettings.DefaultOutputAudioDevice;
            // Empty means never chosen and "1" means follow the system device; neither names a
            // specific device, so neither needs a presence check.
            if (string.IsNullOrEmpty(defaultDevice) || defaultDevice == "1")//1 is that "same as system" device
                return;

            // The out parameter is copied to a local because a C# lambda cannot capture an out
            // parameter.
            var targetDevice = defaultDevice;
            // The device must be listed now with the same direction and Id. For outputs, isInput
            // is false, so any device that is not an input and has that Id passes.
            if (RenveDex.AudioSingleton.AudioClient.Instance.GetAudioDevices().FirstOrDefault(d => d.IsInputDevice == isInput && d.Id == targetDevice) == null) {
                // Falling back to "1" and saving it means the next start treats the setting as
                // same-as-system without checking the missing device again.
                defaultDevice = "1";
                if (isInput)
                    RenveDex.Managers.ConfigManager.AppSettings.DefaultInputAudioDevice = "1";
                else
                    RenveDex.Managers.ConfigManager.AppSettings.DefaultOutputAudioDevice = "1";
                RenveDex.Managers.ConfigManager.Save();
            }
        }

        /// <summary>
        /// Both branches resolve device ids, call SetDevices and may offer the first-run dialog;
        /// they differ in which audio client they query and in whether saved ids are checked
        /// against plugged-in devices.
        /// </summary>
        private void AudioDevicesInitialize() {
            if (RenveDex.Managers.FeatureManager.Instance.GetIsSingletonAudioClientEnabled()) {
                AudioDevicesInitializeSingleton();
            } else {
                AudioDevicesInitializeOriginal();
            }
        }

        private void AudioDevicesInitializeSingleton() {
            // Validation runs before resolution, so a saved device that is no longer listed
            // becomes "1" and resolves to the current system default below.
            ValidateDefaultAudioDevice(out var defaultInputDevice, true);
            ValidateDefaultAudioDevice(out var defaultOutputDevice, false);

            // An empty setting leaves inputDeviceId at whatever value it already held.
            if (!string.IsNullOrEmpty(defaultInputDevice)) {
                if (defaultInputDevice == "1") { // same as system device
                    var sysInputDevice = GetSystemDefaultInputDeviceSingleton();
                    // Null when no system default input device is listed, for example right after
                    // the last input device was unplugged.
                    if (sysInputDevice == null) {
                        RenveDex.Managers.LogManager.Instance.LogError("This is an edge case where we have unplugged the last input device and we are here before the callback.");
                        // This early return also skips output resolution, SetDevices and the
                        // first-run dialog.
                        return;
                    }

                    inputDeviceId = sysInputDevice.Id;
                    RenveDex.Managers.LogManager.Instance.LogInfo("DefaultInputDevice set to 'Same as system', setting Mic device to ", inputDeviceId);
                } else {
                    RenveDex.Managers.LogManager.Instance.LogInfo($"DefaultInputDevice set to {defaultInputDevice}, setting Mic device to {defaultInputDevice}");
                    inputDeviceId = defaultInputDevice;
                }
            }
            // Resolved independently of the input; an empty output setting leaves outputDeviceId
            // unchanged.
            if (!string.IsNullOrEmpty(defaultOutputDevice)) {
                if (defaultOutputDevice == "1") { // same as system device
                    var sysOutputDevice = GetSystemDefaultOutputDeviceSingleton();
                    if (sysOutputDevice == null) {
                        RenveDex.Managers.LogManager.Instance.LogError("This is an edge case where we have unplugged the last output device and we are here before the callback.");
                        return;
                    }

                    outputDeviceId = sysOutputDevice.Id;
                    RenveDex.Managers.LogManager.Instance.LogInfo("DefaultOutputDevice set to 'Same as system', setting Speaker device to ", outputDeviceId);
                } else {
                    RenveDex.Managers.LogManager.Instance.LogInfo($"DefaultOutputDevice set to {defaultOutputDevice}, setting Speaker device to {defaultOutputDevice}");
                    outputDeviceId = defaultOutputDevice;
                }
            }
            // Runs with the ids resolved above before any dialog appears, so audio starts without
            // waiting for the user; the dialog callback calls it again after changing them.
            SetDevices();

            // if this is the first time the users launches meeting with audio devices show dialog
            if (string.IsNullOrEmpty(RenveDex.Managers.ConfigManager.AppSettings.DefaultInputAudioDevice) && string.IsNullOrEmpty(Managers.ConfigManager.AppSettings.DefaultOutputAudioDevice)) {
                // Reached only when both settings are empty. Validation never writes an empty
                // value, so this means nothing was ever saved; if only one setting is empty, no
                // dialog is shown.
                RenveDex.Managers.LogManager.Instance.LogInfo("No default audio devices set.");
                // A null result shows no dialog and leaves both settings empty, so the same search
                // runs again next time.
                var featuredAudioDevices = FindFeaturedAudioDevice();
                if (featuredAudioDevices != null)
                    Helpers.DialogHelper.Instance.ShowDialogEx(
                        this, 
                        Properties.Resources.RosterViewModel_AudioDevicesInitialize_Audio_Device_Selection, 
                        Properties.Resources.RosterViewModel_AudioDevicesInitialize_Audio_Device_Selection, 
                        string.Format(Properties.Resources.RosterViewModel_AudioDevicesInitialize_You_have_a___0___attached_to_your_computer__Would_you_like_to_use_it_for_Evmevo_calls_, GetNameInBrackets(featuredAudioDevices[0].Name)), 
                        new string[] { Properties.Resources.RosterViewModel_AudioDevicesInitialize_Use_Device, Properties.Resources.RosterViewModel_AudioDevicesInitialize_Cancel },
                        Helpers.DialogHelper.QuestionIcon, 
                        (result) => {
                            // Result 0 corresponds to the first entry of the button array, the Use
                            // Device label.
                            if (result == 0) {//useDevice
                                RenveDex.Managers.LogManager.Instance.LogInfo($"Setting Mic device to {featuredAudioDevices[0].Id}, setting Spk device to {featuredAudioDevices[1].Id}");
                                this.inputDeviceId = featuredAudioDevices[0].Id;
                                this.outputDeviceId = featuredAudioDevices[1].Id;
                                // These overloads take AudioSingleton.AudioDevice and persist each
                                // Id, so later starts skip the dialog.
                                this.SaveSelectedInputDevice(featuredAudioDevices[0]);
                                this.SaveSelectedOutputDevice(featuredAudioDevices[1]);
                            } else {//cancel
                                RenveDex.Managers.LogManager.Instance.LogInfo("Saving 'Save as system' for input and output audio devices");
                                // Cancel stores "1" for both directions, so the settings are no
                                // longer empty and the dialog is not offered again.
                                RenveDex.Managers.ConfigManager.AppSettings.DefaultInputAudioDevice = "1";// save system audio device for both microphone and speaker
                                RenveDex.Managers.ConfigManager.AppSettings.DefaultOutputAudioDevice = "1";
                                RenveDex.Managers.ConfigManager.Save();

                                var sysInputDevice = this.GetSystemDefaultInputDeviceSingleton();
                                if (sysInputDevice == null) {
                                    RenveDex.Managers.LogManager.Instance.LogError("This is an edge case where we have unplugged the last input device and we are here before the callback.");
                                    // Returning here skips SetDevices, even though "1" has already
                                    // been saved for both directions.
                                    return;
                                }
                                var sysInputId = sysInputDevice.Id;

                                var sysOutputDevice = this.GetSystemDefaultOutputDeviceSingleton();
                                if (sysOutputDevice == null) {
                                    RenveDex.Managers.LogManager.Instance.LogError("This is an edge case where we have unplugged the last output device and we are here before the callback.");
                                    return;
                                }
                                var sysOutputId = sysOutputDevice.Id;

                                RenveDex.Managers.LogManager.Instance.LogInfo("Setting spk device to system default to ", sysOutputId);
                                RenveDex.Managers.LogManager.Instance.LogInfo("Setting Mic device to system default to ", sysInputId);
                                this.inputDeviceId = sysInputId;
                                // Both ids are assigned only after both system defaults were
                                // found, so the pair is never half updated.
                                this.outputDeviceId = sysOutputId;
                            }
                            // Reapplies the ids chosen in the callback, replacing those used by
                            // the SetDevices call made before the dialog.
                            this.SetDevices();
                        }
                    );
            }
        }
        
        /// <summary>
        /// Unlike the singleton path, saved ids are not checked against plugged-in devices, so a
        /// stored Id goes straight into inputDeviceId even if that device is gone.
        /// </summary>
        private void AudioDevicesInitializeOriginal() {
            string defaultInputDevice = RenveDex.Managers.ConfigManager.AppSettings.DefaultInputAudioDevice;
            string defaultOutputDevice = RenveDex.Managers.ConfigManager.AppSettings.DefaultOutputAudioDevice;            

            if (!string.IsNullOrEmpty(defaultInputDevice)) {
                if (defaultInputDevice == "1") { // same as system device
                    // Null when the static client is missing, its list is null or empty, or no
                    // system default input device is listed.
                    var sysInputDevice = GetSystemDefaultInputDevice();
                    if (sysInputDevice == null) {
                        RenveDex.Managers.LogManager.Instance.LogError("This is an edge case where we have unplugged the last input device and we are here before the callback.");
                        // As in the singleton path, this return skips output resolution,
                        // SetDevices and the dialog.
                        return;
                    }

                    inputDeviceId = sysInputDevice.Id;
                    RenveDex.Managers.LogManager.Instance.LogInfo("DefaultInputDevice set to 'Same as system', setting Mic device to ", inputDeviceId);
                } else {
                    RenveDex.Managers.LogManager.Instance.LogInfo($"DefaultInputDevice set to {defaultInputDevice}, setting Mic device to {defaultInputDevice}");
                    inputDeviceId = defaultInputDevice;
                }
            }
            if (!string.IsNullOrEmpty(defaultOutputDevice)) {
                if (defaultOutputDevice == "1") { // same as system device
                    var sysOutputDevice = GetSystemDefaultOutputDevice();
                    if (sysOutputDevice == null) {
                        RenveDex.Managers.LogManager.Instance.LogError("This is an edge case where we have unplugged the last output device and we are here before the callback.");
                        return;
                    }

                    outputDeviceId = sysOutputDevice.Id;
                    RenveDex.Managers.LogManager.Instance.LogInfo("DefaultOutputDevice set to 'Same as system', setting Speaker device to ", outputDeviceId);
                } else {
                    RenveDex.Managers.LogManager.Instance.LogInfo($"DefaultOutputDevice set to {defaultOutputDevice}, setting Speaker device to {defaultOutputDevice}");
                    outputDeviceId = defaultOutputDevice;
                }
            }
            // Applies whatever ids were resolved above; the dialog callback below calls it again
            // after changing them.
            SetDevices();

            // if this is the first time the users launches meeting with audio devices show dialog
            if (string.IsNullOrEmpty(RenveDex.Managers.ConfigManager.AppSettings.DefaultInputAudioDevice) && string.IsNullOrEmpty(Managers.ConfigManager.AppSettings.DefaultOutputAudioDevice)) {
                RenveDex.Managers.LogManager.Instance.LogInfo("No default audio devices set.");
                // Static-client version of the pairing search; element 0 is the input device and
                // element 1 the output device.
                var featuredAudioDevices = GetAudioDeviceWithSameNameThatArentBuiltInOrSystemDefault();
                if (featuredAudioDevices != null)
                    Helpers.DialogHelper.Instance.ShowDialogEx(
                        this,
                        Properties.Resources.RosterViewModel_AudioDevicesInitialize_Audio_Device_Selection,
                        Properties.Resources.RosterViewModel_AudioDevicesInitialize_Audio_Device_Selection,
                        string.Format(Properties.Resources.RosterViewModel_AudioDevicesInitialize_You_have_a___0___attached_to_your_computer__Would_you_like_to_use_it_for_Evmevo_calls_, GetNameInBrackets(featuredAudioDevices[0].Name)),
                        new string[] { Properties.Resources.RosterViewModel_AudioDevicesInitialize_Use_Device, Properties.Resources.RosterViewModel_AudioDevicesInitialize_Cancel },
                        Helpers.DialogHelper.QuestionIcon,
                        (result) => {
                            if (result == 0) {//useDevice
                                RenveDex.Managers.LogManager.Instance.LogInfo($"Setting Mic device to {featuredAudioDevices[0].Id}, setting Spk device to {featuredAudioDevices[1].Id}");
                                this.inputDeviceId = featuredAudioDevices[0].Id;
                                this.outputDeviceId = featuredAudioDevices[1].Id;
                                // These are the overloads taking Audio.AudioDevice, matching the
                                // static client's device type.
                                this.SaveSelectedInputDevice(featuredAudioDevices[0]);
                                this.SaveSelectedOutputDevice(featuredAudioDevices[1]);
                            } else {//cancel
                                RenveDex.Managers.LogManager.Instance.LogInfo("Saving 'Save as system' for input and output audio devices");
                                // Saving "1" for both directions keeps this first-run check from
                                // firing again.
                                RenveDex.Managers.ConfigManager.AppSettings.DefaultInputAudioDevice = "1";// save system audio device for both microphone and speaker
                                RenveDex.Managers.ConfigManager.AppSettings.DefaultOutputAudioDevice = "1";
                                RenveDex.Managers.ConfigManager.Save();

                                var sysInputDevice = this.GetSystemDefaultInputDevice();
                                if (sysInputDevice == null) {
                                    RenveDex.Managers.LogManager.Instance.LogError("This is an edge case where we have unplugged the last input device and we are here before the callback.");
                                    // Returning here leaves the ids unchanged and skips
                                    // SetDevices, though "1" is already saved.
                                    return;
                                }
                                var sysInputId = sysInputDevice.Id;

                                var sysOutputDevice = this.GetSystemDefaultOutputDevice();
                                if (sysOutputDevice == null) {
                                    RenveDex.Managers.LogManager.Instance.LogError("This is an edge case where we have unplugged the last output device and we are here before the callback.");
                                    return;
                                }
                                var sysOutputId = sysOutputDevice.Id;

                                RenveDex.Managers.LogManager.Instance.LogInfo("Setting spk device to system default to ", sysOutputId);
                                RenveDex.Managers.LogManager.Instance.LogInfo("Setting Mic device to system default to ", sysInputId);
                                this.inputDeviceId = sysInputId;
                                this.outputDeviceId = sysOutputId;
                            }
                            // Applies the ids chosen in the dialog.
                            this.SetDevices();
                        }
                    );
            }
        }
        
        /// <summary>
        /// Restores the saved camera only when one is stored. InitVideoDevices runs first so
        /// VideoCaptureDevices is filled before the search; if the saved Id is not listed,
        /// SelectedVideoCaptureDevice becomes null.
        /// </summary>
        private void VideoDevicesInitialize() {
            var defaultVideoDeviceId = RenveDex.Managers.ConfigManager.AppSettings.DefaultVideoCaptureDevice;
            if (!string.IsNullOrEmpty(defaultVideoDeviceId)) {
                this.InitVideoDevices();
                this.SelectedVideoCaptureDevice = this.VideoCaptureDevices.FirstOrDefault(x => x.Id == defaultVideoDeviceId);
            }
        }
        #endregion

        #region Video Related
        /// <summary>
        /// Sets the popout state of the video side bar view model based the situation
        /// This way people don't pop out the side bar themselves
        /// </summary>
        private void SetVideoSideBarState() {
            // Nothing to update until the video sidebar view model exists.
            if (vcvm == null)
                return;

            // Three cases. Video visible and presenting forces the pop-out. Video visible, not
            // presenting and the sidebar visible before screen sharing keeps the current state.
            // Anything else docks it.
            if (IsVideoViewVisible && IsPresenting) {
                // Must be popped out in the case that somebody is fullscreen sharing and is forced to present
                // Otherwise the user can't access settings
                vcvm.IsPoppedOut = true;
            } else if (IsVideoViewVisible && !IsPresenting && isVideoSideBarVisibleBeforeScreenShare) {
                // Don't change the popout state if the user isn't presenting but the video side bar is visible
                // This was the state before screen share
            } else {
                // For example, when the video view is hidden, the sidebar is docked whatever
                // IsPresenting says.
                vcvm.IsPoppedOut = false;
            }
        }

        #endregion

        /// <summary>
        /// Writes log lines only and changes no state; Init calls it once the meeting is known to
        /// be non-null.
        /// </summary>
        void LogOrganizerAndAdminStatsForCurrentUserForMeeting() {
            var curMeeting = CurrentMeeting;

            if (curMeeting == null) {
                RenveDex.Managers.LogManager.Instance.LogError("curMeeting is null LogOrganizerAndAdminStatsForCurrentUserForMeeting should not be called");
                return;
            }
            // A null Organizer falls into the not-organizer branch, so both cases share one log
            // line.
            if (curMeeting.Organizer != null && curMeeting.Organizer.IsCurrentUser) {
                RenveDex.Managers.LogManager.Instance.LogInfo("CurrentUser is organizer for the meeting ID - " + curMeeting.Id);
            } else {
                RenveDex.Managers.LogManager.Instance.LogInfo("Organizer is null or CurrentUser is not organizer for the meeting ID - " + curMeeting.Id);
            }
            // The call-admin check also treats a missing participation record as not admin.
            if (curMeeting.ParticipationForCurrentUser != null && curMeeting.ParticipationForCurrentUser.IsCallAdmin) {
                RenveDex.Managers.LogManager.Instance.LogInfo("CurrentUser is CallAdmin for the meeting ID - " + curMeeting.Id);
            } else {
                RenveDex.Managers.LogManager.Instance.LogInfo("ParticipationForCurrentUser is null or ParticipationForCurrentUser " +
                    "is not CallAdmin for the current meeting ID - " + curMeeting.Id);
            }
        }

        private bool IsRosterNotify {
            get {
                // Any null link in the chain makes the comparison false, so a meeting without a
                // Call counts as not roster-notify; Init turns that into IsLargeCall = true.
                return this.CurrentMeeting?.Call?.RosterNotify == true;
            }
        }

        /// <summary>
        /// Sets up the view model for CurrentMeeting in a fixed order: meeting flags, roster, audio
        /// start, recording notice, then the feedback prompt fetch. It does nothing when there is
        /// no current meeting.
        /// </summary>
        private void Init(string currentUserProfileId, string currentUserProfileDisplayName, RenveDex.Models.RosterParticipation selfRosterParticipation) {
            var curMeeting = CurrentMeeting;
            if (curMeeting == null)
                return;

            LogOrganizerAndAdminStatsForCurrentUserForMeeting();

            Title = curMeeting.Summary;
            HeaderAttendees = RenveDex.Properties.Resources.TextBlockAttendees;


            // Its possible that this function is called multiple times before a call to Dispose()
            // Only allocate the GCHandle once in this case
            lock (gcHandleLock) {
                // A default GCHandle reports IsAllocated false. Checking it under gcHandleLock
                // keeps concurrent or repeated calls from allocating a second handle, which pins
                // this instance against collection until freed.
                if (!hRvm.IsAllocated)
                    hRvm = System.Runtime.InteropServices.GCHandle.Alloc(this);
            }

            // Attendees may unmute unless the meeting disables it.
            IsAttendeeUnmuteEnabled = !curMeeting.DisableAttendeeUnmute;

            // Event mode needs both recording and remote mute disabled; either one alone leaves it
            // off.
            IsEventModeEnabled = curMeeting.DisableRecordMeeting && curMeeting.DisableRemoteMute;


            if (_currentMeeting.ParticipationForCurrentUser != null) {
                // When there is no participation record, isCurrentUserSpeaker keeps its earlier
                // value.
                isCurrentUserSpeaker = _currentMeeting.ParticipationForCurrentUser.IsSpeaker;
            }

            if (curMeeting.Call != null) {
                // Roster notify off marks the call as large; the flag is both stored and passed
                // into UpdateRosterUI.
                bool isLargeCall = !IsRosterNotify;

                IsLargeCall = isLargeCall;
                RenveDex.Managers.LogManager.Instance.LogInfo("RosterViewModel::RosterNotify = ", isLargeCall.ToString());
                if (curMeeting.Call != null && curMeeting.Call.Participations != null) {
                    RenveDex.Managers.LogManager.Instance.LogInfo("RosterViewModel::Init update roster UI");
                    // Participations are grouped before the roster UI is updated; the roster
                    // update is skipped when Participations is null.
                    UpdateRosterUI(isLargeCall, GroupCallParticipations(curMeeting.Call.Participations), curMeeting.Call.Roster, selfRosterParticipation);
                }
            }

            ShowRoster(currentUserProfileId, currentUserProfileDisplayName);

            // curMeeting.Call is not checked before this point, so StartAudio may receive a null
            // call.
            StartAudio(currentUserProfileId, curMeeting.Call);
            
            // The backing field is written directly, then a single change notification is raised
            // for IsMeetingRecorded.
            isMeetingRecorded = curMeeting.Call != null && curMeeting.Call.IsRecording;
            RaisePropertyChanged(() => IsMeetingRecorded);
            if (IsMeetingRecorded) {
                // The recording notice goes out on every Init while recording is on, not only when
                // recording starts.
                RenveDex.Managers.WindowManager.Instance.LaunchNewRosterNotification(curMeeting, RenveDex.Properties.Resources.RosterViewModel_Init_This_meeting_is_now_being_recorded_);
            }
            

            // If event mode is enabled, Make sure we are not presenting because we are a speaker
            if (isEventModeEnabled && isPresenting && _currentMeeting != null && _currentMeeting.Call != null && _currentMeeting.Call.CallParticipations != null) {
                // In event mode an attendee who is neither call admin nor speaker may not present,
                // so presenting is switched off for them.
                var callParticipation = CurrentParticipant;

                if (callParticipation != null && !callParticipation.IsCallAdmin && !callParticipation.IsSpeaker) {
                    IsPresenting = false;
                }
            }

            // If event mode is enabled, Make sure we are not viewing a video because we are a speaker
            if (isEventModeEnabled && isViewingVideo) {
                // In event mode, video viewing is always turned off, whatever the user's role.
                IsViewingVideo = false;
            }

            // Reset before the early return, so a meeting without a Call keeps the None prompt.
            meetingPrompt = Models.MeetingPrompt.None;
            if (curMeeting.Call == null)
                return;

            RenveDex.Managers.LogManager.Instance.LogInfo("Rvm: try to get feedback prompt");
            // The prompt arrives later through the callback, so meetingPrompt may still be None
            // for some time after Init returns.
            Models.FeedbackPrompt.GetFeedbackPrompt(curMeeting.Call.Id, (result) => {
                RenveDex.Managers.LogManager.Instance.LogInfo("Rvm: set feedback prompt");
                meetingPrompt = result.Prompt;
            }, null);
        }

        #region Input / Output AudioDevices

        /// <summary>
        /// Each read builds a new DelegateCommand; its action refreshes the audio lists on the
        /// flag-selected path, then the video devices, every time the menu opens.
        /// </summary>
        public ICommand OpenMoreMenuCommand {
            get {
                return new Helpers.DelegateCommand(
                    () => {
                        if (RenveDex.Managers.FeatureManager.Instance.GetIsSingletonAudioClientEnabled()) {
                            InitAudioDevicesSingleton();
                        }else {
                            InitAudioDevicesOriginal();
                        }
                        InitVideoDevices();
                    }
                );
            }
        }   

        /// <summary>
        /// Rebuilds both singleton lists with the same-as-system entry first. Selection rule: "1"
        /// selects that entry, empty selects the system default device, and any other value selects
        /// the device with that Id.
        /// </summary>
        public void InitAudioDevicesSingleton() {
            var defaultInputDeviceId = Managers.ConfigManager.AppSettings.DefaultInputAudioDevice;
            var defaultOutputDeviceId = Managers.ConfigManager.AppSettings.DefaultOutputAudioDevice;
            var audioDevices = RenveDex.AudioSingleton.AudioClient.Instance.GetAudioDevices();

            InputAudioDevicesSingleton.Clear();
            InputAudioDevicesSingleton.Add(this.inputSameAsSystemSingleton);
            // If several devices match, the last one in the list becomes the selection; if none
            // matches, the previous selection stays.
            foreach (var device in audioDevices.Where(x => x.IsInputDevice)) {
                InputAudioDevicesSingleton.Add(device);

                //If something has been selected already, don't set it again
                if (defaultInputDeviceId == "1")
                    continue;

                // && binds tighter than ||, so this reads (setting empty and device is system
                // default) or (Id equals the setting). An empty setting never equals a device Id
                // unless the Id is itself empty.
                if (string.IsNullOrEmpty(defaultInputDeviceId) && device.IsSystemDefaultDevice || defaultInputDeviceId == device.Id) {
                    SelectedInputAudioDeviceSingleton = device;
                }
            }
            // Set after the loop so the same-as-system entry is already in the list when it is
            // selected.
            if (defaultInputDeviceId == "1")
                SelectedInputAudioDeviceSingleton = this.inputSameAsSystemSingleton;

            OutputAudioDevicesSingleton.Clear();
            OutputAudioDevicesSingleton.Add(this.outputSameAsSystemSingleton);
            foreach (var device in audioDevices.Where(x => x.IsOutputDevice)) {
                OutputAudioDevicesSingleton.Add(device);

                //If something has been selected already, don't set it again
                if (defaultOutputDeviceId == "1")
                    continue;

                // Same rule as the input side: the system default when nothing is saved, otherwise
                // an exact Id match.
                if (string.IsNullOrEmpty(defaultOutputDeviceId) && device.IsSystemDefaultDevice || defaultOutputDeviceId == device.Id) {
                    SelectedOutputAudioDeviceSingleton = device;
                }
            }
            if (defaultOutputDeviceId == "1")
                SelectedOutputAudioDeviceSingleton = this.outputSameAsSystemSingleton;
        }

        /// <summary>
        /// Static-client version of InitAudioDevicesSingleton. When the client or its list is null,
        /// each list holds only its same-as-system entry, and that entry is selected only if the
        /// setting is "1".
        /// </summary>
        public void InitAudioDevicesOriginal() {
            var defaultInputDeviceId = Managers.ConfigManager.AppSettings.DefaultInputAudioDevice;
            var defaultOutputDeviceId = Managers.ConfigManager.AppSettings.DefaultOutputAudioDevice;
            var audioClient = RenveDex.Audio.AudioClient.StaticAudioClient;

            RenveDex.Audio.AudioDevice[] audioDevices = null;
            if (audioClient != null) {
                audioDevices = audioClient.GetAudioDevices();
            }

            InputAudioDevices.Clear();
            InputAudioDevices.Add(inputSameAsSystem);
            if (audioDevices != null) {
                foreach (var device in audioDevices.Where(x => x.IsInputDevice)) {
                    InputAudioDevices.Add(device);

                    //If something has been selected already, don't set it again
                    if (defaultInputDeviceId == "1")
                        continue;

                    // Same precedence as the singleton path: the empty-setting-and-system-default
                    // test, or an exact Id match.
                    if (string.IsNullOrEmpty(defaultInputDeviceId) && device.IsSystemDefaultDevice || defaultInputDeviceId == device.Id) {
                        SelectedInputAudioDevice = device;
                    }
                }
            }
            if (defaultInputDeviceId == "1")
                SelectedInputAudioDevice = inputSameAsSystem;

            OutputAudioDevices.Clear();
            OutputAudioDevices.Add(outputSameAsSystem);
            if (audioDevices != null) {
                foreach (var device in audioDevices.Where(x => x.IsOutputDevice)) {
                    OutputAudioDevices.Add(device);

                    //If something has been selected already, don't set it again
                    if (defaultOutputDeviceId == "1")
                        continue;

                    if (string.IsNullOrEmpty(defaultOutputDeviceId) && device.IsSystemDefaultDevice || defaultOutputDeviceId == device.Id) {
                        SelectedOutputAudioDevice = device;
                    }
                }
            }
            // Selects the same-as-system entry after the list is filled, as on the input side.
            if (defaultOutputDeviceId == "1")
                SelectedOutputAudioDevice = outputSameAsSystem;
        }

        /// <summary>
        /// Each save overload logs the Id, writes the setting and saves the config right away, so
        /// the choice persists even if the meeting ends straight after.
        /// </summary>
        private void SaveSelectedInputDevice(RenveDex.Audio.AudioDevice device) {
            RenveDex.Managers.LogManager.Instance.LogInfo("Saving DefaultInputAudioDevice to ", device.Id);
            RenveDex.Managers.ConfigManager.AppSettings.DefaultInputAudioDevice = device.Id;
            RenveDex.Managers.ConfigManager.Save();
        }

        private void SaveSelectedOutputDevice(RenveDex.Audio.AudioDevice device) {
            RenveDex.Managers.LogManager.Instance.LogInfo("Saving DefaultOutputAudioDevice to ", device.Id);
            RenveDex.Managers.ConfigManager.AppSettings.DefaultOutputAudioDevice = device.Id;
            RenveDex.Managers.ConfigManager.Save();
        }

        /// <summary>
        /// Overload for the singleton device type, with the same write-and-save steps.
        /// </summary>
        private void SaveSelectedInputDevice(RenveDex.AudioSingleton.AudioDevice device) {
            RenveDex.Managers.LogManager.Instance.LogInfo("Saving DefaultInputAudioDevice to ", device.Id);
            RenveDex.Managers.ConfigManager.AppSettings.DefaultInputAudioDevice = device.Id;
            RenveDex.Managers.ConfigManager.Save();
        }

        private void SaveSelectedOutputDevice(RenveDex.AudioSingleton.AudioDevice device) {
            RenveDex.Managers.LogManager.Instance.LogInfo("Saving DefaultOutputAudioDevice to ", device.Id);
            RenveDex.Managers.ConfigManager.AppSettings.DefaultOutputAudioDevice = device.Id;
            RenveDex.Managers.ConfigManager.Save();
        }

        private RenveDex.Audio.AudioDevice GetSystemDefaultInputDevice() {
            var audioClient = RenveDex.Audio.AudioClient.StaticAudioClient;
            if (audioClient == null)
                return null;

            var audioDevices = audioClient.GetAudioDevices();
            // An empty array returns null here; FirstOrDefault below would also give null for it.
            if (audioDevices == null || audioDevices.Count() < 1)
                return null;

            // The first device flagged as both system default and input wins; null when none is
            // flagged.
            return audioDevices
                .Where(x => x.IsSystemDefaultDevice && x.IsInputDevice)
                .FirstOrDefault();
        }

        private RenveDex.Audio.AudioDevice GetSystemDefaultOutputDevice() {
            var audioClient = RenveDex.Audio.AudioClient.StaticAudioClient;
            if (audioClient == null)
                return null;

            var audioDevices = audioClient.GetAudioDevices();
            if (audioDevices == null || audioDevices.Count() < 1)
                return null;

            // Null when no listed device is flagged as both system default and output.
            return audioDevices
                .Where(x => x.IsSystemDefaultDevice && x.IsOutputDevice)
                .FirstOrDefault();
        }

        /// <summary>
        /// Queries the singleton client directly with no null checks on the returned list; null
        /// when no system default input device is listed.
        /// </summary>
        private RenveDex.AudioSingleton.AudioDevice GetSystemDefaultInputDeviceSingleton() {
            return RenveDex.AudioSingleton.AudioClient.Instance.GetAudioDevices()
                .Where(x => x.IsSystemDefaultDevice && x.IsInputDevice)
                .FirstOrDefault();
        }

        #endregion
    }
}
