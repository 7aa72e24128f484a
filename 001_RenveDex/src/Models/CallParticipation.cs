/*
 * Models one person's participation in a call as a bindable object, turning deserialized server
 * fields into flags for muted state, connection quality, icon type and which roster actions to
 * offer. Setting Profile, Quality, Volume or AudioMetrics rebuilds the mute/unmute tooltip.
 * Setting Pots, Vtc or Icon recomputes the icon type that the tooltip builders switch on. The
 * tooltip and the unmute check read mode and role flags from whichever RosterViewModel is
 * reachable through the application window or join-by-PIN view models, and one of three tooltip
 * builders is picked by the viewer's role. Mute, unmute and removal requests go to the server
 * through a repository, each guarded so that only one request of that kind is pending per
 * instance.
 */
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using RenveDex.Properties;
using RenveDex.ViewModels;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace RenveDex.Models
{
    /// <summary>
    /// Equality is by profile id alone, so two instances built from separate fetches for the same
    /// person compare equal.
    /// </summary>
    [ResourceInfo("/call_participation", RemoteType = "participation")]
    public class CallParticipation : EvmevoModel, IEquatable<CallParticipation>
    {
        /// <summary>
        /// Icon value that SetParticipationIcon maps to the echo icon type; string.Equals(string,
        /// string) is ordinal and case-sensitive, so other casings fall through to the Pots check.
        /// </summary>
        private const string alexa = "alexa";

        private const string echoIcon = "echo";

        private const string volumeIcon = "volume";

        private const string dialInIcon = "dial-in";

        /// <summary>
        /// Loss thresholds that GetRatingFor1SecLoss and GetRatingFor5SecLoss compare AudioMetrics
        /// values against; the 5-second window uses tighter limits than the 1-second one.
        /// </summary>
        private const float audioMetricLoss1sGood = 10F;
        private const float audioMetricLoss1sOk = 25F;
        private const float audioMetricLoss1sPoor = 50F;
        private const float audioMetricLoss5sGood = 2F;
        private const float audioMetricLoss5sOk = 5F;
        private const float audioMetricLoss5sPoor = 10F;
        /// <summary>
        /// Keys into the AudioMetrics dictionary: the mic entries are shown as the first (up) value
        /// and the speaker entries as the second (down) value in each tooltip row.
        /// </summary>
        private const int audioMetricMic1secPacketsLossPercent = 3;
        private const int audioMetricMic5secPacketsLossPercent = 4;
        private const int audioMetricSpk1secPacketsLossPercent = 7;
        private const int audioMetricSpk5secPacketsLossPercent = 8;

        /// <summary>
        /// Quality level; anything below 2 counts as bad for IsBadQuality and the tooltip builders,
        /// and the constructor starts it at 2.
        /// </summary>
        private int _quality;

        private Dictionary<int, float> _audioMetrics;

        private Profile _profile;

        /// <summary>
        /// Volume of -1 is the sentinel that Muted tests; every other value, including 0, means not
        /// muted.
        /// </summary>
        private int _volume;

        private bool _pots;

        private bool _vtc;

        private bool _isOtherAttendees;

        private ParticipationIconType _participationIconType;

        private string _toolTipMuteUnmute;

        /// <summary>
        /// In-flight markers for the three server requests, 0 when idle and 1 while pending,
        /// claimed with Interlocked.CompareExchange so a second call made while a request is
        /// pending is dropped; each marker is cleared in both the success and the error callback.
        /// </summary>
        private int isSendingUnmuteToServer;

        private int isSendingMuteToServer;

        private int isSendingRemoveParticipantToServer;

        /// <summary>
        /// Quality moves from the field default 0 to 2, so its setter raises notifications and
        /// builds the first tooltip; Volume is already 0, so the setter's change guard turns that
        /// assignment into a no-op.
        /// </summary>
        public CallParticipation()
        {
            Quality = 2;
            Volume = 0;
        }

        [DeserializeFrom("status")]
        public CallParticipationStatus Status { get; set; }

        private string _icon;

        /// <summary>
        /// A new profile rebuilds the tooltip, because each other-participant message uses
        /// Profile.DisplayName and IsCurrentUser compares this profile with the signed-in user.
        /// </summary>
        [DeserializeFrom("profile")]
        public Profile Profile
        {
            get
            {
                return this._profile;
            }
            set
            {
                this._profile = value;
                SetToolTipMuteUnmute();
            }
        }

        [DeserializeFrom("late_eta")]
        public DateTime LateETA { get; set; }

        [DeserializeFrom("muter")]
        public Profile Muter { get; set; }

        /// <summary>
        /// Pots, Vtc and Icon recompute ParticipationIconType but not the tooltip; the tooltip only
        /// follows once the Profile, Quality, Volume or AudioMetrics setters or RaiseToolTipChanged
        /// run, so icon data arriving after them leaves the tooltip built from the previous icon
        /// type until then.
        /// </summary>
        [DeserializeFrom("pots?")]
        public bool Pots
        {
            get
            {
                return this._pots;
            }
            set
            {
                this._pots = value;
                SetParticipationIcon();
            }
        }

        /// <summary>
        /// Vtc never changes SetParticipationIcon's choice, though it triggers a recompute; its
        /// value matters to CanUnmute and to the muted-microphone unmute tooltips.
        /// </summary>
        [DeserializeFrom("vtc?")]
        public bool Vtc
        {
            get
            {
                return this._vtc;
            }
            set
            {
                this._vtc = value;
                SetParticipationIcon();
            }
        }

        [DeserializeFrom("call_id")]
        public string CallId { get; set; }

        [DeserializeFrom("running_late_actions")]
        public List<RunningLateAction> RunningLateActions { get; set; }

        [DeserializeFrom("passcode")]
        public string Passcode { get; set; }

        [DeserializeFrom("meeting_id_for_display")]
        public string MeetingIdForDisplay { get; set; }

        [DeserializeFrom("shared_screen_indicator")]
        public string SharedScreenIndicator { get; set; }

        [DeserializeFrom("video_indicator")]
        public string VideoIndicator { get; set; }

        [DeserializeFrom("shared_screen_web_viewer_url")]
        public string SharedScreenWebViewerURL { get; set; }

        [DeserializeFrom("screen_share_url")]
        public string ScreenShareURL { get; set; }

        [DeserializeFrom("organizer")]
        public bool IsOrganizer { get; set; }

        [DeserializeFrom("call_admin")]
        public bool IsCallAdmin { get; set; }

        [DeserializeFrom("meeting_join_url")]
        public string MeetingJoinUrl { get; set; }

        [DeserializeFrom("speaker?")]
        public bool IsSpeaker { get; set; }

        /// <summary>
        /// Setting the icon string reruns SetParticipationIcon, where an alexa value takes priority
        /// over Pots.
        /// </summary>
        [DeserializeFrom("icon")]
        public string Icon
        {
            get
            {
                return this._icon;
            }
            set
            {
                this._icon = value;
                SetParticipationIcon();
            }
        }

        /// <summary>
        /// Summary roster mode makes CanMute, CanUnmute, CanMessage and CanRemoveParticipant return
        /// false.
        /// </summary>
        private bool isSummaryRoster = false;

        public bool IsSummaryRoster
        {
            get { return isSummaryRoster; }
            set
            {
                isSummaryRoster = value;
                RaisePropertyChanged(() => IsSummaryRoster);
            }
        }

        private int rosterCount = 0;

        public int RosterCount
        {
            get { return rosterCount; }
            set
            {
                rosterCount = value;
                RaisePropertyChanged(() => RosterCount);
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CallParticipation);
        }

        /// <summary>
        /// Matches by non-empty profile id only: an instance whose profile is null or whose id is
        /// empty equals nothing, itself included, and Equals(object) passes non-CallParticipation
        /// arguments here as null, giving false.
        /// </summary>
        public bool Equals(CallParticipation other)
        {
            return
                (other != null) &&
                (Profile != null) && (other.Profile != null) &&
                (!string.IsNullOrEmpty(Profile.Id)) &&
                (Profile.Id == other.Profile.Id);
        }

        /// <summary>
        /// For a RosterParticipation the nullable HasEmail flag decides, with null read as false;
        /// any other participation answers from whether Profile.Email is non-empty.
        /// </summary>
        public bool HasEmailonServer
        {
            get
            {
                if (this is RosterParticipation)
                {
                    RosterParticipation rp = (RosterParticipation)this;
                    return rp.HasEmail == null ? false : (bool)rp.HasEmail;
                }
                return !string.IsNullOrEmpty(Profile.Email);
            }
        }

        /// <summary>
        /// Maps the server's indicator string to a relative image path: presenting and viewing get
        /// their own icons, while null or any other value yields the blank placeholder.
        /// </summary>
        public string ShareImagePath
        {
            get
            {
                string sharedImagePath = "../Images/blank.gif";

                switch (SharedScreenIndicator)
                {
                    case "presenting":
                        sharedImagePath = "../Images/screen-share-indicator.png";
                        break;
                    case "viewing":
                        sharedImagePath = "../Images/view-share-indicator.png";
                        break;
                    default:
                        break;
                }

                return sharedImagePath;
            }
        }

        /// <summary>
        /// The change guard means assigning the same level raises nothing and keeps the tooltip;
        /// IsBadQuality is notified alongside because it derives from this value, e.g. going from 2
        /// to 1 flips it to true.
        /// </summary>
        public int Quality
        {
            get
            {
                return this._quality;
            }
            set
            {
                if (this._quality != value)
                {
                    this._quality = value;
                    RaisePropertyChanged(() => Quality);
                    RaisePropertyChanged(() => IsBadQuality);
                    SetToolTipMuteUnmute();
                }
            }
        }

        /// <summary>
        /// Replacing the dictionary rebuilds the tooltip; editing entries of the same dictionary in
        /// place triggers nothing until RaiseToolTipChanged or another rebuilding setter runs.
        /// </summary>
        public Dictionary<int, float> AudioMetrics
        {
            get
            {
                return _audioMetrics;
            }
            set
            {
                _audioMetrics = value;
                SetToolTipMuteUnmute();
            }
        }

        /// <summary>
        /// Determine the bad quality stationary image.
        /// Bad quality level = 1,
        /// Normal quality level >=2.
        /// </summary>
        public bool IsBadQuality
        {
            get { return Quality < 2; }
        }

        /// <summary>
        /// Muted is notified together with Volume since it derives from the -1 sentinel; going from
        /// 40 to -1 flips Muted to true and rebuilds the tooltip, while assigning -1 again does
        /// nothing.
        /// </summary>
        public int Volume
        {
            get
            {
                return this._volume;
            }
            set
            {
                if (this._volume != value)
                {
                    this._volume = value;
                    RaisePropertyChanged(() => Volume);
                    RaisePropertyChanged(() => Muted);
                    SetToolTipMuteUnmute();
                }
            }
        }

        public bool IsOtherAttendees
        {
            get { return _isOtherAttendees; }
            set
            {
                if (_isOtherAttendees != value)
                {
                    _isOtherAttendees = value;
                    RaisePropertyChanged(() => IsOtherAttendees);
                }
            }
        }

        public bool Muted
        {
            get { return Volume == -1; }
        }

        public bool NotMuted
        {
            get { return Muted == false; }
        }

        public bool IsInvited
        {
            get { return this.Status == CallParticipationStatus.invited; }
        }

        /// <summary>
        /// Both online and checked_in count as online here; CanEmail tests those two states
        /// separately, so each of them blocks email.
        /// </summary>
        public bool IsOnline
        {
            get
            { return this.Status == CallParticipationStatus.online || this.Status == CallParticipationStatus.checked_in; }
        }

        /// <summary>
        /// Compares the profile with the user returned by UserManager; with no profile this is
        /// false, which makes NotIsCurrentUser true.
        /// </summary>
        public virtual bool IsCurrentUser
        {
            get
            {
                return Profile != null && Profile.Equals(UserManager.Instance.GetUser());
            }
        }

        /// <summary>
        /// Depends only on whether the app holds an anonymous session, not on this participant, so
        /// every participation in the same session gives the same answer.
        /// </summary>
        public bool IsAnonymous
        {
            get
            {
                return UserManager.Instance.GetAnonymousSession() != null;
            }
        }

        /// <summary>
        /// Priority is Icon equal to alexa, then Pots, otherwise volume; e.g. Pots true with Icon
        /// alexa yields echo, and Pots true with any other icon yields dialIn.
        /// </summary>
        private void SetParticipationIcon()
        {
            if (string.Equals(this.Icon, alexa))
            {
                this.ParticipationIconType = ParticipationIconType.echo;
                return;
            }

            if (this.Pots)
            {
                this.ParticipationIconType = ParticipationIconType.dialIn;
                return;
            }

            this.ParticipationIconType = ParticipationIconType.volume;
        }

        /// <summary>
        /// No change guard: each assignment notifies the type and the three Is* flags derived from
        /// it, even when the value is unchanged.
        /// </summary>
        public ParticipationIconType ParticipationIconType
        {
            get { return this._participationIconType; }
            set
            {
                this._participationIconType = value;
                RaisePropertyChanged(() => this.ParticipationIconType);
                RaisePropertyChanged(() => this.IsEcho);
                RaisePropertyChanged(() => this.IsDialIn);
                RaisePropertyChanged(() => this.IsMicrophone);
            }
        }

        public bool IsEcho
        {
            get
            {
                return this.ParticipationIconType == ParticipationIconType.echo;
            }
        }

        public bool IsDialIn
        {
            get
            {
                return
                    this.ParticipationIconType == ParticipationIconType.dialIn;
            }
        }

        public bool IsMicrophone
        {
            get
            {
                return this.ParticipationIconType == ParticipationIconType.volume;
            }
        }

        public bool ConferenceAttendeeRemovalFeatureEnabled
        {
            get { return UserManager.Instance.ConferenceAttendeeRemovalFeatureEnabled; }
        }

        public bool NotIsCurrentUser
        {
            get
            {
                return !IsCurrentUser;
            }
        }

        /// <summary>
        /// True only for the viewer's own muted row; unlike CanUnmute it ignores roster modes and
        /// summary mode.
        /// </summary>
        public bool IsUnMutable
        {
            get
            {
                return IsCurrentUser && Muted;
            }
        }

        public bool IsCheckedIn
        {
            get
            {
                return Status == CallParticipationStatus.checked_in;
            }
        }

        public string FormatPasscode
        {
            get
            {
                return MeetingPinHelper.GetFormattedPIN(this.Passcode);
            }
        }

        /// <summary>
        /// Only for running_late participants whose ETA is set and still ahead of local time;
        /// minutes are truncated, so 2.7 minutes away reads "2 mins", 1.5 reads "1 min", and 0.8
        /// gives an empty string because the truncated value is 0.
        /// </summary>
        public string MinutesRunningLateDescription
        {
            get
            {
                if (LateETA != DateTime.MinValue && LateETA > DateTime.Now && Status == CallParticipationStatus.running_late)
                {
                    int minsToArrive = (int)LateETA.Subtract(DateTime.Now).TotalMinutes;
                    if (minsToArrive > 0)
                    {
                        return minsToArrive.ToString() + (minsToArrive > 1 ? " mins" : " min");
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Set from outside and read by CanRemoveParticipant; the tooltip and unmute logic use the
        /// roster view model's own role flag instead.
        /// </summary>
        public bool IsCurrentUserMeetingOrganizerOrAdmin { get; set; }

        /// <summary>
        /// Muted and summary rows are refused up front; past that point a checked-in participant is
        /// still refused, and every other unmuted row can be muted.
        /// </summary>
        public bool CanMute
        {
            get
            {
                if (Muted || IsSummaryRoster)
                {
                    // Already muted or Summary mode
                    return false;
                }

                var canExecute = true;

                if ((!IsCurrentUser && Muted) ||
                    (IsCurrentUser && Muted && Pots) ||
                    IsCheckedIn)
                {
                    // 1) Not current user and participant already muted 
                    // 2) Current user and can't mute  
                    // 3) checked in, which means that call hasn't stated, so can not be muted or unmuted yet
                    canExecute = false;
                }
                return canExecute;
            }
        }

        /// <summary>
        /// Looks in the application window view model first and falls back to the join-by-PIN view
        /// model when that is missing or has no roster; returns null when neither supplies one, in
        /// which case callers keep the old tooltip or report that unmute is not possible.
        /// </summary>
        private RosterViewModel GetRosterViewModel()
        {
            RosterViewModel rvm = null;
            var awvm = AppWindowViewModel.Instance;
            if (awvm != null)
            {
                rvm = awvm.RosterViewModel;
            }

            if (rvm == null)
            {
                var jbpvm = JoinByPinViewModel.Instance;
                if (jbpvm != null)
                {
                    rvm = jbpvm.RosterViewModel;
                }
            }

            return rvm;
        }

        /// <summary>
        /// Checks three roster modes in order: attendee unmute disabled, event mode, then ordinary
        /// attendee unmute. Example: a signed-in viewer looking at a muted dial-in participant with
        /// attendee unmute enabled and event mode off gets true from the last branch, while the
        /// same viewer in event mode also needs the organizer, admin or speaker role.
        /// </summary>
        public bool CanUnmute
        {
            get
            {
                if (NotMuted || IsSummaryRoster) // Not muted or Summary mode
                {
                    return false;
                }

                var rvm = GetRosterViewModel();
                if (null != rvm)
                {
                    if (rvm.IsAttendeeUnmuteEnabled == false)
                    {
                        // Attendee and Event mode Unmute is not enabled.
                        if (rvm.IsCurrentUserMeetingOrganizerOrAdminOrSpeaker &&
                            (IsCurrentUser || Pots || Vtc))
                        {
                            // Unmute me is always possible
                            // Unmute other is possible is the contact is on phone or on video.
                            return true;
                        }
                    }
                    else if (rvm.IsEventModeEnabled == true)
                    {
                        // Event mode Unmute is enabled.
                        if (IsCurrentUser || // I can unmute me
                            (rvm.IsCurrentUserMeetingOrganizerOrAdminOrSpeaker && (Pots || Vtc))) // I can unmute phone or video participant
                        {
                            return true;
                        }
                    }
                    else if (IsCurrentUser || (IsAnonymous == false && (Pots || Vtc)))
                    {
                        // Attendee Unmute is enabled.
                        return true;
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// Builds the metrics block appended to some tooltips: two blank lines, a tab-separated
        /// header, then a 5-second row and a 1-second row, each showing up and down loss and a
        /// rating for each. Values print right-aligned in width 4 with one decimal, so 2 shows as "
        /// 2.0" and 12.5 as "12.5". Returns empty when no dictionary is set.
        /// </summary>
        private string GetAudioMetricsRosterTooltip()
        {
            Dictionary<int, float> audioMetrics = AudioMetrics;
            if (audioMetrics != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine();
                sb.AppendLine();
                sb.Append(Resources.MetricsTooltipHeader_Audio).Append("\t").Append(Resources.MetricsTooltipHeader_UpDown).Append("\t").AppendLine(Resources.MetricsTooltipHeader_Rating);
                var packetLoss1SecUp = GetMetricValueOrDefault(audioMetrics, audioMetricMic1secPacketsLossPercent);
                var packetLoss5SecUp = GetMetricValueOrDefault(audioMetrics, audioMetricMic5secPacketsLossPercent);
                var packetLoss1SecDown = GetMetricValueOrDefault(audioMetrics, audioMetricSpk1secPacketsLossPercent);
                var packetLoss5SecDown = GetMetricValueOrDefault(audioMetrics, audioMetricSpk5secPacketsLossPercent);

                // The 5-second row is written before the 1-second row even though the 1-second
                // values are read first; only the 5-second row ends with a line break.
                sb.Append(Resources.MetricsFiveSecLoss).
                    Append("\t").AppendFormat("{0,4:#0.0}", packetLoss5SecUp).Append(" / ").AppendFormat("{0,4:#0.0}", packetLoss5SecDown).
                    Append("\t").Append(GetRatingFor5SecLoss(packetLoss5SecUp)).Append(" / ").Append(GetRatingFor5SecLoss(packetLoss5SecDown)).
                    AppendLine();
                sb.Append(Resources.MetricsOneSecLoss).
                    Append("\t").AppendFormat("{0,4:#0.0}", packetLoss1SecUp).Append(" / ").AppendFormat("{0,4:#0.0}", packetLoss1SecDown).
                    Append("\t").Append(GetRatingFor1SecLoss(packetLoss1SecUp)).Append(" / ").Append(GetRatingFor1SecLoss(packetLoss1SecDown));

                return sb.ToString();
            }
            return String.Empty;
        }

        /// <summary>
        /// A missing key reads as 0, which both rating methods rate as good, so absent metrics show
        /// as 0.0 rated good rather than being left out.
        /// </summary>
        private float GetMetricValueOrDefault(Dictionary<int, float> audioMetrics, int key)
        {
            float retPacketLoss;
            if (audioMetrics.TryGetValue(key, out retPacketLoss))
            {
                return retPacketLoss;
            }
            return 0F;
        }

        /// <summary>
        /// Only the good bound is inclusive: 10 is good, 24.9 is OK, 25 is poor, and 50 or more is
        /// bad.
        /// </summary>
        private string GetRatingFor1SecLoss(float loss)
        {
            if (loss <= audioMetricLoss1sGood)
            {
                return Resources.MetricsRatingGood;
            }
            if (loss < audioMetricLoss1sOk)
            {
                return Resources.MetricsRatingOK;
            }
            if (loss < audioMetricLoss1sPoor)
            {
                return Resources.MetricsRatingPoor;
            }
            return Resources.MetricsRatingBad;
        }

        /// <summary>
        /// Same shape with tighter limits: 2 is good, 4.9 is OK, 5 is poor, and 10 or more is bad.
        /// </summary>
        private string GetRatingFor5SecLoss(float loss)
        {
            if (loss <= audioMetricLoss5sGood)
            {
                return Resources.MetricsRatingGood;
            }
            if (loss < audioMetricLoss5sOk)
            {
                return Resources.MetricsRatingOK;
            }
            if (loss < audioMetricLoss5sPoor)
            {
                return Resources.MetricsRatingPoor;
            }
            return Resources.MetricsRatingBad;
        }

        /// <summary>
        /// Used when the viewer is organizer, admin or speaker, so attendee-unmute and event modes
        /// are not consulted. For the viewer's own row, muted text comes first, then the
        /// poor-quality warning, then the mute prompt by icon type; metrics are appended only to
        /// microphone texts and the warning when key health indicators are enabled. A muted own row
        /// with the echo icon falls through to the later checks.
        /// </summary>
        private string GetRosterTooltipForMeetingOrganizer()
        {
            if (IsCurrentUser)
            {
                if (Muted)
                {
                    switch (this.ParticipationIconType)
                    {
                        case ParticipationIconType.volume:
                            return FeatureManager.Instance.GetIsKeyHealthIndicatorsEnabled() ? Resources.ToolTipUnmuteMyMicrophone + GetAudioMetricsRosterTooltip() : Resources.ToolTipUnmuteMyMicrophone;
                            
                        case ParticipationIconType.dialIn:
                            return Resources.ToolTipUnmuteMyPhone;
                        default:
                            break;
                    }
                }

                // For the viewer's own row the poor-quality warning replaces the mute prompt
                // whatever the icon type.
                if (IsBadQuality)
                {
                    return FeatureManager.Instance.GetIsKeyHealthIndicatorsEnabled() ? Resources.ToolTipMuteMyMicrophoneRNYouAreExperiencingPoorInternetConnectivity + GetAudioMetricsRosterTooltip() : Resources.ToolTipMuteMyMicrophoneRNYouAreExperiencingPoorInternetConnectivity;
                }

                switch (this.ParticipationIconType)
                {
                    case ParticipationIconType.volume:
                        return FeatureManager.Instance.GetIsKeyHealthIndicatorsEnabled() ? Resources.ToolTipMuteMyMicrophone + GetAudioMetricsRosterTooltip() : Resources.ToolTipMuteMyMicrophone;
                       
                    case ParticipationIconType.dialIn:
                        return Resources.ToolTipMuteMyPhone;
                    default:
                        break;
                }
            }
            else
            {
                // Every other-participant message is formatted with DisplayName, so a row without
                // a profile gets an empty tooltip.
                if (this.Profile == null)
                {
                    return String.Empty;
                }

                if (Muted)
                {
                    switch (this.ParticipationIconType)
                    {
                        case ParticipationIconType.volume:
                            // A muted microphone participant is offered unmute by name only when
                            // on video; otherwise the fixed not-possible text is shown.
                            return (Vtc) ? string.Format(Resources.StringFormatUnmuteMic, this.Profile.DisplayName) : Resources.ToolTipUnmuteNotPossible;
                        case ParticipationIconType.dialIn:
                            return string.Format(Resources.StringFormatUnmutePhone, this.Profile.DisplayName);
                        case ParticipationIconType.echo:
                            return string.Format(Resources.StringFormatUnmuteEcho, this.Profile.DisplayName);
                        default:
                            break;
                    }
                }

                if (IsBadQuality)
                {
                    return string.Format(Resources.AttendeeIsExperiencingPoorInternetConnectivity, this.Profile.DisplayName);
                }

                switch (this.ParticipationIconType)
                {
                    case ParticipationIconType.volume:
                        return string.Format(Resources.StringFormatMuteMic, this.Profile.DisplayName);
                    case ParticipationIconType.dialIn:
                        return string.Format(Resources.StringFormatMutePhone, this.Profile.DisplayName);
                    case ParticipationIconType.echo:
                        return string.Format(Resources.StringFormatMuteEcho, this.Profile.DisplayName);
                    default:
                        break;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Tooltip for the viewer's own row when the viewer lacks the organizer, admin or speaker
        /// role. While muted, disabled attendee unmute and then event mode each override the icon
        /// text; a muted echo row gets no muted text and ends at the poor-quality warning or at
        /// empty, since the last switch has no echo case.
        /// </summary>
        private string GetRosterTooltipForCurrentNonAdminUser(RosterViewModel rvm)
        {
            if (Muted)
            {
                // rvm is dereferenced without a check; SetToolTipMuteUnmute only calls the
                // builders once it has a roster view model.
                if (false == rvm.IsAttendeeUnmuteEnabled)
                {
                    return Resources.ToolTipMyMicStatusUnmuteDisabled;
                }

                if (rvm.IsEventModeEnabled)
                {
                    return Resources.ToolTipUnmuteMyMicrophoneEventMode;
                }

                switch (this.ParticipationIconType)
                {
                    case ParticipationIconType.volume:
                        return Resources.ToolTipUnmuteMyMicrophone;
                    case ParticipationIconType.dialIn:
                        return Resources.ToolTipUnmuteMyPhone;
                    default:
                        break;
                }
            }

            if (IsBadQuality)
            {
                return Resources.ToolTipMuteMyMicrophoneRNYouAreExperiencingPoorInternetConnectivity;
            }

            switch (this.ParticipationIconType)
            {
                case ParticipationIconType.volume:
                    return Resources.ToolTipMuteMyMicrophone;
                case ParticipationIconType.dialIn:
                    return Resources.ToolTipMuteMyPhone;
                default:
                    break;
            }

            return String.Empty;
        }

        /// <summary>
        /// Tooltip for a signed-in viewer without the organizer, admin or speaker role. The own row
        /// delegates to the non-admin builder and appends metrics whenever key health indicators
        /// are enabled, for every state and icon type, unlike the organizer builder.
        /// </summary>
        private String GetRosterTooltipForAuthenticatedUser(RosterViewModel rvm)
        {
            if (IsCurrentUser)
            {
                return FeatureManager.Instance.GetIsKeyHealthIndicatorsEnabled() ? GetRosterTooltipForCurrentNonAdminUser(rvm) + GetAudioMetricsRosterTooltip() : GetRosterTooltipForCurrentNonAdminUser(rvm);
            }
            else
            {
                if (this.Profile == null)
                {
                    return String.Empty;
                }

                // For muted others the reason is chosen in order: attendee unmute disabled, then
                // event mode, then the ordinary unmute offer; each switch returns empty for any
                // other icon type.
                if (Muted)
                {
                    if (false == rvm.IsAttendeeUnmuteEnabled)
                    {
                        switch (this.ParticipationIconType)
                        {
                            case ParticipationIconType.volume:
                                return string.Format(Resources.StringFormatToolTipMicStatusUnmuteDisabled, this.Profile.DisplayName);
                            case ParticipationIconType.dialIn:
                                return string.Format(Resources.StringFormatToolTipPhoneStatusUnmuteDisabled, this.Profile.DisplayName);
                            case ParticipationIconType.echo:
                                return string.Format(Resources.StringFormatToolTipEchoStatusUnmuteDisabled, this.Profile.DisplayName);
                            default:
                                return String.Empty;
                        }
                    }
                    else if (rvm.IsEventModeEnabled)
                    {
                        switch (this.ParticipationIconType)
                        {
                            case ParticipationIconType.volume:
                                return string.Format(Resources.StringFormatToolTipMicStatusEventMode, this.Profile.DisplayName);
                            case ParticipationIconType.dialIn:
                                return string.Format(Resources.StringFormatToolTipPhoneStatusEventMode, this.Profile.DisplayName);
                            case ParticipationIconType.echo:
                                return string.Format(Resources.StringFormatToolTipEchoStatusEventMode, this.Profile.DisplayName);
                            default:
                                return String.Empty;
                        }
                    }

                    switch (this.ParticipationIconType)
                    {
                        case ParticipationIconType.volume:
                            return (Vtc) ? string.Format(Resources.StringFormatUnmuteMic, this.Profile.DisplayName) : Resources.ToolTipUnmuteNotPossible;
                        case ParticipationIconType.dialIn:
                            return string.Format(Resources.StringFormatUnmutePhone, this.Profile.DisplayName);
                        case ParticipationIconType.echo:
                            return string.Format(Resources.StringFormatUnmuteEcho, this.Profile.DisplayName);
                        default:
                            return String.Empty;
                    }
                }

                // Reached only for unmuted others; in event mode this message replaces both the
                // poor-quality warning and the mute prompt.
                if (rvm.IsEventModeEnabled)
                {
                    return Resources.RosterViewModel_CanExecuteRemoteMute_Muting_others_has_been_disabled_by_the_host_;
                }

                if (IsBadQuality)
                {
                    return string.Format(Resources.AttendeeIsExperiencingPoorInternetConnectivity, Profile.DisplayName);
                }

                switch (ParticipationIconType)
                {
                    case ParticipationIconType.volume:
                        return string.Format(Resources.StringFormatMuteMic, this.Profile.DisplayName);
                    case ParticipationIconType.dialIn:
                        return string.Format(Resources.StringFormatMutePhone, this.Profile.DisplayName);
                    case ParticipationIconType.echo:
                        return string.Format(Resources.StringFormatMuteEcho, this.Profile.DisplayName);
                    default:
                        break;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Anonymous viewers see the own row as signed-in viewers do; for others they get a status
        /// text by icon type, regardless of muted state or quality.
        /// </summary>
        private String GetRosterTooltipForAnonymousUser(RosterViewModel rvm)
        {
            if (IsCurrentUser)
            {
                return FeatureManager.Instance.GetIsKeyHealthIndicatorsEnabled() ? GetRosterTooltipForCurrentNonAdminUser(rvm) + GetAudioMetricsRosterTooltip() : GetRosterTooltipForCurrentNonAdminUser(rvm);
            }
            else
            {
                if (this.Profile == null)
                {
                    return String.Empty;
                }

                // The echo, dial-in and microphone cases each format the participant's display
                // name into a status-only string; any other type returns empty.
                switch (ParticipationIconType)
                {
                    case ParticipationIconType.volume:
                        return string.Format(Resources.StringFormatToolTipMicStatusForAnonymous, Profile.DisplayName);
                    case ParticipationIconType.dialIn:
                        return string.Format(Resources.StringFormatToolTipPhoneStatusForAnonymous, Profile.DisplayName);
                    case ParticipationIconType.echo:
                        return string.Format(Resources.StringFormatToolTipEchoStatusForAnonymous, Profile.DisplayName);
                    default:
                        break;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Raise RaisePropertyChanged only so that ToolTip will get refreshed.
        /// </summary>
        public void RaiseToolTipChanged()
        {
            // Needed when roster-wide modes or the viewer's role change, since those live in the
            // roster view model and no setter here observes them.
            SetToolTipMuteUnmute();
        }

        /// <summary>
        /// No change guard, so every rebuild notifies the binding even when the text is identical.
        /// </summary>
        public string ToolTipMuteUnmute
        {
            get
            {
                return _toolTipMuteUnmute;
            }
            set
            {
                _toolTipMuteUnmute = value;
                RaisePropertyChanged(() => ToolTipMuteUnmute);
            }
        }

        /// <summary>
        /// Chooses the builder by viewer role: organizer, admin or speaker first, then signed-in,
        /// then anonymous. With no roster view model the previous tooltip text is left as it was.
        /// </summary>
        public void SetToolTipMuteUnmute()
        {
            var rvm = GetRosterViewModel();
            if (null != rvm)
            {
                if (rvm.IsCurrentUserMeetingOrganizerOrAdminOrSpeaker)
                {
                    ToolTipMuteUnmute = GetRosterTooltipForMeetingOrganizer();
                }
                else if (!IsAnonymous)
                {
                    ToolTipMuteUnmute = GetRosterTooltipForAuthenticatedUser(rvm);
                }
                else
                {
                    ToolTipMuteUnmute = GetRosterTooltipForAnonymousUser(rvm);
                }
            }
        }

        /// <summary>
        /// The own row and summary mode exclude messaging; otherwise the profile must be both
        /// registered and messageable.
        /// </summary>
        public bool CanMessage
        {
            get
            {
                return NotIsCurrentUser && Profile.IsRegistered && Profile.CanBeMessaged && !IsSummaryRoster;
            }
        }

        /// <summary>
        /// All five conditions must hold; call admins are never removable, and the feature flag
        /// comes from UserManager rather than from this participation's server data.
        /// </summary>
        public bool CanRemoveParticipant
        {
            get
            {
                return (ConferenceAttendeeRemovalFeatureEnabled && IsCurrentUserMeetingOrganizerOrAdmin && NotIsCurrentUser && !IsCallAdmin && !IsSummaryRoster);
            }
        }

        /// <summary>
        /// Offered only for real profiles that are neither online nor checked in, for example
        /// invited or running-late participants.
        /// </summary>
        public bool CanEmail
        {
            get
            {
                return Profile.IsRealProfile == true && Status != CallParticipationStatus.online && IsCheckedIn == false;
            }
        }

        /// <summary>
        /// Applies to other participants marked as speakers, except call admins.
        /// </summary>
        public bool CanRemovePresenterMenu
        {
            get
            {
                return (NotIsCurrentUser && IsSpeaker && !IsCallAdmin);
            }
        }

        /// <summary>
        /// Does nothing, calling neither callback, when the participant is not muted or an unmute
        /// request is already pending. Otherwise posts an unmute CallParticipationAction through
        /// the repository; on either outcome the caller's callback runs before the pending marker
        /// is cleared, and on failure the general error display follows. Volume is not changed
        /// here.
        /// </summary>
        public virtual void SendUnmuteToServer(Action ok, Action<IEvmevoRepositoryError> error)
        {
            // Muted is tested first, so a call on a not-muted participant never claims the marker.
            if (this.Muted && Interlocked.CompareExchange(ref this.isSendingUnmuteToServer, 1, 0) == 0)
            {
                LogManager.Instance.LogInfo(string.Format("CallParticipation({0}): Sending unmute to server: " + Volume, Id));
                CallParticipationAction unmuteAction = new CallParticipationAction(this, ParticipationAction.unmute);
                 EvmevoRepository<CallParticipationAction>.Instance.Create(unmuteAction,
                    action =>
                    {
                        LogManager.Instance.LogInfo("Successfully unmuted.");
                        if (ok != null)
                        {
                            ok.Invoke();
                        }
                        this.isSendingUnmuteToServer = 0;
                    },
                    err =>
                    {
                        LogManager.Instance.LogError("Failed unmute call" + err.Message);
                        if (error != null)
                        {
                            error.Invoke(err);
                        }
                        this.isSendingUnmuteToServer = 0;
                        err.ShowGeneralError();
                    });
            }
        }

        /// <summary>
        /// Counterpart of SendUnmuteToServer with its own marker, so a mute and an unmute request
        /// can be pending at the same time; skipped when the participant is already muted.
        /// </summary>
        public virtual void SendMuteToServer(Action ok, Action<IEvmevoRepositoryError> error)
        {
            if (this.NotMuted && Interlocked.CompareExchange(ref this.isSendingMuteToServer, 1, 0) == 0)
            {
                LogManager.Instance.LogInfo(string.Format("CallParticipation({0}): Sending mute to server: " + Volume, Id));
                CallParticipationAction muteAction = new CallParticipationAction(this, ParticipationAction.mute);
                EvmevoRepository<CallParticipationAction>.Instance.Create(muteAction,
                    action =>
                    {
                        LogManager.Instance.LogInfo("Successfully muted.");
                        if (ok != null)
                        {
                            ok.Invoke();
                        }
                        this.isSendingMuteToServer = 0;
                    },
                    err =>
                    {
                        LogManager.Instance.LogError("Failed mute call" + err.Message);
                        if (error != null)
                        {
                            error.Invoke(err);
                        }
                        this.isSendingMuteToServer = 0;
                        err.ShowGeneralError();
                    });
            }
        }

        /// <summary>
        /// Never sends for the viewer's own row; otherwise it uses the same single-pending guard
        /// and callback order as the mute requests, with Status added to the log lines.
        /// </summary>
        public virtual void SendRemoveParticipantToServer(Action ok, Action<IEvmevoRepositoryError> error)
        {
            if ((this.NotIsCurrentUser) && Interlocked.CompareExchange(ref this.isSendingRemoveParticipantToServer, 1, 0) == 0)
            {
                LogManager.Instance.LogInfo(string.Format("CallParticipation({0}): Status={1} Sending Remove Participant to server {2}", Id, Status, Volume));
                CallParticipationAction removeParticipantAction = new CallParticipationAction(this, ParticipationAction.remove);
                EvmevoRepository<CallParticipationAction>.Instance.Create(removeParticipantAction,
                    action =>
                    {
                        LogManager.Instance.LogInfo(string.Format("CallParticipation({0}): Successfully Removed Participant with Status={1}.", Id, Status));
                        if (ok != null)
                        {
                            ok.Invoke();
                        }
                        this.isSendingRemoveParticipantToServer = 0;
                    },
                    err =>
                    {
                        LogManager.Instance.LogError(string.Format("CallParticipation({0}): Failed Removed Participant with Status={1} Error({2})", Id, Status, err.Message));
                        if (error != null)
                        {
                            error.Invoke(err);
                        }
                        this.isSendingRemoveParticipantToServer = 0;
                        err.ShowGeneralError();
                    });
            }
        }
    }
}
