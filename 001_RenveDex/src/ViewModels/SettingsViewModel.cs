/*
 * Backs the settings window. It loads saved local options from ConfigManager, lists audio and
 * video devices, and fetches profile settings, dial-in numbers, e-mail addresses, contacts and
 * delegates from the server through EvmevoRepository success and error callbacks. Audio work runs
 * through one of two parallel paths, the original AudioClient or the singleton AudioClient. The
 * same FeatureManager flag picks the path on every load and every save. Local toggles are written
 * to ConfigManager and saved as soon as they change. The profile settings are sent to the server
 * as one object on every change, and the visible values are reset from the original* fields if
 * that request fails. Device choices are applied only when DoneCommand runs, and Dispose detaches
 * the device-change handler registered in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenveDex.Audio;
using AudioDevice = RenveDex.Audio.AudioDevice;
using RenveDex.Managers;
using RenveDex.Events;
using System.Collections.ObjectModel;
using RenveDex.Video;
using System.Windows.Input;
using RenveDex.Helpers;
using System.Windows;
using RenveDex.Models;
using System.Reflection;
using RenveDex.Models.Repositories;
using System.Configuration;
using System.IO;
using RenveDex.Controls;
using RenveDex.Properties;
using AudioDeviceUtil;

namespace RenveDex.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// The two "same as system" entries are sentinels with id "1" and are always placed first
        /// in the input and output lists. The loaders fall back to them, and a saved device id of
        /// "1" keeps them selected. The save methods replace id "1" with the current system default
        /// device's id before passing ids to the audio client.
        /// </summary>
        private readonly AudioDevice inputSameAsSystem = new AudioDevice(Constants.SAMEASSYSTEM, "1", 5);
        private readonly AudioDevice outputSameAsSystem = new AudioDevice(Constants.SAMEASSYSTEM, "1", 6);

        /// <summary>
        /// The same sentinels for the singleton audio client. That client uses its own AudioDevice
        /// type and its own collections, so the two paths never mix entries.
        /// </summary>
        private readonly RenveDex.AudioSingleton.AudioDevice inputSameAsSystemSingleton = new RenveDex.AudioSingleton.AudioDevice(Constants.SAMEASSYSTEM, "1", 5);
        private readonly RenveDex.AudioSingleton.AudioDevice outputSameAsSystemSingleton = new RenveDex.AudioSingleton.AudioDevice(Constants.SAMEASSYSTEM, "1", 6);

        /// <summary>
        /// Placeholder used as the only list entry and as the selection when no capture device is
        /// found. Its id is an empty string.
        /// </summary>
        private readonly VideoCaptureDevice noWebcamDetected = new VideoCaptureDevice(Constants.NOWEBCAMDETECTED, string.Empty, 0);
        /// <summary>
        /// Device lists for the original audio client path. Each load clears and refills these same
        /// collection objects, so anything bound to them sees the change without a property
        /// notification.
        /// </summary>
        private  ObservableCollection<AudioDevice> inputDevices = new ObservableCollection<AudioDevice>();
        private  ObservableCollection<AudioDevice> outputDevices = new ObservableCollection<AudioDevice>();

        private  ObservableCollection<RenveDex.AudioSingleton.AudioDevice> inputDevicesSingleton = new ObservableCollection<RenveDex.AudioSingleton.AudioDevice>();
        private  ObservableCollection<RenveDex.AudioSingleton.AudioDevice> outputDevicesSingleton = new ObservableCollection<RenveDex.AudioSingleton.AudioDevice>();

        /// <summary>
        /// A plain List, so adding or removing items raises no notification. The loaders raise a
        /// VideoCaptureDevices change themselves after filling it.
        /// </summary>
        private List<VideoCaptureDevice> videoCaptureDevices = new List<VideoCaptureDevice>();
        /// <summary>
        /// Values as last confirmed by the server. When a save to the server fails,
        /// UpdateProfileSettings restores the visible properties from these fields.
        /// </summary>
        private Models.DialIn originalDialin;
        private bool originalUsePersonalizedPIN;
        private bool originalIsAutomaticallyInviteGuests;
        private bool originalShowTips;

        /// <summary>
        /// Kept in a field so Dispose can detach the handler that reloads the device lists.
        /// </summary>
        AudioDeviceManager audioManager;
        private AudioDevice selectedInputDevice;
        private AudioDevice selectedOutputDevice;

        private RenveDex.AudioSingleton.AudioDevice selectedInputDeviceSingleton;
        private RenveDex.AudioSingleton.AudioDevice selectedOutputDeviceSingleton;

        /// <summary>
        /// Defaults used only until the constructor overwrites them from ConfigManager.
        /// </summary>
        private bool isAutoGainChecked = true;
        private bool isAlwaysUseMicAndSpeakersChecked;
        private bool isEnhancedEchoCancellationChecked;
        private bool isCallThisDevice = true;
        private bool isPlayCallRingtone = true;
        private bool needBlinkApplicationIcon;
        private bool isConferenceRoomComputer;
        private bool isSuppressNotifications;
        private bool shouldPopOutVideo;

        #region Audio and Video

        /// <summary>
        /// Most saved values are copied through the public setters, and each of those setters also
        /// writes the value back to ConfigManager and calls Save. Constructing the view model
        /// therefore saves the configuration several times before any loading starts.
        /// </summary>
        public SettingsViewModel()
        {
            this.IsAlwaysUseMicAndSpeakersChecked = ConfigManager.AppSettings.AlwaysUseMicAndSpeakers;
            this.IsEnhancedEchoCancellationChecked = ConfigManager.AppSettings.EnhancedEchoCancel;
            this.IsAutoGainChecked = ConfigManager.AppSettings.AutoGain;
            this.NeedBlinkApplicationIcon = ConfigManager.AppSettings.NeedBlinkApplicationIcon;
            // These two are written to the fields, not the properties. Going through
            // IsConferenceRoomComputer would show the enable-confirmation dialog whenever the
            // saved value is true, and both setters would save the configuration again.
            this.isConferenceRoomComputer = ConfigManager.AppSettings.IsConferenceRoomComputer;
            this.shouldPopOutVideo = ConfigManager.AppSettings.ShouldPopOutVideo;
            this.IsSuppressNotifications = ConfigManager.AppSettings.IsSuppressNotifications;
            this.IsCallThisDevice = ConfigManager.AppSettings.CallThisDevice;
            this.IsPlayCallRingtone = ConfigManager.AppSettings.PlayCallRingtone;
            // The More tab is shown only in hybrid mode; the value is read once here and not
            // refreshed later.
            this.ShowMoreTab = Managers.UserManager.Instance.IsHybridMode;

            // The profile settings, dial-in numbers and e-mail addresses arrive through callbacks,
            // so the rest of the constructor runs before they are loaded.
            this.LoadSettings();
            this.LoadEmails();
            this.LoadAudioDevices();
            this.LoadVideoDevices();

            // The listener is attached after the first device load, so only later device changes
            // trigger a reload.
            this.SetupDeviceListener();
        }

        /// <summary>
        /// Always the negation of IsAudioSingletonEnabled. Both read the same feature flag on every
        /// access, so exactly one of the two device-picker sets reports as enabled.
        /// </summary>
        public bool IsAudioOriginalEnabled
        {
            get { 
                return !Managers.FeatureManager.Instance.GetIsSingletonAudioClientEnabled();
            }
        }

        public bool IsAudioSingletonEnabled
        {
            get
            {
                return Managers.FeatureManager.Instance.GetIsSingletonAudioClientEnabled();
            }
        }

        /// <summary>
        /// Any exception while creating or registering the AudioDeviceManager is logged and
        /// swallowed. The window still opens, but device changes then do not refresh the lists.
        /// </summary>
        private void SetupDeviceListener()
        {
            try
            {
                this.audioManager = new AudioDeviceManager();
                this.audioManager.RegisterForNotification = true;
                this.audioManager.AudioDeviceEvent += new EventHandler<AudioDeviceNotificationEventArgs>(audioManager_AudioDeviceEvent);
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError("Error Setting up Device Listener. " + ex.Message);
            }
        }

        /// <summary>
        /// Any device notification rebuilds the lists for whichever audio path the feature flag
        /// selects at that moment. The current selections survive because the loaders pick a device
        /// only while the selection is null.
        /// </summary>
        void audioManager_AudioDeviceEvent(object sender, AudioDeviceNotificationEventArgs e)
        {
            this.LoadAudioDevices();
        }

        /// <summary>
        /// Runs only for a signed-in profile that has an id; otherwise nothing is requested and
        /// IsNotBusy keeps its value. The dial-in list is requested inside the profile-settings
        /// success callback, so the saved preferred dial-in is available when the list arrives.
        /// </summary>
        private void LoadSettings()
        {
            var profile = UserManager.Instance.GetUser();
            if (profile != null && !String.IsNullOrEmpty(profile.Id))
            {
                EvmevoRepository<ProfileSettings>.Instance.Get(
                    new ProfileSettings { Profile = profile },
                    null,
                    (profileSettings) =>
                    {
                        LogManager.Instance.LogInfo($"SettingsViewModel:Successfully loaded profile_settings");

                        // Copies the server values onto the cached profile so other readers of the
                        // user's ProfileSettings see them.
                        profile.ProfileSettings.InviteUnregisteredAttendeesSetting = profileSettings.InviteUnregisteredAttendeesSetting;
                        profile.ProfileSettings.UsePersonalizedPINSetting = profileSettings.UsePersonalizedPINSetting;

                        // bind view model
                        usePersonalizedPIN = profileSettings.UsePersonalizedPINSetting;
                        originalUsePersonalizedPIN = usePersonalizedPIN;

                        this.isAutomaticallyInviteGuests = profileSettings.InviteUnregisteredAttendeesSetting;
                        originalIsAutomaticallyInviteGuests = this.isAutomaticallyInviteGuests;

                        this.RaisePropertyChanged(() => this.UsePersonalizedPIN);
                        this.RaisePropertyChanged(() => this.IsAutomaticallyInviteGuests);

                        EvmevoRepository<DialIn>.Instance.Load(
                            null,
                            null,
                            (dialInNumbers) =>
                                {
                                    var list = new List<DialIn>();
                                    foreach (var number in dialInNumbers)
                                    {
                                        list.Add(number);
                                    }

                                    // Entries whose DisplayString starts with "United States" come
                                    // first, because false sorts before true. Each group is then
                                    // sorted alphabetically. Example: "Canada", "United States -
                                    // New York", "Austria" become "United States - New York",
                                    // "Austria", "Canada".
                                    this.DialInNumbers = list.OrderBy(i => !i.DisplayString.StartsWith("United States")).ThenBy(i => i.DisplayString).ToList();
                                    if (DialInNumbers.Count != 0)
                                    {
                                        // The preferred number saved on the server is kept when
                                        // it is in the list. Otherwise the first sorted entry
                                        // becomes preferred, and that assignment goes through the
                                        // setter, which saves it to the server.
                                        preferredDialIn = this.DialInNumbers.FirstOrDefault(d => d.DisplayString == profileSettings.PreferredDialinIso);
                                        if (preferredDialIn == null)
                                        {
                                            this.PreferredDialIn = DialInNumbers[0];
                                        }
                                        this.originalDialin = this.PreferredDialIn;
                                        // The warning shows when the preferred number differs from
                                        // the first sorted entry's number. In the example above, a
                                        // saved "Austria" turns it on and the first US entry
                                        // leaves it off.
                                        NeedShowWarning = !string.Equals(PreferredDialIn.Number, this.DialInNumbers[0].Number);

                                        this.RaisePropertyChanged(() => this.PreferredDialIn);
                                    }
                                    // On the success path IsNotBusy becomes true only after both
                                    // the profile-settings and dial-in requests finish; either
                                    // error callback also sets it.
                                    IsNotBusy = true;
                                },
                               (err) =>
                                    {
                                        IsNotBusy = true;
                                        err.ShowGeneralError(false);
                                        LogManager.Instance.LogError("Error loading dialins......" + err.Message);

                                    },
                               true);
                    },
                    (err) =>
                    {
                        LogManager.Instance.LogError("Error loading profile_settings..." + err.Message);
                        IsNotBusy = true;
                        err.ShowGeneralError(false);
                    },
                    true);
            }
        }

        /// <summary>
        /// Each call replaces the whole list. OnAddMember, OnMakePrimary and OnRemoveMember call it
        /// after each server change instead of editing the list locally, so the list always mirrors
        /// the server's answer.
        /// </summary>
        private void LoadEmails()
        {
            EvmevoRepository<Email>.Instance.Load(
                null,
                null,
                (returnedEmails) =>
                    {
                        LogManager.Instance.LogInfo("SettingsViewModel: Successfully loaded ", returnedEmails.Count, " emails");

                        UIRunner.Instance.BeginInvoke(() =>
                        {
                            // The collection is cleared and refilled on the UI dispatcher because
                            // the view binds to it.
                            this.Emails.Clear();
                            foreach (var email in returnedEmails)
                            {
                                // Equivalent to dropping only emails that are both pending and
                                // verified. A confirmed address is shown, and a pending unverified
                                // one is shown so its verification can be resent. A pending
                                // address that reports verified is hidden.
                                if (!email.Pending || (email.Pending && !email.IsVerified))
                                {
                                    this.emails.Add(email);
                                }
                            }
                        });

                        IsNotBusy = true;
                    },
                (err) =>
                    {
                        LogManager.Instance.LogError("Error loading emails..." + err.Message);
                        IsNotBusy = true;
                        err.ShowGeneralError(false);
                    },
                true);
        }

        /// <summary>
        /// The feature flag is read on every call, so two loads can take different paths.
        /// SaveDevices reads the same flag to decide which pair of selections to apply.
        /// </summary>
        private void LoadAudioDevices()
        {
            if (Managers.FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
            {
                this.LoadAudioDevicesSingleton();
            } else
            {
                this.LoadAudioDevicesOriginal();
            }
        }

        /// <summary>
        /// Each list is built as the sentinel first, followed by every device the client reports in
        /// that direction. A device flagged as both input and output appears in both lists.
        /// </summary>
        private void LoadAudioDevicesSingleton()
        {
            //get default inout/output device an save them
            var defaultInputDevice = ConfigManager.AppSettings.DefaultInputAudioDevice;
            var defaultOutputDevice = ConfigManager.AppSettings.DefaultOutputAudioDevice;

            RenveDex.AudioSingleton.AudioDevice[] devices = new RenveDex.AudioSingleton.AudioDevice[1];

            UIRunner.Instance.Invoke(() =>
            {
                this.InputDevicesSingleton.Clear();
                this.InputDevicesSingleton.Add(this.inputSameAsSystemSingleton);

                this.OutputDevicesSingleton.Clear();
                this.OutputDevicesSingleton.Add(this.outputSameAsSystemSingleton);

                devices = RenveDex.AudioSingleton.AudioClient.Instance.GetAudioDevices();

                foreach (var device in devices.Where(x => x.IsInputDevice))
                {
                    this.InputDevicesSingleton.Add(device);

                    #region save audio device

                    //there is no saved audio device so use system default
                    if (this.SelectedInputDeviceSingleton == null && defaultInputDevice != "1")
                    {
                        if ((string.IsNullOrEmpty(defaultInputDevice) && device.IsSystemDefaultDevice) || defaultInputDevice == device.Id)
                        {
                            this.selectedInputDeviceSingleton = device;
                        }
                    }

                    #endregion
                }

                // This fallback guarantees a non-null selection after every load. The save path
                // reads Id from the selection without its own null check.
                if (this.SelectedInputDeviceSingleton == null)
                    this.selectedInputDeviceSingleton = this.inputSameAsSystemSingleton;

                foreach (var device in devices.Where(x => x.IsOutputDevice))
                {
                    this.OutputDevicesSingleton.Add(device);

                    if (this.SelectedOutputDeviceSingleton == null && defaultOutputDevice != "1")
                    {
                        if ((string.IsNullOrEmpty(defaultOutputDevice) && device.IsSystemDefaultDevice) || defaultOutputDevice == device.Id)
                        {
                            this.selectedOutputDeviceSingleton = device;
                        }
                    }
                }

                if (this.SelectedOutputDeviceSingleton == null)
                    this.selectedOutputDeviceSingleton = this.outputSameAsSystemSingleton;
            });

            // The selections were written to backing fields inside the block, so their change
            // notifications are raised here.
            this.RaisePropertyChanged(() => this.SelectedInputDeviceSingleton);
            this.RaisePropertyChanged(() => this.SelectedOutputDeviceSingleton);
        }

        /// <summary>
        /// Same algorithm as LoadAudioDevicesSingleton, for the original client, which may be
        /// absent.
        /// </summary>
        private void LoadAudioDevicesOriginal()
        {
            //get default inout/output device an save them
            var defaultInputDevice = ConfigManager.AppSettings.DefaultInputAudioDevice;
            var defaultOutputDevice =  ConfigManager.AppSettings.DefaultOutputAudioDevice;

            RenveDex.Audio.AudioDevice[] devices = new RenveDex.Audio.AudioDevice[1];
            // The static client is read once, outside the UI block, and is null when the original
            // audio client isn't available.
            var audioClient = RenveDex.Audio.AudioClient.StaticAudioClient;

            UIRunner.Instance.Invoke(() =>
            {
                this.InputDevices.Clear();
                this.InputDevices.Add(this.inputSameAsSystem);

                this.OutputDevices.Clear();
                this.OutputDevices.Add(this.outputSameAsSystem);

                // Without a client the lists hold only the sentinels. Both selections are forced
                // back to them, replacing any earlier selection.
                if (audioClient == null)
                {
                    LogManager.Instance.LogInfo("Audio Client not available, audio devices will not be loaded.");

                    this.selectedInputDevice = this.inputSameAsSystem;
                    this.selectedOutputDevice = this.outputSameAsSystem;

                    return;
                }

                devices = audioClient.GetAudioDevices();

                foreach (var device in devices.Where(x => x.IsInputDevice))
                {
                    this.InputDevices.Add(device);

                    #region save audio device

                    //there is no saved audio device so use system default
                    if (this.SelectedInputDevice == null && defaultInputDevice != "1")
                    {
                        if ((string.IsNullOrEmpty(defaultInputDevice) && device.IsSystemDefaultDevice) || defaultInputDevice == device.Id)
                        {
                            this.selectedInputDevice = device;
                        }
                    }

                    #endregion
                }

                if (this.SelectedInputDevice == null)
                    this.selectedInputDevice = this.inputSameAsSystem;

                foreach (var device in devices.Where(x => x.IsOutputDevice))
                {
                    this.OutputDevices.Add(device);

                    if (this.SelectedOutputDevice == null && defaultOutputDevice != "1")
                    {
                        if ((string.IsNullOrEmpty(defaultOutputDevice) && device.IsSystemDefaultDevice) || defaultOutputDevice == device.Id)
                        {
                            this.selectedOutputDevice = device;
                        }
                    }
                }

                if (this.SelectedOutputDevice == null)
                    this.selectedOutputDevice = this.outputSameAsSystem;
            });

            this.RaisePropertyChanged(() => this.SelectedInputDevice);
            this.RaisePropertyChanged(() => this.SelectedOutputDevice);
        }

        
        /// <summary>
        /// Selection rules: an existing selection is kept as it is. Otherwise the device whose Id
        /// equals the saved DefaultVideoCaptureDevice is chosen, and failing that the first device.
        /// With no devices, the placeholder becomes both the only entry and the selection.
        /// </summary>
        private void LoadVideoDevices()
        {
            this.VideoCaptureDevices.Clear();
            foreach (var device in VideoClient.GetVideoCaptureDevices())
            {
                this.VideoCaptureDevices.Add(device);
            }

            // Only a null selection is resolved here; a selection from an earlier call is not
            // checked against the new list.
            if (this.SelectedVideoCaptureDevice == null && this.VideoCaptureDevices.Any())
            {
                this.SelectedVideoCaptureDevice = this.VideoCaptureDevices.FirstOrDefault(x => x.Id == Managers.ConfigManager.AppSettings.DefaultVideoCaptureDevice);
                if (this.SelectedVideoCaptureDevice == null)
                {
                    this.SelectedVideoCaptureDevice = this.videoCaptureDevices[0];
                }
            }

            // An empty list replaces whatever was selected with the placeholder.
            if (this.VideoCaptureDevices.Count == 0)
            {
                this.VideoCaptureDevices.Add(this.noWebcamDetected);
                this.SelectedVideoCaptureDevice = this.noWebcamDetected;
            }

            this.RaisePropertyChanged(() => this.VideoCaptureDevices);
            this.RaisePropertyChanged(() => this.SelectedVideoCaptureDevice);
        }

        public ObservableCollection<AudioDevice> InputDevices
        {
            get { return this.inputDevices; }
        }

        public ObservableCollection<AudioDevice> OutputDevices
        {
            get { return this.outputDevices; }
        }

        public AudioDevice SelectedInputDevice
        {
            get
            {
                return this.selectedInputDevice;
            }
            set
            {
                this.selectedInputDevice = value;
                this.RaisePropertyChanged(() => this.SelectedInputDevice);
            }
        }

        public AudioDevice SelectedOutputDevice
        {
            get
            {
                return this.selectedOutputDevice;
            }
            set
            {
                this.selectedOutputDevice = value;
                this.RaisePropertyChanged(() => this.SelectedOutputDevice);
            }
        }

        public ObservableCollection<RenveDex.AudioSingleton.AudioDevice> InputDevicesSingleton
        {
            get { return this.inputDevicesSingleton; }
        }

        public ObservableCollection<RenveDex.AudioSingleton.AudioDevice> OutputDevicesSingleton
        {
            get { return this.outputDevicesSingleton; }
        }

        public RenveDex.AudioSingleton.AudioDevice SelectedInputDeviceSingleton
        {
            get
            {
                return this.selectedInputDeviceSingleton;
            }
            set
            {
                this.selectedInputDeviceSingleton = value;
                this.RaisePropertyChanged(() => this.SelectedInputDeviceSingleton);
            }
        }

        public RenveDex.AudioSingleton.AudioDevice SelectedOutputDeviceSingleton
        {
            get
            {
                return this.selectedOutputDeviceSingleton;
            }
            set
            {
                this.selectedOutputDeviceSingleton = value;
                this.RaisePropertyChanged(() => this.SelectedOutputDeviceSingleton);
            }
        }

        public List<VideoCaptureDevice> VideoCaptureDevices
        {
            get { return this.videoCaptureDevices; }
            set
            {
                this.videoCaptureDevices = value;
                this.RaisePropertyChanged(() => this.VideoCaptureDevices);
            }
        }

        /// <summary>
        /// Initializes the list of Video Capture Devices shown in the Settings Dialog.
        /// Used when showing the Settings Dialog in the Meeting.  This is called instead
        /// of LoadVideoDevices, which tries to use the default video device.  If the default
        /// is already in use by the Meeting, a prompt to use the device will show.
        /// </summary>
        public void InitVideoDevices()
        {
            this.VideoCaptureDevices.Clear();
            foreach (var device in VideoClient.GetVideoCaptureDevices())
            {
                this.VideoCaptureDevices.Add(device);
            }

            // Takes the device the video client is currently using, not the saved default. Unlike
            // LoadVideoDevices, an empty list gets no placeholder and no change notifications are
            // raised here.
            if (this.SelectedVideoCaptureDevice == null && this.VideoCaptureDevices.Any())
            {
                this.SelectedVideoCaptureDevice = VideoClient.GetCurrentVideoCaptureDevice();
            }
        }

        /// <summary>
        /// Auto-property with no change notification. The loaders raise the
        /// SelectedVideoCaptureDevice change themselves after setting it.
        /// </summary>
        public VideoCaptureDevice SelectedVideoCaptureDevice
        {
            get;
            set;
        }

        /// <summary>
        /// Pattern used by the local toggles below: SetValueAndRaiseEvent updates the field and
        /// notifies the view. The value is then written to ConfigManager.AppSettings and saved at
        /// once, so each click persists without waiting for DoneCommand.
        /// </summary>
        public bool IsAlwaysUseMicAndSpeakersChecked
        {
            get
            {
                return this.isAlwaysUseMicAndSpeakersChecked;
            }
            set
            {
                this.SetValueAndRaiseEvent(ref this.isAlwaysUseMicAndSpeakersChecked, value, () => this.IsAlwaysUseMicAndSpeakersChecked);

                Managers.ConfigManager.AppSettings.AlwaysUseMicAndSpeakers = value;
                Managers.ConfigManager.Save();
            }
        }

        public bool IsEnhancedEchoCancellationChecked
        {
            get
            {
                return this.isEnhancedEchoCancellationChecked;
            }
            set
            {
                this.SetValueAndRaiseEvent(ref this.isEnhancedEchoCancellationChecked, value, () => this.IsEnhancedEchoCancellationChecked);

                Managers.ConfigManager.AppSettings.EnhancedEchoCancel = value;
                Managers.ConfigManager.Save();
            }
        }

        public bool IsAutoGainChecked
        {
            get
            {
                return this.isAutoGainChecked;
            }
            set
            {
                this.SetValueAndRaiseEvent(ref this.isAutoGainChecked, value, () => this.IsAutoGainChecked);

                Managers.ConfigManager.AppSettings.AutoGain = value;
                Managers.ConfigManager.Save();
            }
        }

        public bool NeedBlinkApplicationIcon
        {
            get
            {
                return this.needBlinkApplicationIcon;
            }
            set
            {
                this.SetValueAndRaiseEvent(ref this.needBlinkApplicationIcon, value, () => this.NeedBlinkApplicationIcon);

                Managers.ConfigManager.AppSettings.NeedBlinkApplicationIcon = value;
                Managers.ConfigManager.Save();
            }
        }

        public bool IsConferenceRoomComputer
        {
            get
            {
                return this.isConferenceRoomComputer;
            }
            set
            {
                // Only a change from false to true asks for confirmation. The dialog callback sets
                // the captured setter argument to false when any button other than index 0, the
                // enable button, is returned.
                if (value && !this.isConferenceRoomComputer)
                {
                    // setting value to true, show confirm dialog
                    DialogHelper.Instance.ShowDialogEx(null,
                                                     Resources.SettingsViewModel_IsConferenceRoomComputer_Run_Evmevo_in_Conference_Room_Mode,
                                                     string.Empty,
                                                     Resources.SettingsViewModel_IsConferenceRoomComputer_,
                                                     new string[] { Resources.SettingsViewModel_IsConferenceRoomComputer_Enable_Conference_Room_Mode, Resources.SettingsViewModel_IsConferenceRoomComputer_Cancel },
                                                     Resources.worktalk_icon,
                                                     ret =>
                                                     {
                                                         if (ret != 0)
                                                         {
                                                             value = false;
                                                         }
                                                     },
                                                     null,
                                                     0);
                }
                else if (!value)
                {
                    // Turning conference-room mode off also turns video pop-out off, and that
                    // change is saved through the ShouldPopOutVideo setter.
                    this.ShouldPopOutVideo = false;
                }

                // The field and the config are updated with whatever value holds after the branch
                // above. Setting true while the mode is already on shows no dialog and just saves
                // again.
                this.SetValueAndRaiseEvent(ref this.isConferenceRoomComputer, value, () => this.IsConferenceRoomComputer);

                Managers.ConfigManager.AppSettings.IsConferenceRoomComputer = value;
                Managers.ConfigManager.Save();
            }
        }

        public bool IsSuppressNotifications
        {
            get
            {
                return this.isSuppressNotifications;
            }
            set
            {
                this.SetValueAndRaiseEvent(ref this.isSuppressNotifications, value, () => this.IsSuppressNotifications);

                Managers.ConfigManager.AppSettings.IsSuppressNotifications = value;
                Managers.ConfigManager.Save();
            }
        }

        public bool ShouldPopOutVideo
        {
            get
            {
                return this.shouldPopOutVideo;
            }
            set
            {
                this.SetValueAndRaiseEvent(ref this.shouldPopOutVideo, value, () => this.ShouldPopOutVideo);

                Managers.ConfigManager.AppSettings.ShouldPopOutVideo = value;
                Managers.ConfigManager.Save();
            }
        }

        public bool IsCallThisDevice
        {
            get
            {
                return this.isCallThisDevice;
            }
            set
            {
                this.SetValueAndRaiseEvent(ref this.isCallThisDevice, value, () => this.IsCallThisDevice);

                Managers.ConfigManager.AppSettings.CallThisDevice = value;
                Managers.ConfigManager.Save();
            }
        }

        public bool IsPlayCallRingtone
        {
            get
            {
                return this.isPlayCallRingtone;
            }
            set
            {
                this.SetValueAndRaiseEvent(ref this.isPlayCallRingtone, value, () => this.IsPlayCallRingtone);

                Managers.ConfigManager.AppSettings.PlayCallRingtone = value;
                Managers.ConfigManager.Save();
            }
        }

        /// <summary>
        /// Builds a new list on every read from the public properties of the AppSettings object.
        /// Only bool, int and string properties are kept, because SaveConfigValue can convert text
        /// only to those types.
        /// </summary>
        public List<PropertyInfo> SettingsKeys
        {
            get
            {
                var keys = new List<PropertyInfo>();
                foreach (var key in Managers.ConfigManager.AppSettings.GetType().GetProperties())
                {
                    if (key.PropertyType == typeof(bool) ||
                        key.PropertyType == typeof(int) ||
                        key.PropertyType == typeof(string))
                    {
                        keys.Add(key);
                    }
                }

                return keys;
            }
        }

        private PropertyInfo selectedProperty;

        /// <summary>
        /// Raises PropertyText rather than SelectedProperty, so the text box shows the chosen
        /// setting's current value.
        /// </summary>
        public PropertyInfo SelectedProperty
        {
            get { return this.selectedProperty; }
            set
            {
                this.selectedProperty = value;
                this.RaisePropertyChanged(() => this.PropertyText);
            }
        }

        #endregion

        #region DialIns

        private bool needShowWarning;

        /// <summary>
        /// True when the chosen dial-in number differs from a reference number. At load the
        /// reference is the first sorted entry; in SelectSelfItemCommand and after a failed save it
        /// is the first "United States" entry that has a number.
        /// </summary>
        public bool NeedShowWarning
        {
            get { return this.needShowWarning; }
            set 
            {
                needShowWarning = value;
                this.RaisePropertyChanged(() => this.NeedShowWarning);
            }
        }

        private List<DialIn> dialInNumbers = new List<DialIn>();

        /// <summary>
        /// Always replaced as a whole list, never edited in place, so the setter's notification is
        /// what refreshes the view.
        /// </summary>
        public List<DialIn> DialInNumbers
        {
            get { return this.dialInNumbers; }
            set
            {
                this.dialInNumbers = value;
                this.RaisePropertyChanged(() => this.DialInNumbers);
            }
        }

        private DialIn preferredDialIn = null;

        /// <summary>
        /// Every assignment sends all profile settings to the server. This includes the automatic
        /// one in LoadSettings when the saved dial-in isn't in the list.
        /// </summary>
        public DialIn PreferredDialIn
        {
            get { return this.preferredDialIn; }
            set 
            {
                SetPreferredDialIn(value);
            }
        }

        public void SetPreferredDialIn(Models.DialIn dialin)
        {
            this.preferredDialIn = dialin;
            this.SetAndUpdateAllProfileSettings();
        }

        /// <summary>
        /// Reads through the AppSettings indexer by property name. The text is empty when nothing
        /// is selected or the value is null. A bool setting holding true yields "True", which
        /// bool.Parse accepts when it is saved back.
        /// </summary>
        public string PropertyText
        {
            get
            {
                string text = string.Empty;
                if (this.SelectedProperty != null && Managers.ConfigManager.AppSettings[this.SelectedProperty.Name] != null)
                {
                    text = Managers.ConfigManager.AppSettings[this.SelectedProperty.Name].ToString();
                }

                return text;
            }
        }

        #endregion

        #region Add Emails

        private string _title = string.Empty;

        public string Title
        {
            get { return this._title; }
            set
            {
                this.SetValueAndRaiseEvent(ref this._title, value, () => this.Title);
            }
        }

        private ObservableCollection<Email> emails = new ObservableCollection<Email>();

        public ObservableCollection<Email> Emails
        {
            get { return this.emails; }
        }

        private Email selectedEmail = new Email();

        public Email SelectedEmail
        {
            get { return this.selectedEmail; }
            set
            {
                this.SetValueAndRaiseEvent(ref this.selectedEmail, value, () => this.SelectedEmail);
            }
        }

        private string addedEmail = string.Empty;

        public string AddedEmail
        {
            get { return this.addedEmail; }
            set
            {
                this.SetValueAndRaiseEvent(ref this.addedEmail, value, () => this.AddedEmail);
            }
        }

        /// <summary>
        /// Starts false. It is cleared before email and profile-settings requests and set back to
        /// true in their callbacks.
        /// </summary>
        private bool _isNotBusy;
        public bool IsNotBusy
        {
            get { return this._isNotBusy; }
            set
            {
                this.SetValueAndRaiseEvent<bool>(ref this._isNotBusy, value, () => this.IsNotBusy);
            }
        }

        /// <summary>
        /// False only while a CreateDelegateRelationship request is waiting for the server.
        /// </summary>
        private bool _canCloseView = true;
        public bool CanCloseView
        {
            get { return _canCloseView; }
            set
            {
                _canCloseView = value;
                RaisePropertyChanged(() => CanCloseView);
            }
        }
        #endregion

        #region Plugin
        /// <summary>
        /// Evaluated from the system checks on every read and never announced with a change
        /// notification.
        /// </summary>
        public bool ShowPluginTab
        {
            get
            {
                return SystemHelper.Instance.IsOutlookInstalled() && !SystemHelper.Instance.IsPluginInstalled();
            }
        }
        #endregion

        #region More

        private bool _showMoreTab;
        public bool ShowMoreTab
        {
            get { return _showMoreTab; }
            set
            {
                _showMoreTab = value;
                this.RaisePropertyChanged(() => this.ShowMoreTab);
            }
        }

        /// <summary>
        /// Write-only. Selecting the More tab doesn't display a tab: it asks WindowManager to close
        /// the window registered for this view model's type, then runs the script that opens the
        /// privacy settings popup. Setting false does nothing.
        /// </summary>
        public bool IsTabMoreSelected
        {
            set
            {
                if (value)
                {
                    //close setting window
                    WindowManager.Instance.CloseWindow(this.GetType());

                    //open privacy setting popup
                    JSInjectionHelper.EvaluateShowPrivacySettingScript();
                }
            }
        }

        private ObservableCollection<string> calendarAppliactionList = new ObservableCollection<string>();
        public ObservableCollection<string> CalendarAppliactionList
        {
            get { return calendarAppliactionList; }
        }

        /// <summary>
        /// False when no user is signed in.
        /// </summary>
        public bool IsMeetAtEvmevoEnabled
        {
            get
            {
                var profile = UserManager.Instance.GetUser();
                if (profile != null)
                {
                    return profile.IsMeetAtEvmevoEnabled;
                }

                return false;
            }
        }

        public bool HasDefaultCalendarAppliaction
        {
            get
            {
                return !string.IsNullOrEmpty(UserManager.Instance.GetDefaultCalendarApplication());
            }
        }

        /// <summary>
        /// Passes straight through to StartAtLoginHelper, with no stored field and no change
        /// notification.
        /// </summary>
        public bool StartAtLogin
        {
            get
            {
                return StartAtLoginHelper.GetStartAtLogin();
            }

            set
            {
                StartAtLoginHelper.UpdateStartAtLogin(value);
            }
        }

        #endregion

        #region Dev

        /// <summary>
        /// Shown only when the current user's feature list contains "alpha".
        /// </summary>
        public bool ShowDevTab
        {
            get
            {
                return UserManager.Instance.GetFeaturesForCurrentUser().Contains("alpha");
            }
        }
        #endregion

        public bool IsAutomaticallyInviteGuests
        {
            get
            {
                return this.isAutomaticallyInviteGuests;
            }
            set
            {
                SetAutomaticallyInviteGuests(value);
            }
        }

        /// <summary>
        /// Stores the value and sends all profile settings. UsePersonalizedPIN and ShowTips work
        /// the same way, so each toggle makes one Put request.
        /// </summary>
        private void SetAutomaticallyInviteGuests(bool value)
        {
            this.isAutomaticallyInviteGuests = value;
            this.SetAndUpdateAllProfileSettings();
        }

        public bool UsePersonalizedPIN
        {
            get
            {
                return this.usePersonalizedPIN;
            }
            set
            {
                SetUsePersonalizedPIN(value);
            }
        }

        private void SetUsePersonalizedPIN(bool value)
        {
            this.usePersonalizedPIN = value;
            this.SetAndUpdateAllProfileSettings();
        }

        private bool _isNotification;

        private bool isAutomaticallyInviteGuests;
        private bool usePersonalizedPIN = false;
        private bool showTips;
        private bool isLoadingData;
        private bool showDelegate;
        private Models.Contact _selectedContact;
        private DelegateContactViewModel _selectedDelegate;
        private bool _isMeetingTabSelected;
        private string _filteredText;
        private bool _shouldExtendSearch;
        private readonly ObservableCollection<Models.Contact> _allContacts = new ObservableCollection<Models.Contact>();
        private readonly ObservableCollection<DelegateContactViewModel> _delegateContacts = new ObservableCollection<DelegateContactViewModel>();

        public bool ShowTips
        {
            get
            {
                return this.showTips;
            }
            set
            {
                SetShowTips(value);
            }
        }

        private void SetShowTips(bool value)
        {
            this.showTips = value;
            this.SetAndUpdateAllProfileSettings();
        }

        #region SelectSelfItemCommand

        public ICommand SelectSelfItemCommand
        {
            get
            {
                // Each read makes a new command. It finds the first "United States" entry with a
                // number and shows the warning when the passed dial-in's number differs from that
                // entry's number.
                return new DelegateCommandWithParam<DialIn>((diaIn) =>
                    {
                        var dialIn = this.DialInNumbers.Find(x => (x.DisplayString.StartsWith("United States") && !string.IsNullOrEmpty(x.Number)));
                        NeedShowWarning = !string.Equals(diaIn.Number, dialIn.Number);
                    });
            }
        }

        #endregion


        #region AddMemberCommand

        public ICommand AddMemberCommand
        {
            get
            {
                // Each read creates a new DelegateCommand that pairs the handler with its
                // can-execute rule; the same holds for the other email commands below.
                return new DelegateCommand(
                    this.OnAddMember,
                    this.CanAddExecute);
            }
        }

        #endregion

        #region RemoveMemberCommand

        public ICommand RemoveMemberCommand
        {
            get
            {
                return new DelegateCommand(
                    this.OnRemoveMember,
                    this.CanRemoveMemberExecute);
            }
        }
        #endregion

        #region MakePrimaryCommand

        public ICommand MakePrimaryCommand
        {
            get
            {
                return new DelegateCommand(
                    this.OnMakePrimary,
                    this.CanMakePrimaryExecute);
            }
        }
        #endregion

        #region Done
        public ICommand DoneCommand
        {
            get
            {
                // Device choices made in the window take effect only here: SaveAndClose applies
                // them and then closes the window passed as the command parameter.
                return new DelegateCommandWithParam<Window>((win) =>
                    {
                        SaveAndClose(win);
                    });
            }
        }

        void SaveAndClose(Window win)
        {
            SaveDevices();
            win.Close();
        }

        void SaveDevices()
        {
            if (Managers.FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
            {
                this.SaveDevicesSingleton();
            } else
            {
                this.SaveDevicesOriginal();
            }
        }

        /// <summary>
        /// First the selected ids, sentinel "1" included, are saved to config so the next load
        /// restores the same choice. Then "1" is resolved to the current system default's id for
        /// the client. Example: sentinel input and output "spk-2" save "1" and "spk-2", then call
        /// SetDevices with the default microphone's id and "spk-2".
        /// </summary>
        void SaveDevicesOriginal()
        {
            try
            {
                string inputDeviceId = null, outputDeviceId = null;
                SaveSelectedInputDevice(this.selectedInputDevice);
                SaveSelectedOutputDevice(this.selectedOutputDevice);

                if (this.selectedInputDevice.Id == "1")
                {
                    //Get System default device
                    var defaultInputDevice = GetSystemDefaultInputDevice();
                    if (defaultInputDevice != null)
                    {
                        inputDeviceId = defaultInputDevice.Id;
                    }
                }
                else
                {
                    inputDeviceId = this.selectedInputDevice.Id;
                }

                if (this.selectedOutputDevice.Id == "1")
                {
                    //Get System default device
                    var defaultOutputDevice = GetSystemDefaultOutputDevice();
                    if (defaultOutputDevice != null)
                    {
                        outputDeviceId = defaultOutputDevice.Id;
                    }
                }
                else
                {
                    outputDeviceId = this.selectedOutputDevice.Id;
                }

                // SetDevices runs only when both ids resolve. If no system default is found for
                // either side, the audio client keeps its current devices while the config already
                // holds the new choices.
                if (!String.IsNullOrEmpty(inputDeviceId) && !String.IsNullOrEmpty(outputDeviceId))
                {
                    UIRunner.Instance.Invoke(() =>
                    {
                        RenveDex.Audio.AudioClient audioClient = RenveDex.Audio.AudioClient.StaticAudioClient;
                        if (audioClient != null)
                        {
                            audioClient.SetDevices(inputDeviceId, outputDeviceId);
                        }
                    });
                }


                // The video choice is announced with a VideoDeviceSetEvent and saved as
                // DefaultVideoCaptureDevice, the id LoadVideoDevices matches on the next load.
                if (this.SelectedVideoCaptureDevice != null)
                {
                    string deviceId = this.SelectedVideoCaptureDevice.Id;
                    Managers.EventManager.Instance.Send(new VideoDeviceSetEvent { VideoDevice = this.SelectedVideoCaptureDevice });
                    Managers.ConfigManager.AppSettings.DefaultVideoCaptureDevice = deviceId;
                    Managers.ConfigManager.Save();
                }
            }
            catch (Exception ex)
            {
                // An exception at any earlier step lands here: it is logged, not rethrown, and the
                // remaining steps, such as the video save, are skipped.
                LogManager.Instance.LogError("Error Saving devices. " + ex.Message);
            }
        }

        /// <summary>
        /// Mirrors SaveDevicesOriginal, using the singleton client and the overloads of the save
        /// helpers that take its device type.
        /// </summary>
        void SaveDevicesSingleton()
        {
            try
            {
                string inputDeviceId = null, outputDeviceId = null;
                SaveSelectedInputDevice(this.selectedInputDeviceSingleton);
                SaveSelectedOutputDevice(this.selectedOutputDeviceSingleton);

                if (this.selectedInputDeviceSingleton.Id == "1")
                {
                    //Get System default device
                    var defaultInputDevice = GetSystemDefaultInputDeviceSingleton();
                    if (defaultInputDevice != null)
                    {
                        inputDeviceId = defaultInputDevice.Id;
                    }
                }
                else
                {
                    inputDeviceId = this.selectedInputDeviceSingleton.Id;
                }

                if (this.selectedOutputDeviceSingleton.Id == "1")
                {
                    //Get System default device
                    var defaultOutputDevice = GetSystemDefaultOutputDeviceSingleton();
                    if (defaultOutputDevice != null)
                    {
                        outputDeviceId = defaultOutputDevice.Id;
                    }
                }
                else
                {
                    outputDeviceId = this.selectedOutputDeviceSingleton.Id;
                }

                if (!String.IsNullOrEmpty(inputDeviceId) && !String.IsNullOrEmpty(outputDeviceId))
                {
                    UIRunner.Instance.Invoke(() =>
                    {
                        RenveDex.AudioSingleton.AudioClient.Instance.SetDevices(inputDeviceId, outputDeviceId);
                    });
                }


                if (this.SelectedVideoCaptureDevice != null)
                {
                    string deviceId = this.SelectedVideoCaptureDevice.Id;
                    Managers.EventManager.Instance.Send(new VideoDeviceSetEvent { VideoDevice = this.SelectedVideoCaptureDevice });
                    Managers.ConfigManager.AppSettings.DefaultVideoCaptureDevice = deviceId;
                    Managers.ConfigManager.Save();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError("Error Saving devices. " + ex.Message);
            }
        }
        #endregion

        #region SaveCommand

        public ICommand SaveCommand
        {
            get
            {
                return new DelegateCommandWithParam<string>((text) =>
                {
                    SaveConfigValue(text);
                });
            }
        }

        private void SaveConfigValue(string text)
        {
            // Nothing happens without a selected property. The text is converted to the property's
            // type, such as "true" or "False" for bool and "42" for int. Text that doesn't parse
            // makes bool.Parse or int.Parse throw before Save runs.
            if (this.selectedProperty == null) return;

            if (this.selectedProperty.PropertyType == typeof(string))
            {
                Managers.ConfigManager.AppSettings[this.selectedProperty.Name] = text;
            }
            else if (this.selectedProperty.PropertyType == typeof(bool))
            {
                Managers.ConfigManager.AppSettings[this.selectedProperty.Name] = bool.Parse(text);
            }
            else if (this.selectedProperty.PropertyType == typeof(int))
            {
                Managers.ConfigManager.AppSettings[this.selectedProperty.Name] = int.Parse(text);
            }

            Managers.ConfigManager.Save();
        }
        #endregion

        #region CheckOnBoardTaskCommand
        public ICommand CheckOnBoardTaskCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    new OnboardingTaskEvent();
                    Managers.EventManager.Instance.Send(new OnboardingTaskEvent() { IsDevEvent = true });
                });
            }
        }
        #endregion

        #region Plugin
        public ICommand InstallPluginCommand
        {
            get
            {
                return new DelegateCommandWithParam<Window>((win) =>
                {
                    // When there is no profile, both checks are skipped. Otherwise a disabled
                    // InstallPlugin paywall setting or a missing StartMeeting permission shows its
                    // dialog and stops before the install. Passing both installs the Outlook
                    // plugin and closes the window.
                    Models.Profile profile = UserManager.Instance.GetUser();
                    if (profile != null)
                    {
                        if (profile.IsPaywallSettingDisabled(PaywallSettingEnum.InstallPlugin))
                        {
                            PaywallSettingHelper.ShowPaywallSettingDisabledDialog(Resources.SettingsViewModel_InstallPluginCommand_Evmevo_Pro_is_required_to_use_this_feature__Contact_sales_to_upgrade_or_start_a_free_trial_);
                            return;
                        }

                        if (!profile.IsPermissionEnabled(PermissionEnum.StartMeeting))
                        {
                            RolePermissionHelper.ShowRolePermissionDisabledDialog(Resources.SettingsViewModel_InstallPluginCommand_Your_administrator_has_disabled_scheduling_a_meeting_);
                            return;
                        }
                    }

                    SystemHelper.Instance.InstallOutlookPlugin(true);
                    win.Close();
                }, null);
            }
        }
        #endregion

        #region Email

        void OnAddMember()
        {
            IsNotBusy = false;
            // Trimmed the same way as in CanAddExecute. The new email is not added locally; the
            // server's list, fetched by LoadEmails, decides whether it shows.
            var addr = AddedEmail.Trim();
            EvmevoRepository<Email>.Instance.Create(
                new Email(addr),
                (email) =>
                 {
                     IsNotBusy = true;
                     // Pending and verified means the address is already registered, while pending
                     // and unverified means a verification email was sent. A result that isn't
                     // pending shows no dialog.
                     if (email.Pending)
                     {
                         if (email.IsVerified)
                         {
                             /// dialog of already verified
                             DialogHelper.Instance.ShowDialogEx(this,
                                                             Resources.SettingsViewModel_OnAddMember_Email_Already_Registered,
                                                             string.Format(Resources.SettingsViewModel_OnAddMember_, email.Address),
                                                             null,
                                                             new string[] { Resources.SettingsViewModel_OnAddMember_OK },
                                                             DialogHelper.InfoIcon, null, null);
                         }
                         else
                         {
                             /// dialog of need verification
                             DialogHelper.Instance.ShowDialogEx(this,
                                                             Resources.SettingsViewModel_OnAddMember_Verify_Your_Email_Address,
                                                             string.Format(Resources.SettingsViewModel_OnAddMember_An_email_has_been_sent_to__0__to_verify_you_own_the_email_address_, email.Address),
                                                             null,
                                                             new string[] { Resources.SettingsViewModel_OnAddMember_OK },
                                                             DialogHelper.InfoIcon, null, null);
                         }
                     }

                     LoadEmails(); //refresh(get new) a list of email even if result is pending, do not add it right away 
                     AddedEmail = string.Empty;
                 },
                (err) =>
                 {
                     LogManager.Instance.LogError("Error adding email..." + err.Message);
                     IsNotBusy = true;

                     // An HTTP 422 response is reported as an invalid address; any other error
                     // gets the general error dialog.
                     if (err.Code == 422)
                     {
                         /// dialog of valid email address
                         DialogHelper.Instance.ShowDialogEx(this,
                                                             Resources.SettingsViewModel_OnAddMember_Invalid_Email_Address,
                                                             Resources.SettingsViewModel_OnAddMember_Enter_a_valid_email_address_,
                                                             null,
                                                             new string[] { Resources.SettingsViewModel_OnAddMember_OK },
                                                             DialogHelper.ErrorIcon, null, null);
                     }
                     else
                     {
                         err.ShowGeneralError(true);
                     }
                 }, true);
        }

        void OnMakePrimary()
        {
            // The selection is read once, before the request starts.
            Email emailToProcess = this.SelectedEmail;
            IsNotBusy = false;

            emailToProcess.MakePrimary(
                (ok) =>
                {
                    IsNotBusy = true;
                    LoadEmails();
                },
                (err) =>
                {
                    LogManager.Instance.LogError("Error making primary email..." + err.Message);
                    IsNotBusy = true;
                    err.ShowGeneralError(true);
                });
        }

        void OnRemoveMember()
        {
            Email emailToProcess = this.SelectedEmail;

            IsNotBusy = false;
            EvmevoRepository<Email>.Instance.Delete(emailToProcess,
                () =>
                {
                    IsNotBusy = true;
                    LoadEmails();
                },
                (err) =>
                {
                    LogManager.Instance.LogError("Error deleting email..." + err.Message);
                    IsNotBusy = true;
                    err.ShowGeneralError(true);
                }, true, true, false);
        }

        /// <summary>
        /// Sends the full settings object. On success the current preferred dial-in becomes the
        /// rollback value. On failure an error dialog appears, and on the UI dispatcher the
        /// preferred dial-in, ShowTips, guest invitations and personalized PIN return to their
        /// original* values with notifications raised, so the view matches the last known server
        /// state.
        /// </summary>
        void UpdateProfileSettings(ProfileSettings profileSettings)
        {
            IsNotBusy = false;
            EvmevoRepository<ProfileSettings>.Instance.Put(
                 profileSettings,
                 (ok) =>
                 {
                     originalDialin = PreferredDialIn;

                     IsNotBusy = true;
                     LogManager.Instance.LogInfo("SettingsViewModel: Successfully updated profile settings");
                 },
                 (err) =>
                 {
                     IsNotBusy = true;

                     ShowUpdateProfileSettingsErrorDialog();
                     UIRunner.Instance.BeginInvoke(() =>
                     {
                         // The dial-in is rolled back only when a previous value exists and the
                         // list is loaded. The warning is then recomputed against the first
                         // "United States" entry that has a number.
                         if (originalDialin != null && DialInNumbers.Count != 0)
                         {
                             this.preferredDialIn = originalDialin;
                             var dialIn = this.DialInNumbers.Find(x => (x.DisplayString.StartsWith("United States") && !string.IsNullOrEmpty(x.Number)));
                             NeedShowWarning = !string.Equals(originalDialin.Number, dialIn.Number);

                             this.RaisePropertyChanged(() => this.PreferredDialIn);
                         }

                         this.showTips = this.originalShowTips;
                         this.RaisePropertyChanged(() => this.ShowTips);

                         this.isAutomaticallyInviteGuests = this.originalIsAutomaticallyInviteGuests;
                         this.RaisePropertyChanged(() => this.IsAutomaticallyInviteGuests);

                         this.usePersonalizedPIN = this.originalUsePersonalizedPIN;
                         this.RaisePropertyChanged(() => this.UsePersonalizedPIN);
                     });

                     LogManager.Instance.LogError("Error updating profile settings..." + err.Message);
                     err.ShowGeneralError(true);
                 },
                 true);
        }

        #region ResendEmailCommand

        public ICommand ResendEmailCommand
        {
            get
            {
                return new DelegateCommandWithParam<Email>(OnResendEmail);
            }
        }

        void OnResendEmail(Email email)
        {
            // Does nothing for an email without an id. On success a dialog names the address; the
            // email list is not reloaded.
            if (!String.IsNullOrEmpty(email.Id))
            {
                EvmevoRepository<EmailPrivateVerfication>.Instance.Create(
                    new EmailPrivateVerfication { EmailId = email.Id },
                    (ok) =>
                        {
                            LogManager.Instance.LogInfo("Successfully resend email...");
                            DialogHelper.Instance.ShowDialogEx(null,
                                                            Resources.SettingsViewModel_OnResendEmail_Resend_Email_Successful,
                                                            string.Format(Resources.SettingsViewModel_OnResendEmail_We_have_resent_your_verification_email_to__0_, email.Address),
                                                            null,
                                                            new string[] { Resources.SettingsViewModel_OnAddMember_OK },
                                                            DialogHelper.InfoIcon, null, null);
                        },
                        (err) =>
                        {
                            LogManager.Instance.LogError("Error resending email...");
                            err.ShowGeneralError(true);
                        }, true);
            }
        }
        #endregion

        #endregion


        #region private methods

        /// <summary>
        /// Shared precondition for the email commands: an email is selected and it has an address.
        /// </summary>
        private bool CanExecute()
        {
            return this.SelectedEmail != null && this.SelectedEmail.Address != null;
        }

        private bool CanAddExecute()
        {
            var addr = AddedEmail.Trim();

            if (string.IsNullOrEmpty(addr)) return false;

            // Compares the trimmed text to existing addresses with string.Equals, which is
            // case-sensitive, so an address that differs only in letter case counts as new.
            return !Emails.Any(x => x.Address.Equals(addr));
        }

        private bool CanMakePrimaryExecute()
        {
            // Only a verified, non-pending address that isn't already primary can be made primary.
            return this.CanExecute() && !this.SelectedEmail.Primary && this.SelectedEmail.IsVerified && !this.SelectedEmail.Pending;
        }

        private bool CanRemoveMemberExecute()
        {
            // The primary address can never be removed.
            return this.CanExecute() && !this.SelectedEmail.Primary;
        }

        /// <summary>
        /// Builds a fresh ProfileSettings from all current view-model values, so each change
        /// resends every setting. Without a signed-in user nothing is sent and the field changed by
        /// the caller keeps its new value. The cached profile's PIN flag is set before the request
        /// goes out.
        /// </summary>
        private void SetAndUpdateAllProfileSettings()
        {
            var profile = UserManager.Instance.GetUser();
            if (profile != null)
            {
                var settings = new Models.ProfileSettings();

                settings.InviteUnregisteredAttendeesSetting = this.isAutomaticallyInviteGuests;
                settings.UsePersonalizedPINSetting = this.usePersonalizedPIN;
                profile.ProfileSettings.UsePersonalizedPINSetting = this.usePersonalizedPIN;

                if (preferredDialIn != null)
                {
                    settings.PreferredDialinIso = preferredDialIn.DisplayString;
                    settings.PreferredDialinCityCode = preferredDialIn.DisplayString;
                    // The toll-free flag is true when the dial-in has a non-empty Number.
                    settings.PreferredDialinTollFree = !String.IsNullOrEmpty(preferredDialIn.Number);
                }

                settings.Profile = profile;

                this.UpdateProfileSettings(settings);
            }
        }

        private void ShowUpdateProfileSettingsErrorDialog()
        {
            DialogHelper.Instance.ShowDialogEx(null, Resources.SettingsViewModel_ShowUpdateProfileSettingsErrorDialog_Error, string.Format(Resources.SettingsViewModel_ShowUpdateProfileSettingsErrorDialog_Save_profile_settings_failed_), null, new string[] { Resources.SettingsViewModel_OnAddMember_OK }, DialogHelper.ErrorIcon, null, null);
        }

        /// <summary>
        /// A null device leaves the saved setting unchanged. The sentinel's id "1" is saved as it
        /// is and is resolved only when devices are applied.
        /// </summary>
        private void SaveSelectedInputDevice(AudioDevice device)
        {
            if (device == null)
                return;

            LogManager.Instance.LogInfo("Saving DefaultInputAudioDevice to ", device.Id);

            Managers.ConfigManager.AppSettings.DefaultInputAudioDevice = device.Id;
            Managers.ConfigManager.Save();
        }

        private void SaveSelectedOutputDevice(AudioDevice device)
        {
            if (device == null)
                return;

            LogManager.Instance.LogInfo("Saving DefaultOutputAudioDevice to ", device.Id);
            Managers.ConfigManager.AppSettings.DefaultOutputAudioDevice = device.Id;
            Managers.ConfigManager.Save();
        }

        /// <summary>
        /// Returns null when the original client is absent or reports no devices. Otherwise it
        /// returns the first device flagged both as system default and as input, or null if none
        /// is.
        /// </summary>
        private AudioDevice GetSystemDefaultInputDevice()
        {
            var audioClient = RenveDex.Audio.AudioClient.StaticAudioClient;
            if (audioClient == null)
            {
                return null;
            }

            var devices = audioClient.GetAudioDevices();
            if (devices == null || devices.Count() < 1)
            {
                return null;
            }

            return devices.Where(x => x.IsSystemDefaultDevice && x.IsInputDevice).FirstOrDefault();
        }

        private AudioDevice GetSystemDefaultOutputDevice()
        {
            var audioClient = RenveDex.Audio.AudioClient.StaticAudioClient;
            if (audioClient == null)
            {
                return null;
            }

            var devices = audioClient.GetAudioDevices();
            if (devices == null || devices.Count() < 1)
            {
                return null;
            }

            return devices.Where(x => x.IsSystemDefaultDevice && x.IsOutputDevice).FirstOrDefault();
        }
        /// <summary>
        /// Overloads for the singleton device type. They write the same config keys, so both audio
        /// paths share one saved choice.
        /// </summary>
        private void SaveSelectedInputDevice(RenveDex.AudioSingleton.AudioDevice device)
        {
            if (device == null)
                return;

            LogManager.Instance.LogInfo("Saving DefaultInputAudioDevice to ", device.Id);

            Managers.ConfigManager.AppSettings.DefaultInputAudioDevice = device.Id;
            Managers.ConfigManager.Save();
        }

        private void SaveSelectedOutputDevice(RenveDex.AudioSingleton.AudioDevice device)
        {
            if (device == null)
                return;

            LogManager.Instance.LogInfo("Saving DefaultOutputAudioDevice to ", device.Id);
            Managers.ConfigManager.AppSettings.DefaultOutputAudioDevice = device.Id;
            Managers.ConfigManager.Save();
        }

        /// <summary>
        /// Same filter as GetSystemDefaultInputDevice, applied to the singleton client's device
        /// list.
        /// </summary>
        private RenveDex.AudioSingleton.AudioDevice GetSystemDefaultInputDeviceSingleton()
        {
            return RenveDex.AudioSingleton.AudioClient.Instance.GetAudioDevices().Where(x => x.IsSystemDefaultDevice && x.IsInputDevice).FirstOrDefault();
        }

        private RenveDex.AudioSingleton.AudioDevice GetSystemDefaultOutputDeviceSingleton()
        {
            return RenveDex.AudioSingleton.AudioClient.Instance.GetAudioDevices().Where(x => x.IsSystemDefaultDevice && x.IsOutputDevice).FirstOrDefault();
        }

        

        #endregion

        #region Delegate Properties

        public bool IsLoadingData
        {
            get
            {
                return this.isLoadingData;
            }

            set
            {
                // Bound to the contacts loading state; LoadContacts sets it true at the start and
                // false on completion or error.
                SetValueAndRaiseEvent(ref this.isLoadingData, value, () => this.IsLoadingData, this.isLoadingData);
            }
        }

        public bool ShowDelegate
        {
            get
            {
                return this.showDelegate;
            }
            set
            {
                SetValueAndRaiseEvent(ref this.showDelegate, value, () => this.ShowDelegate, this.showDelegate);
            }
        }

        public bool IsMeetingTabSelected
        {
            get
            {
                return _isMeetingTabSelected;
            }
            set
            {
                // Selecting or deselecting the meetings tab notifies the view and then calls
                // EnsureMeetingDataLoaded, which returns at once unless the tab is selected.
                _isMeetingTabSelected = value;
                RaisePropertyChanged(() => IsMeetingTabSelected);
                EnsureMeetingDataLoaded();
            }
        }

        public bool CanAddDelegate
        {
            get
            {
                return _selectedContact != null;
            }
        }

        public bool CanRemoveDelegate
        {
            get
            {
                return _selectedDelegate != null;
            }
        }

        public string FilteredText
        {
            get
            {
                return _filteredText;
            }

            set
            {
                _filteredText = value;
                RaisePropertyChanged(() => FilteredText);
            }
        }

        public bool ShouldExtendSearch
        {
            get
            {
                return _shouldExtendSearch;
            }

            // Setting true with non-empty filter text starts a search over all registered users;
            // setting false only stores the value.
            set
            {
                _shouldExtendSearch = value;
                if (_shouldExtendSearch && !string.IsNullOrEmpty(_filteredText))
                {
                    ExtendSearch();
                }
            }
        }

        #endregion

        #region Delegate Properties

        public ObservableCollection<Models.Contact> AllContacts
        {
            get
            {
                return _allContacts;
            }
        }

        public ObservableCollection<DelegateContactViewModel> DelegateContacts
        {
            get
            {
                return _delegateContacts;
            }
        }

        public Models.Contact SelectedContact
        {
            get
            {
                return _selectedContact;
            }

            set
            {
                _selectedContact = value;
                RaisePropertyChanged(() => SelectedContact);
                RaisePropertyChanged(() => CanAddDelegate);
            }
        }

        public DelegateContactViewModel SelectedDelegate
        {
            get
            {
                return _selectedDelegate;
            }

            set
            {
                _selectedDelegate = value;
                RaisePropertyChanged(() => SelectedDelegate);
                RaisePropertyChanged(() => CanRemoveDelegate);
            }
        }

        #endregion

        #region Delegate Commands

        public ICommand AddDelegateCommand
        {
            get
            {
                return new DelegateCommand(() =>
                 {
                     // A contact already in the delegate list, matched by DelegatorProfile id, is
                     // selected instead of being added a second time.
                     if (_selectedContact == null || _selectedContact.Profile == null) return;
                     var dC = _delegateContacts.FirstOrDefault(c => c.Relationship != null && c.Relationship.DelegatorProfile != null && c.Relationship.DelegatorProfile.Id == _selectedContact.Profile.Id);
                     if (dC != null)
                     {
                         SelectedDelegate = dC;
                         return;
                     }
                     CreateDelegateRelationship(_selectedContact);
                 });
            }
        }

        public ICommand RemoveDelegateCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (_selectedDelegate == null) return;
                    RemoveDelegateRelationship(_selectedDelegate.Relationship);
                });
            }
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Returns unless the meetings tab is selected, so switching to other tabs never requests
        /// contact or delegate data.
        /// </summary>
        private void EnsureMeetingDataLoaded()
        {
            //Don't load meeting data unless we need to
            if (!_isMeetingTabSelected)
            {
                return;
            }

            this.ShowDelegate = false;
            if (!this.ShowDelegate)
            {
                return;
            }

            // Contacts are fetched only while the list is empty. Delegate relationships are
            // requested from the completion callback, so they load after the contacts are in
            // place.
            if (_allContacts.Count < 1)
            {
                LoadContacts(() =>
                {
                    LoadDelegateRelationships();
                });
            }
        }

        /// <summary>
        /// Clears the list before the request. Null entries are dropped, presence display is turned
        /// off and the current user is excluded. The list is then refilled on the UI dispatcher
        /// before completed runs. On error completed is never called.
        /// </summary>
        private void LoadContacts(Action completed = null)
        {
            IsLoadingData = true;
            _allContacts.Clear();

            EvmevoRepository<Models.Contact>.Instance.Load(
                null,
                null,
                results =>
                {
                    var returnedContacts = new List<Models.Contact>();
                    foreach (var contact in results)
                    {
                        if (contact != null)
                        {
                            contact.ShouldShowPresence = false;
                            returnedContacts.Add(contact);
                        }
                    }
                    LogManager.Instance.LogInfo("Loaded ", returnedContacts.Count, " contacts successfully");

                    var tempContacts = returnedContacts.Where(x => !x.Profile.IsCurrentUser);

                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        _allContacts.Clear();
                        foreach (Models.Contact contact in tempContacts)
                        {
                            _allContacts.Add(contact);
                        }
                        IsLoadingData = false;

                        if (completed != null) completed();
                    });
                },
                err =>
                {
                    LogManager.Instance.LogError(string.Format("Error loading contacts.... {0}", err.Message));
                    IsLoadingData = false;
                    err.ShowGeneralError(false);
                }, true);
        }

        /// <summary>
        /// The delegate view model is added before the server call so it shows at once, and
        /// CanCloseView stays false until the server answers. On success it becomes the selection,
        /// takes the server's relationship, and its contact leaves AllContacts. On failure the
        /// entry is removed again.
        /// </summary>
        private void CreateDelegateRelationship(Models.Contact selectedContact)
        {
            if (selectedContact == null || selectedContact.Profile == null) return;
            var delegateID = selectedContact.Profile.Id;

            LogManager.Instance.LogInfo("Request to add contact ", delegateID, " to the list of delegates...");

            var relationship = new Models.DelegatorRelationship(UserManager.Instance.GetUser().Id, selectedContact.Profile);
            CanCloseView = false;

            var delegateVM = new DelegateContactViewModel(relationship) { Contact = selectedContact };
            _delegateContacts.Add(delegateVM);

            EvmevoRepository<Models.DelegatorRelationship>.Instance.Create(
            relationship,
            result =>
            {
                LogManager.Instance.LogInfo("Successfully added contact as a delegate.");
                CanCloseView = true;
                SelectedDelegate = delegateVM;
                delegateVM.UpdateRelationship(result);
                RemoveDelegateFromContacts(result);
            },
            err =>
            {
                UIRunner.Instance.BeginInvoke(() =>
                {
                    CanCloseView = true;
                    // Scans from the end because the new entry was appended last, and stops at the
                    // first match. Example: with entries for profiles P1, P2 and the new P3, c
                    // starts at 2 and removes P3.
                    for (int c = _delegateContacts.Count - 1; c > -1; c--)
                    {
                        if (_delegateContacts[c].Relationship.DelegatorProfile.Id == delegateID)
                        {
                            _delegateContacts.RemoveAt(c);
                            break;
                        }
                    }
                });
                LogManager.Instance.LogError(string.Format("Failed to add {0} as a delegate. Error: {1}", delegateID, err.Message));
            }, true);
        }

        private void RemoveDelegateRelationship(Models.DelegatorRelationship relationship)
        {
            // Requires a relationship that already has a server id and a delegator profile.
            if (relationship == null || relationship.Id == null || relationship.DelegatorProfile == null) return;
            var delegateID = relationship.DelegatorProfile.Id;

            LogManager.Instance.LogInfo("Request to remove contact ", delegateID, " from the list of delegates...");

            EvmevoRepository<Models.DelegatorRelationship>.Instance.Delete(
            relationship,
            () =>
            {
                // After the server delete, the matching view model is removed on the UI
                // dispatcher, and its contact returns to AllContacts unless a contact with that
                // profile id is already there.
                DelegateContactViewModel removedDelegate = _delegateContacts.FirstOrDefault(c => c.Relationship != null && c.Relationship.DelegatorProfile != null && c.Relationship.DelegatorProfile.Id == delegateID);
                if (removedDelegate != null)
                {
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        _delegateContacts.Remove(removedDelegate);
                    });
                    AddRemovedDelegateToContacts(removedDelegate);
                }
                LogManager.Instance.LogInfo("Successfully removed contact ", delegateID, " from the list of delegates.");
            },
           err =>
           {
               LogManager.Instance.LogError(string.Format("An error occurred when deleting delegate relationship. Error: {0}", err.Message));
           }, true, true, false);
        }

        /// <summary>
        /// Replaces the delegate list with the server's relationships; a null Relationships leaves
        /// the list as it is. These view models are created without a Contact, so removing one
        /// later adds nothing back to AllContacts.
        /// </summary>
        private void LoadDelegateRelationships()
        {
            LogManager.Instance.LogInfo("Loading user delegates...");
            EvmevoRepository<Models.DelegatorRelationships>.Instance.Get(
                null,
                null,
                result =>
                {
                    if (result.Relationships == null) return;

                    LogManager.Instance.LogInfo("Successfully loaded delegates; count : ", result.Relationships.Count);
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        _delegateContacts.Clear();
                        foreach (Models.DelegatorRelationship delegateRel in result.Relationships)
                        {
                            _delegateContacts.Add(new DelegateContactViewModel(delegateRel));
                        }
                    });
                },
                err =>
                {
                    LogManager.Instance.LogError(string.Format("Error loading delegates... {0}", err.Message));
                }, true);
        }

        /// <summary>
        /// Removes the first contact whose profile id matches the new delegate's profile, on the UI
        /// dispatcher.
        /// </summary>
        private void RemoveDelegateFromContacts(Models.DelegatorRelationship relationship)
        {
            if (relationship == null || _allContacts == null || relationship.DelegatorProfile == null) return;

            UIRunner.Instance.BeginInvoke(() =>
            {
                Models.Contact contactToRemove = _allContacts.FirstOrDefault(c => c.Profile.Id == relationship.DelegatorProfile.Id);
                if (contactToRemove != null)
                {
                    _allContacts.Remove(contactToRemove);
                }
            });
        }

        /// <summary>
        /// Does nothing when the delegate has no Contact. The duplicate check by profile id keeps a
        /// contact from being listed twice.
        /// </summary>
        private void AddRemovedDelegateToContacts(DelegateContactViewModel delegateContact)
        {
            if (delegateContact == null || delegateContact.Contact == null || _allContacts == null) return;
            UIRunner.Instance.BeginInvoke(() =>
            {
                var contact = delegateContact.Contact;
                if (_allContacts.FirstOrDefault(c => c.Profile.Id == contact.Profile.Id) == null)
                {
                    _allContacts.Add(contact);
                }
            });
        }

        /// <summary>
        /// The callback receives the filter it searched for; if FilteredText has changed since
        /// then, the results are dropped. Example: a search for "ann" that returns after the text
        /// became "anna" is ignored.
        /// </summary>
        private void ExtendSearch()
        {
            UserManager.Instance.SearchThroughAllRegisteredContacts(
                _filteredText,
                (filter, results) =>
                {
                    if (filter != _filteredText)
                    {
                        return;
                    }
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        UpdateContacts(results);
                    });
                },
                err =>
                {
                    LogManager.Instance.LogError("SettingsViewModel: An error occurred while applying a search on registered users: ", err);
                });
        }

        /// <summary>
        /// Appends one minimal contact per result, built from its profile id, email and full name,
        /// without checking for profiles already in AllContacts.
        /// </summary>
        private void UpdateContacts(IList<Models.ContactSelectFilterResultForRegistered> searchResults)
        {
            if (searchResults == null) return;
            foreach (Models.ContactSelectFilterResultForRegistered searchResult in searchResults)
            {
                _allContacts.Add(new Models.Contact { Profile = new Models.Profile { Id = searchResult.ProfileId, Email = searchResult.Email, FullName = searchResult.FullName } });
            }
        }

        #endregion

        public void Dispose()
        {
            if(this.audioManager != null)
            {
                // Removing with a new handler instance works because delegates compare equal when
                // their target and method match.
                this.audioManager.AudioDeviceEvent -= new EventHandler<AudioDeviceNotificationEventArgs>(audioManager_AudioDeviceEvent);
            }
        }
    }
}
