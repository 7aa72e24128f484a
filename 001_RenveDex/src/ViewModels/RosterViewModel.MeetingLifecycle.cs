/*
 * Runs the meeting side of the roster: joining, roster updates, mute, audio, screen share and
 * leaving. AssignMeeting resets the per-meeting state, stores the meeting and its current
 * participation, then calls Init. AssignCall takes each newer call under assignCallLock. It
 * compares the ids of others present with the previous set to announce joins and leaves, then
 * UpdateRosterUI groups the participations by status for the lists and counts. Leave takes the
 * meeting out under assignMeetingLock so that only one caller tears down: it tells the server,
 * removes update handles, stops media, closes windows, offers feedback and re-enables the call
 * button. The native screen client calls back into this instance through a GCHandle that is passed
 * as context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows;
using System.Windows.Input;
using RenveDex.Audio;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Managers.Juggernaut;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Notifications;
using RenveDex.Properties;
using RenveDex.Screen;
using RenveDex.Video;
using EventManager = RenveDex.Managers.EventManager;

namespace RenveDex.ViewModels
{
    public partial class RosterViewModel : BaseViewModel, IDisposable
    {
        private bool _showHostedView;
        private bool _showNativeMeetingView;
        /// <summary>
        /// Profile ids of other people who were present at the last AssignCall. The next roster is
        /// compared with this set to find joins and leaves, and AssignMeeting empties it for each
        /// new meeting.
        /// </summary>
        private HashSet<string> presentProfileIds = new HashSet<string>();
        // Delegates handed to the screen client stay referenced here for the life of the process.
        private static ScreenClientCallback screenClientCallback;
        /// <summary>
        /// Static, so one pair of delegates serves every instance. InitializeScreenClient assigns
        /// each one only when it is still null.
        /// </summary>
        private static ScreenClientLogCallback screenClientLogCallback;

        #region Meeting state

        /// <summary>
        /// A newer copy of the same meeting replaces the old one, so the value is assigned even
        /// when it equals the current meeting.
        /// </summary>
        public Meeting CurrentMeeting
        {
            get { return _currentMeeting; }
            set
            {
                // Leave reads and clears the same field under this lock. The change notices are
                // raised after the lock is released.
                lock (assignMeetingLock)
                {
                    _currentMeeting = value;
                }
                RaisePropertyChanged(() => CurrentMeeting);
                // Organizer-or-admin depends on the meeting, so its notice is raised with every
                // assignment.
                RaisePropertyChanged(() => IsCurrentUserMeetingOrganizerOrAdmin);
            }
        }

        public RoomViewModel CurrentMeetingRoom { get { return _currentMeetingRoom; } set { SetValueAndRaiseEvent(ref _currentMeetingRoom, value, () => CurrentMeetingRoom); } }

        public string CurrentMeetingRoomID
        {
            get
            {
                // The meeting is read once into a local, so a Leave on another thread that clears
                // it cannot cause a null access between the checks. Most methods below use the
                // same pattern.
                var meeting = CurrentMeeting;
                return meeting != null && meeting.MeetingChatRoom != null ? meeting.MeetingChatRoom.Id : null;
            }
        }

        public string HostedBrowserID { get { return _hostedBrowserID; } set { SetValueAndRaiseEvent(ref _hostedBrowserID, value, () => HostedBrowserID); } }
        public string Title { get { return title; } set { SetValueAndRaiseEvent(ref title, value, () => Title, titleLock); } }
        public string HeaderAttendees { get { return headerAttendees; } set { SetValueAndRaiseEvent(ref headerAttendees, value, () => HeaderAttendees); } }
        public string MeetingSummary { get { return meetingSummary; } set { SetValueAndRaiseEvent(ref meetingSummary, value, () => MeetingSummary); } }
        public bool UseMyAudio { get { return useMyAudio; } set { SetValueAndRaiseEvent(ref useMyAudio, value, () => UseMyAudio, useMyAudioLock); } }
        public bool IsCurrentUserPresent { get { return isCurrentUserPresent; } set { SetValueAndRaiseEvent(ref isCurrentUserPresent, value, () => IsCurrentUserPresent, presentLock); } }
        public bool IsCurrentUserMeetingAdmin { get { return isCurrentUserMeetingAdmin; } set { SetValueAndRaiseEvent(ref isCurrentUserMeetingAdmin, value, () => IsCurrentUserMeetingAdmin); } }
        /// <summary>
        /// Has no setter. UpdateRosterUI raises its change notice after CurrentParticipant may have
        /// changed.
        /// </summary>
        public bool IsCallAdmin { get { return CurrentParticipant != null && CurrentParticipant.IsCallAdmin; } }
        /// <summary>
        /// isCurrentUserSpeaker is taken from the participation's IsSpeaker in UpdateRosterUI.
        /// </summary>
        public bool IsCurrentUserMeetingOrganizerOrAdminOrSpeaker { get { return IsCurrentUserMeetingOrganizerOrAdmin || isCurrentUserSpeaker; } }
        public bool DisplayCurrentUserPromotionDialog { get { return displayCurrentUserPromotionDialog; } set { SetValueAndRaiseEvent(ref displayCurrentUserPromotionDialog, value, () => DisplayCurrentUserPromotionDialog); } }
        public bool IsMultipersonOrScheduled { get { return isMultipersonOrScheduled; } set { SetValueAndRaiseEvent(ref isMultipersonOrScheduled, value, () => IsMultipersonOrScheduled); } }
        public bool IsP2p { get { return isP2p; } set { SetValueAndRaiseEvent(ref isP2p, value, () => IsP2p); } }
        public bool IsLargeCall { get { return isLargeCall; } set { SetValueAndRaiseEvent(ref isLargeCall, value, () => IsLargeCall); } }
        public bool IsMeetingRecorded { get { return isMeetingRecorded; } set { SetValueAndRaiseEvent(ref isMeetingRecorded, value, () => IsMeetingRecorded); } }
        public bool IsEventModeEnabled { get { return isEventModeEnabled; } set { SetValueAndRaiseEvent(ref isEventModeEnabled, value, () => IsEventModeEnabled); } }
        public bool IsAttendeeUnmuteEnabled { get { return isAttendeeUnmuteEnabled; } set { SetValueAndRaiseEvent(ref isAttendeeUnmuteEnabled, value, () => IsAttendeeUnmuteEnabled); } }
        public bool IsMuteMenuChecked { get { return isMuteMenuChecked; } set { SetValueAndRaiseEvent(ref isMuteMenuChecked, value, () => IsMuteMenuChecked); } }
        public bool IsDetailedMeetingInfoExpended { get { return isDetailedMeetingInfoExpended; } set { SetValueAndRaiseEvent(ref isDetailedMeetingInfoExpended, value, () => IsDetailedMeetingInfoExpended); } }
        public bool IsAttendeesSidebarExpanded { get { return isAttendeesSidebarExpanded; } set { SetValueAndRaiseEvent(ref isAttendeesSidebarExpanded, value, () => IsAttendeesSidebarExpanded); } }
        public bool IsFullScreenMode { get { return _isFullScreenMode; } set { SetValueAndRaiseEvent(ref _isFullScreenMode, value, () => IsFullScreenMode); } }
        public bool IsVideoWindowManuallyClosed { get { return _isVideoWindowManuallyClosed; } set { SetValueAndRaiseEvent(ref _isVideoWindowManuallyClosed, value, () => IsVideoWindowManuallyClosed); } }
        /// <summary>
        /// Both settings are read again from the app settings on every get.
        /// </summary>
        public bool NeedShowPreviewForMyVideo { get { return ConfigManager.AppSettings.ShowPreviewForMyVideo; } }
        public bool NeedNotifyForAllCallEvents { get { return ConfigManager.AppSettings.NotifyForAllCallEvents; } }
        public bool EnableShareButton { get { return enableShareButton; } set { SetValueAndRaiseEvent(ref enableShareButton, value, () => EnableShareButton, shareButtonLock); } }
        public bool ViewingEnabled { get { return _viewingEnabled; } set { SetValueAndRaiseEvent(ref _viewingEnabled, value, () => ViewingEnabled, viewingEnabledLock); } }
        public Profile SomeonePresenting { get { return someonePresenting; } set { SetValueAndRaiseEvent(ref someonePresenting, value, () => SomeonePresenting, someoneLock); } }
        public ScreenClientViewModel Scvm { get { return scvm; } }

        /// <summary>
        /// Unmuting is refused while attendee unmute is off for anyone who is not organizer, admin
        /// or speaker. Otherwise the microphone follows the value and the server is told.
        /// </summary>
        public bool IsCurrentUserMuted
        {
            get { return isCurrentUserMuted; }
            set
            {
                // Only a change from muted to unmuted is checked; muting is always allowed.
                // Example: an attendee who is muted, with attendee unmute off and no speaker role,
                // gets the dialog and stays muted.
                if (!value && isCurrentUserMuted && !IsAttendeeUnmuteEnabled && !IsCurrentUserMeetingOrganizerOrAdminOrSpeaker)
                {
                    DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_IsCurrentUserMuted_Unmute_Disabled, Resources.RosterViewModel_IsCurrentUserMuted_Unmute_Disabled,
                        Resources.RosterViewModel_IsCurrentUserMuted_The_unmute_feature_has_been_disabled_by_the_host__If_you_need_to_unmute__ask_the_host_to_enable_Attendee_Unmute_,
                        new string[] { Resources.RosterViewModel_IsCurrentUserMuted_OK }, DialogHelper.InfoIcon, null);
                    // Raised with the value unchanged, so a bound toggle goes back to showing
                    // muted.
                    RaisePropertyChanged(() => IsCurrentUserMuted);
                    return;
                }
                // The stored value changes first, then the local microphone, then the server is
                // told. The server calls pass no callbacks, so their results are not handled here.
                SetValueAndRaiseEvent(ref isCurrentUserMuted, value, () => IsCurrentUserMuted, mutedLock);
                SetAudioMuted(value);
                var participant = CurrentParticipant;
                if (participant != null)
                {
                    if (value)
                        participant.SendMuteToServer(null, null);
                    else
                        participant.SendUnmuteToServer(null, null);
                }
            }
        }

        private void SetAudioMuted(bool muted)
        {
            // Does nothing while computer audio is off. The stored mute is still applied by
            // OnStartSessionSucceed once a session starts.
            if (!useMyAudio)
                return;
            // The feature flag chooses between the singleton audio client and the per-session
            // client. Connect makes the same choice.
            if (FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
            {
                AudioSingleton.AudioClient.Instance.Muted = muted;
            }
            else
            {
                // AudioSessionManager.Instance can be null, and so can its current session; either
                // one skips the change.
                var session = AudioSessionManager.Instance == null ? null : AudioSessionManager.Instance.CurrentSession;
                if (session != null)
                    session.Muted = muted;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// A new command is built on each read. All three commands need a current meeting to
        /// execute.
        /// </summary>
        public ICommand LeaveCall { get { return new DelegateCommand(() => LeaveMeeting(), CanExecute); } }
        public ICommand DisableAudioCommand { get { return new DelegateCommand(DisableAudio, CanExecute); } }
        /// <summary>
        /// Unlike the other two, this command is cached after the first read.
        /// </summary>
        public ICommand ShowMeetingInfoCommand { get { return _showMeetingInfoCommand ?? (_showMeetingInfoCommand = new DelegateCommand(ShowMeetingInfo, CanExecute)); } }

        private bool CanExecute()
        {
            return CurrentMeeting != null;
        }

        private void ShowMeetingInfo()
        {
            var meeting = CurrentMeeting;
            if (meeting == null)
                return;
            // The meeting is captured when the command runs. The view model is set on the UI
            // thread once the window exists, and the window is kept in meetingInfoWindow.
            WindowManager.Instance.ShowNotificationWindow(typeof(MeetingInfo), win =>
            {
                meetingInfoWindow = win;
                UIRunner.Instance.Invoke(() =>
                {
                    var viewModel = win.DataContext as MeetingInfoViewModel;
                    if (viewModel != null)
                        viewModel.CurrentMeeting = meeting;
                });
            }, null, -1, false, typeof(RosterViewModel));
        }

        /// <summary>
        /// Remote mute is refused, with a dialog, when the host disabled it and the current user
        /// is neither organizer nor admin.
        /// </summary>
        private bool CanExecuteRemoteMute()
        {
            var meeting = CurrentMeeting;
            // A true result lets the remote mute go ahead. The dialog is shown as a side effect of
            // the check itself.
            if (meeting != null && meeting.DisableRemoteMute && !IsCurrentUserMeetingOrganizerOrAdmin)
            {
                DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_CanExecuteRemoteMute_Muting_Disabled, Resources.RosterViewModel_CanExecuteRemoteMute_Muting_Disabled,
                    Resources.RosterViewModel_CanExecuteRemoteMute_Muting_others_has_been_disabled_by_the_host_,
                    new string[] { Resources.RosterViewModel_IsCurrentUserMuted_OK }, DialogHelper.InfoIcon, null);
                return false;
            }
            return true;
        }

        private void SendMess(object obj)
        {
            var participant = obj as CallParticipation;
            if (participant != null && participant.Profile != null)
            {
                // Opens or requests a conversation with just this participant's profile id.
                EventManager.Instance.Send(new ConversationRequestedEvent(new[] { participant.Profile.Id }));
            }
        }

        private void RemoveParticipantInternal(object obj)
        {
            var participant = obj as CallParticipation;
            if (participant != null && CurrentMeeting != null)
            {
                // Only success is logged here; no error callback is passed.
                participant.SendRemoveParticipantToServer(() => LogManager.Instance.LogInfo("Successfully removed participant ", participant.Id), null);
            }
        }

        /// <summary>
        /// Shows the participant the dial-in details and, on Send, mails them to that participant.
        /// </summary>
        private void GetDialIn(object obj)
        {
            var participant = obj as CallParticipation;
            var meeting = CurrentMeeting;
            if (participant == null || participant.Profile == null || meeting == null)
                return;

            DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_GetDialIn_Email_Meeting_Info, Resources.RosterViewModel_GetDialIn_Send_email_with_this_info_,
                GetDialInInfo(meeting, participant.Profile),
                new string[] { Resources.RosterViewModel_GetDialIn_Send, Resources.RosterViewModel_AudioDevicesInitialize_Cancel }, DialogHelper.QuestionIcon,
                result =>
                {
                    // Result 0 is the first button, Send. Cancel or closing the dialog sends
                    // nothing.
                    if (result == 0)
                        SendDialInInfo(participant.Profile);
                });
        }

        private string GetDialInInfo(Meeting meeting, Profile profile)
        {
            // The first line always has the profile's own dial-in number and formatted PIN. The
            // default and toll-free numbers are added only when set, and the lines are joined with
            // newlines.
            var lines = new List<string> { string.Format(Resources.RosterViewModel_ShowJoinByDialin_, meeting.GetDialInForProfile(profile), MeetingPinHelper.GetFormattedPIN(meeting.GetPasscodeForProfile(profile))) };
            if (!string.IsNullOrEmpty(meeting.DefaultDialInNumber))
                lines.Add(Resources.RosterViewModel_GetDialIn_ + ": " + meeting.DefaultDialInNumber);
            if (!string.IsNullOrEmpty(meeting.DefaultTollFreeDialInNumber))
                lines.Add(Resources.RosterViewModel_GetDialIn_1 + ": " + meeting.DefaultTollFreeDialInNumber);
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Opens the mail program with the dial-in details addressed to the profile.
        /// </summary>
        private void SendDialInInfo(Profile profile)
        {
            var meeting = CurrentMeeting;
            // Without an e-mail address on the profile there is no one to address the mail to, so
            // nothing is started.
            if (meeting == null || profile == null || string.IsNullOrEmpty(profile.Email))
                return;
            // Summary and body are URL-path-encoded before they are placed in the mailto URI.
            ProcessStartHelper.StartProcess("mailto:" + profile.Email + "?subject=" + HttpUtility.UrlPathEncode(meeting.Summary) + "&body=" + HttpUtility.UrlPathEncode(GetDialInInfo(meeting, profile)),
                "Error load email application...");
        }

        private void OnAddCaller()
        {
            var meeting = CurrentMeeting;
            if (meeting == null)
                return;
            // The dialog starts with the current attendees. SelectedProfiles is read once
            // ShowModalWindow returns, and null means nothing was chosen.
            var model = new ContactSelectViewModel(DialogType.InviteOthers, "", meeting.Attendees);
            WindowManager.Instance.ShowModalWindow(typeof(ContactSelectViewModel), true, model, typeof(RosterViewModel));
            if (model.SelectedProfiles == null)
                return;
            foreach (var profile in model.SelectedProfiles)
            {
                // One create request is sent per selected profile, and each failure is handled on
                // its own. A paywall error shows the upgrade dialog, a full meeting shows the
                // capacity dialog, and any other error shows the general error.
                EvmevoRepository<MeetingAddCallerAction>.Instance.Create(new MeetingAddCallerAction { Meeting = meeting, Profile = profile },
                    ok => LogManager.Instance.LogInfo(string.Format("Successfully added caller {0} to meeting {1}", profile.Id, meeting.Id)),
                    err =>
                    {
                        LogManager.Instance.LogError(string.Format("Error adding caller {0} to meeting {1}", profile.Id, meeting.Id));
                        if (err.IsPaywallDisabledForHostError())
                            PaywallSettingHelper.ShowPaywallSettingDisabledDialog(Resources.RosterViewModel_OnAddCaller_The_host_must_upgrade_to_Evmevo_Pro_to_allow_use_of_this_feature__Contact_sales_to_upgrade_or_start_a_free_trial_);
                        else if (err.IsMeetingAtCapacity())
                            MeetingPinHelper.ShowMeetingAtCapacityDialog(Resources.Meeting_at_capacity_message_invite);
                        else
                            err.ShowGeneralError();
                    });
            }
        }

        /// <summary>
        /// The chosen people who are in the call become presenters in one request.
        /// </summary>
        private void OnAddPresenters()
        {
            var meeting = CurrentMeeting;
            if (meeting == null || meeting.Call == null)
                return;
            // Current speakers and call admins are passed to the dialog as the people already
            // chosen.
            var presenters = meeting.Call.Participations.Where(p => (p.IsSpeaker || p.IsCallAdmin) && p.Profile != null).Select(p => p.Profile).ToList();
            var model = new ContactSelectViewModel(DialogType.InviteOthers, "", presenters)
            {
                Title = Resources.RosterViewModel_OnAddPresenters_Add_Presenters,
                ButtonContent = Resources.RosterViewModel_OnAddPresenters_Add
            };
            WindowManager.Instance.ShowModalWindow(typeof(ContactSelectViewModel), true, model, typeof(RosterViewModel));
            if (model.SelectedProfiles == null)
                return;
            // Chosen profiles without a participation in the call are dropped. Example: three are
            // chosen and one is not in the call, so two ids are sent; if none remain, no request
            // is made.
            var ids = model.SelectedProfiles.Select(p => meeting.Call.GetParticipationForProfile(p)).Where(p => p != null).Select(p => p.Id).ToList();
            if (ids.Count == 0)
                return;
            EvmevoRepository<CallAddSpeakers>.Instance.Create(new CallAddSpeakers { Call = meeting.Call, ParticipationIds = ids },
                ok => LogManager.Instance.LogInfo("Successfully adding speakers..."),
                err =>
                {
                    LogManager.Instance.LogError("Error adding speakers...");
                    err.ShowGeneralError();
                });
        }

        #endregion

        #region Joining and leaving

        private void AssignMeeting(Meeting meeting, string currentUserProfileId, string currentUserProfileDisplayName, RosterParticipation selfRoster)
        {
            // The per-meeting state is reset before the new meeting is stored. The revision
            // restarts at the lowest int value, below any real revision number.
            callEndedDialogShowed = false;
            rosterRevision = int.MinValue;
            presentProfileIds = new HashSet<string>();
            CurrentMeeting = meeting;
            // The given roster participation, cast to a call participation, is used when present;
            // otherwise the meeting's participation for the current user is used.
            CurrentParticipant = (CallParticipation)selfRoster ?? meeting.ParticipationForCurrentUser;
            MeetingSummary = meeting.Summary;
            MeetingRegion = meeting.MeetingRegion;
            IsP2p = meeting.P2P;
            IsMultipersonOrScheduled = meeting.IsMultipersonOrScheduled;
            IsCurrentUserMeetingAdmin = CurrentParticipant != null && CurrentParticipant.IsCallAdmin;
            // The meeting chat room gets a view model, built on the UI thread, only outside hybrid
            // mode and only when the meeting has a room.
            if (!UserManager.Instance.IsHybridMode && meeting.MeetingChatRoom != null)
            {
                UIRunner.Instance.Invoke(() => CurrentMeetingRoom = new RoomViewModel(meeting.MeetingChatRoom));
            }
            // Init runs last, once the meeting, participant and flags above are set.
            Init(currentUserProfileId, currentUserProfileDisplayName, selfRoster);
        }

        private ILookup<CallParticipationStatus, CallParticipation> GroupCallParticipations(IEnumerable<CallParticipation> participations)
        {
            // A lookup returns an empty sequence for a status with no entries, so UpdateRosterUI
            // can index every status without checks.
            return participations.ToLookup(p => p.Status);
        }

        /// <summary>
        /// Fills the roster lists and counts from the grouped participations, and takes the
        /// current user's state (presence, speaker, mute, presenter) from its own participation.
        /// </summary>
        private void UpdateRosterUI(bool isLargeCall, ILookup<CallParticipationStatus, CallParticipation> groups, Roster roster, RosterParticipation selfRosterParticipation)
        {
            // Built once and used for the list, the counts, the empty-mode check and the presenter
            // search.
            var present = groups[CallParticipationStatus.present].ToList();
            PresentParticipants = present.Select(p => new CallParticipationViewModel(p)).ToList();
            InvitedCallParticipations = groups[CallParticipationStatus.invited].ToList();
            HungupCallParticipations = groups[CallParticipationStatus.hung_up].ToList();
            DroppedCallParticipations = groups[CallParticipationStatus.dropped].ToList();
            RunningLateCallParticipations = groups[CallParticipationStatus.running_late].ToList();
            CheckedinCallParticipations = groups[CallParticipationStatus.checked_in].ToList();
            DeclinedCallParticipations = groups[CallParticipationStatus.declined].ToList();
            InactiveCallParticipations = groups[CallParticipationStatus.inactive].ToList();
            // Example: 3 present, 1 inactive, 2 invited and 1 checked in give PresentInactiveCount
            // 4 and InvitedCount 3.
            PresentInactiveCount = present.Count + InactiveCallParticipations.Count;
            InvitedCount = InvitedCallParticipations.Count + CheckedinCallParticipations.Count;
            RunningLateCount = RunningLateCallParticipations.Count;
            DroppedCount = DroppedCallParticipations.Count;
            LeftCount = HungupCallParticipations.Count;
            DeclinedCount = DeclinedCallParticipations.Count;
            // Both are true or visible only when someone other than the current user is present.
            // The current user alone leaves IsEmptyMode visible.
            IsPresentCallersWithAudioGreaterThanZero = present.Any(p => !p.IsCurrentUser);
            IsEmptyMode = present.Any(p => !p.IsCurrentUser) ? Visibility.Collapsed : Visibility.Visible;

            // The given roster participation wins. Otherwise the first participation flagged as
            // the current user, across all statuses, is used.
            var self = (CallParticipation)selfRosterParticipation ?? groups.SelectMany(g => g).FirstOrDefault(p => p.IsCurrentUser);
            if (self != null)
            {
                CurrentParticipant = self;
                isCurrentUserSpeaker = self.IsSpeaker;
                IsCurrentUserPresent = self.Status == CallParticipationStatus.present;
                // A mute set on the server (for example by the host) mutes the microphone here.
                if (self.Muter != null && !isCurrentUserMuted)
                {
                    // The field is set directly rather than through the IsCurrentUserMuted setter,
                    // so no mute is sent back to the server. Only the muted direction is taken
                    // from the server here.
                    SetValueAndRaiseEvent(ref isCurrentUserMuted, true, () => IsCurrentUserMuted, mutedLock);
                    SetAudioMuted(true);
                }
            }
            // Someone else starting to share is offered for viewing; a share that ends stops viewing.
            var presenter = present.FirstOrDefault(p => p.SharedScreenIndicator == "present");
            var presenterProfile = presenter == null ? null : presenter.Profile;
            // newPresenter is computed before SomeonePresenting is overwritten on the next line,
            // so the comparison uses the previous presenter. Example: A is presenting and then B
            // starts, so newPresenter is true; the current user's own share never counts.
            bool newPresenter = presenterProfile != null && !presenter.IsCurrentUser && (someonePresenting == null || someonePresenting.Id != presenterProfile.Id);
            SomeonePresenting = presenterProfile;
            // If the current user is not viewing, the share is offered for viewing; if they are
            // already viewing, they are told the presenter changed.
            if (newPresenter && !isViewing)
                ShowScreenNotification(presenterProfile);
            else if (newPresenter)
                ShowScreenPresenterSwitchNotification(presenterProfile);
            else if (presenterProfile == null && isViewing)
                IsViewing = false;
            RaisePropertyChanged(() => IsCallAdmin);
        }

        private void ShowScreenNotification(Profile presenter)
        {
            WindowManager.Instance.ShowNotificationWindow(typeof(ScreenNotification), win =>
            {
                // Kept so that Leave can close this window.
                _screenNotificationWindow = win;
                UIRunner.Instance.Invoke(() =>
                {
                    var viewModel = win.DataContext as ScreenNotificationViewModel;
                    if (viewModel != null)
                    {
                        viewModel.Profile = presenter;
                        viewModel.RosterViewModel = this;
                    }
                });
            }, null);
        }

        /// <summary>
        /// While a shared screen is viewed, another attendee took over presenting.
        /// </summary>
        private void ShowScreenPresenterSwitchNotification(Profile presenter)
        {
            WindowManager.Instance.ShowNotificationWindow(typeof(ScreenPresenterSwitchNotification), win =>
            {
                // Kept so that Leave can close this window.
                _screenPresenterSwitchNotificationWindow = win;
                UIRunner.Instance.Invoke(() =>
                {
                    var viewModel = win.DataContext as ScreenPresenterSwitchNotificationViewModel;
                    if (viewModel != null)
                    {
                        viewModel.Profile = presenter;
                        viewModel.RosterViewModel = this;
                    }
                });
            }, null);
        }

        /// <summary>
        /// Applies a newer roster to the call; with notify set, joins and leaves of others and
        /// recording changes are announced.
        /// </summary>
        private void AssignCall(Call call, Roster roster, bool notify)
        {
            var meeting = CurrentMeeting;
            if (call == null || call.Participations == null || meeting == null)
                return;
            // The lock keeps roster updates from interleaving while the present set and lists are
            // replaced. The new set leaves out the current user and participations without a
            // profile.
            lock (assignCallLock)
            {
                var present = new HashSet<string>(call.Participations.Where(p => p.Status == CallParticipationStatus.present && p.Profile != null && !p.IsCurrentUser).Select(p => p.Profile.Id));
                if (notify && NeedNotifyForAllCallEvents)
                {
                    // Picks profiles whose presence differs between the two sets. Example: old {A,
                    // B} and new {B, C} announce C as joined and A as left.
                    foreach (var p in call.Participations.Where(p => p.Profile != null && present.Contains(p.Profile.Id) != presentProfileIds.Contains(p.Profile.Id)))
                    {
                        WindowManager.Instance.LaunchNewRosterNotification(meeting, p.Profile.DisplayName + " " + (present.Contains(p.Profile.Id) ? Resources.RosterViewModel_AssignCall_Joined : Resources.RosterViewModel_AssignCall_Left));
                    }
                }
                // Replaced even when notify is false, so the next comparison is made against this
                // roster.
                presentProfileIds = present;
                UpdateRosterUI(IsLargeCall, GroupCallParticipations(call.Participations), roster, null);
                // isMeetingRecorded still holds the previous value here; it is updated two lines
                // below.
                if (notify && call.IsRecording != isMeetingRecorded)
                {
                    WindowManager.Instance.LaunchNewRosterNotification(meeting, call.IsRecording ? Resources.RosterViewModel_Init_This_meeting_is_now_being_recorded_ : Resources.RosterViewModel_NoLongerRecorded);
                }
                IsMeetingRecorded = call.IsRecording;
                IsMuteAllOnJoinChecked = call.MuteOnJoinBy != null;
            }
        }

        /// <summary>
        /// When the host asked for callers to be muted on join, a caller who is neither organizer
        /// nor admin joins muted and is told so.
        /// </summary>
        private void CheckIsCurrentUserMutedOnJoin(Meeting meeting)
        {
            var call = meeting.Call;
            // A non-null MuteOnJoinBy means the host asked for callers to be muted when they join.
            IsMuteAllOnJoinChecked = call != null && call.MuteOnJoinBy != null;
            if (IsMuteAllOnJoinChecked && !IsCurrentUserMeetingOrganizerOrAdmin && !isCurrentUserMuted)
            {
                // Goes through the IsCurrentUserMuted setter, so the microphone and the server are
                // muted too. The setter's unmute restriction does not apply to a mute.
                IsCurrentUserMuted = true;
                WindowManager.Instance.LaunchNewRosterNotification(meeting, Resources.RosterViewModel_CheckIsCurrentUserMutedOnJoin_The_host_has_requested_that_callers_be_muted_when_they_join_the_call_);
            }
        }

        /// <summary>
        /// Turns computer audio on again for the current meeting.
        /// </summary>
        public void Connect()
        {
            var meeting = CurrentMeeting;
            var user = CurrentUser;
            if (meeting == null || meeting.Call == null || user == null)
                return;
            // Set before the audio starts, so SetAudioMuted acts when OnStartSessionSucceed
            // applies an earlier mute.
            UseMyAudio = true;
            // Only the per-session client needs InitializeAudioClient. The singleton path skips
            // it.
            if (!FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
                InitializeAudioClient();
            StartAudio(user.Id, meeting.Call);
        }

        /// <summary>
        /// Stops computer audio; the user stays in the meeting (for example on dial-in).
        /// </summary>
        private void DisableAudio()
        {
            // Cleared first, so later SetAudioMuted calls do nothing while the audio is off.
            UseMyAudio = false;
            StopAudio();
        }

        /// <summary>
        /// With the host's confirmation an organizer or admin ends a multi-person meeting for all
        /// or only leaves it; any other meeting is ended at once.
        /// </summary>
        private void EndMeeting(object obj = null)
        {
            var meeting = CurrentMeeting;
            if (meeting == null)
                return;
            // A meeting that is not multi-person or scheduled is ended for everyone without a
            // dialog.
            if (!meeting.IsMultipersonOrScheduled)
            {
                EndMeetingForAll(meeting);
                return;
            }
            DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_EndMeeting_End_Meeting, Resources.RosterViewModel_EndMeeting_End_Meeting,
                Resources.RosterViewModel_EndMeeting_Are_you_sure_you_want_to_end_this_meeting_for_everyone_,
                new string[] { Resources.RosterViewModel_EndMeeting_End_Meeting_for_All, Resources.RosterViewModel_EndMeeting_Leave_Meeting }, DialogHelper.QuestionIcon,
                result =>
                {
                    // Result 0 ends the meeting for all and 1 only leaves it; closing the dialog
                    // any other way does nothing.
                    if (result == 0)
                        EndMeetingForAll(meeting);
                    else if (result == 1)
                        LeaveMeeting();
                });
        }

        private void EndMeetingForAll(Meeting meeting)
        {
            // No failure callback is passed to End. Leave then runs without a hang-up, silently
            // and with the feedback view allowed.
            meeting.End(m => LogManager.Instance.LogInfo("RosterViewModel:: ended meeting ", m.Id), null);
            Leave(false, true, true);
        }

        /// <summary>
        /// Leaves the current meeting: the server is told, media stop and the meeting windows
        /// close. Unless silent, a "call ended" dialog names who ended the call; the feedback view
        /// is offered when requested and the call asks for feedback.
        /// </summary>
        internal void LeaveMeeting(bool silent = true, bool showFeedbackView = true)
        {
            Leave(true, silent, showFeedbackView);
        }

        private void Leave(bool hangUp, bool silent, bool showFeedbackView)
        {
            Meeting meeting;
            // The meeting is taken and cleared in one step under the lock, so when Leave runs
            // twice only the first call gets past the null check below.
            lock (assignMeetingLock)
            {
                meeting = _currentMeeting;
                _currentMeeting = null;
            }
            if (meeting == null)
                return;
            LogManager.Instance.LogInfo("RosterViewModel:: leaving meeting ", meeting.Id);
            // Raised after the field was cleared, so bindings see no meeting.
            RaisePropertyChanged(() => CurrentMeeting);

            var participant = CurrentParticipant;
            // A hang-up is sent only when asked for, when there is a participant and when the
            // meeting has not already ended.
            if (hangUp && participant != null && meeting.EndedAt == null)
            {
                EvmevoRepository<CallParticipationAction>.Instance.Create(new CallParticipationAction(participant, ParticipationAction.hung_up),
                    ok => LogManager.Instance.LogInfo("RosterViewModel:: left the call"),
                    err => LogManager.Instance.LogError("RosterViewModel:: leaving the call failed: ", err.Message));
            }

            // Update handles are removed first, so no meeting or roster update arrives while
            // screen, video and audio are torn down.
            RemoveJuggHandles(meeting);
            CloseScreenAndVideo();
            StopAudio();
            DestroyScreenClient();
            UnregisterEvents();
            SystemHelper.Instance.ReleaseSystemActionWhenIdleTimeout();
            WindowManager.Instance.CloseMutedBanner();
            if (reconnectingStatusDialog != null)
                WindowManager.Instance.CloseNotificationWindow(reconnectingStatusDialog, null);
            if (_screenNotificationWindow != null)
                WindowManager.Instance.CloseNotificationWindow(_screenNotificationWindow, null);
            if (_screenPresenterSwitchNotificationWindow != null)
                WindowManager.Instance.CloseNotificationWindow(_screenPresenterSwitchNotificationWindow, null);
            // Per-meeting view state is cleared after the windows that use it are closed.
            CurrentParticipant = null;
            SomeonePresenting = null;
            CurrentMeetingRoom = null;
            IsRosterVisible = false;

            // Feedback needs the caller's consent flag, a meeting prompt other than None and a
            // call whose id can be sent.
            bool wantsFeedback = showFeedbackView && meetingPrompt != MeetingPrompt.None && meeting.Call != null;
            if (!silent)
            {
                // With feedback wanted, the dialog has OK at index 0 and Leave Feedback at index
                // 1.
                var buttons = wantsFeedback
                    ? new string[] { Resources.OkButton, Resources.RosterViewModel_InitializeJuggHandles_Leave_Feedback }
                    : new string[] { Resources.OkButton };
                // Names the person who ended the call when one is set; otherwise a general "call
                // ended" text is shown.
                string text = meeting.Ender != null ? meeting.EnderDisplayName + " " + Resources.RosterViewModel_InitializeJuggHandles__has_ended_this_call_ : Resources.RosterViewModel_InitializeJuggHandles_This_call_has_been_ended_;
                DialogHelper.Instance.ShowDialogEx(null, Resources.RosterViewModel_InitializeJuggHandles_Call_Ended, Resources.RosterViewModel_InitializeJuggHandles_Call_Ended, text, buttons, DialogHelper.InfoIcon,
                    result =>
                    {
                        if (result == 1)
                            ShowCallFeedback(meeting.Call.Id);
                    });
            }
            else if (wantsFeedback)
            {
                ShowCallFeedback(meeting.Call.Id);
            }

            // Sent on every leave that got this far, so the call button is enabled again.
            EventManager.Instance.Send(new RefreshCallButtonStatusEvent { IsEnabled = true });
            if (IsAnonymous)
            {
                // The flag is checked and set under the lock, so only the first anonymous leave
                // sends LeaveCallByPinEvent.
                lock (_lockSendLeaveCallByPin)
                {
                    if (alreadySentLeaveCallByPin)
                        return;
                    alreadySentLeaveCallByPin = true;
                }
                EventManager.Instance.Send(new LeaveCallByPinEvent());
            }
            else
            {
                // For a signed-in user the main window's view model drops its meeting state
                // instead.
                var appWindowViewModel = WindowManager.Instance.GetAppWindowViewModel();
                if (appWindowViewModel != null)
                    appWindowViewModel.CleanupMeeting();
            }
        }

        private void ShowCallFeedback(string callId)
        {
            WindowManager.Instance.ShowWindow(typeof(CallFeedbackViewModel), new CallFeedbackViewModel(callId));
        }

        private void RemoveJuggHandles(Meeting meeting)
        {
            // The timer is disposed and cleared together with the update handles.
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
            if (updateMeetingHandle != null)
                meeting.RemoveUpdateAction(updateMeetingHandle);
            if (updateModeratorMeetingHandle != null)
                meeting.RemoveUpdateAction(updateModeratorMeetingHandle);
            if (updateMeetingSettingsHandle != null)
                meeting.RemoveUpdateAction(updateMeetingSettingsHandle);
            if (createUpdatePrimeRosterHandle != null)
                JuggernautManager.Instance.RemoveChannelAction(createUpdatePrimeRosterHandle);
            // Every handle is cleared, so a later teardown does not try to remove them again.
            updateMeetingHandle = updateModeratorMeetingHandle = updateMeetingSettingsHandle = createUpdatePrimeRosterHandle = null;
        }

        private void ShowReconnectDialog()
        {
            DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_ShowReconnectDialog_Network_Connection_Failed, Resources.RosterViewModel_ShowReconnectDialog_Network_Connection_Failed, null,
                new string[] { Resources.RosterViewModel_ShowReconnectDialog_Reconnect, Resources.RosterViewModel_ShowReconnectDialog_Leave }, DialogHelper.ErrorIcon,
                result =>
                {
                    // Result 0 reconnects the audio. Leave, or any other result, leaves silently
                    // without the feedback view.
                    if (result == 0)
                        Connect();
                    else
                        LeaveMeeting(true, false);
                });
        }

        public void Dispose()
        {
            // Leaves silently without feedback, then releases the screen client, the event
            // registrations, the GCHandle and the child view models.
            LeaveMeeting(true, false);
            DestroyScreenClient();
            UnregisterEvents();
            lock (gcHandleLock)
            {
                // The IsAllocated check under the lock keeps a second Dispose, or a handle that
                // was never allocated, from being freed.
                if (hRvm.IsAllocated)
                    hRvm.Free();
            }
            if (vcvm != null)
                vcvm.Dispose();
            scvm.Dispose();
            loggingDispatchThread.Dispose();
            remoteControlCC.Dispose();
        }

        #endregion

        #region Audio

        private void InitializeAudioClient()
        {
            // The delegate is kept in a field so that it stays referenced while the audio client
            // holds it.
            if (audioClientLogCallback == null)
                audioClientLogCallback = ACLogCallback;
            // The flag is shared with OnStartSessionFailure, so the audio failure dialog appears
            // at most once per instance.
            if (!AudioSessionManager.IsAudioAvailable && !audioInitFailureMessagePresented)
            {
                audioInitFailureMessagePresented = true;
                DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_ShowAudioInitFailedDialog_Audio_Failed, Resources.RosterViewModel_ShowAudioInitFailedDialog_Audio_Failed,
                    Resources.RosterViewModel_ShowAudioInitFailedDialog_Unable_to_initialize_audio, new string[] { Resources.RosterViewModel_IsCurrentUserMuted_OK }, DialogHelper.ErrorIcon, null);
            }
        }

        private void OnStartSessionSucceed()
        {
            LogManager.Instance.LogInfo("RosterViewModel:: audio session started");
            // A mute chosen before the session started is applied now that it exists.
            if (isCurrentUserMuted)
                SetAudioMuted(true);
        }

        private void OnStartSessionFailure(AudioClient.audio_client_session_failure_code code, string message)
        {
            // Both clients' failure codes are turned into strings and handled by the string
            // overload.
            OnStartSessionFailure(code.ToString(), message);
        }

        private void OnStartSessionFailure(AudioSingleton.AudioClientSession.FailureCode code, string message)
        {
            OnStartSessionFailure(code.ToString(), message);
        }

        private void OnStartSessionFailure(string code, string message)
        {
            LogManager.Instance.LogError("RosterViewModel:: audio session failed to start: " + code + " " + message);
            // Computer audio is marked off after a failed start, so mute changes skip the audio
            // client.
            UseMyAudio = false;
            if (!audioInitFailureMessagePresented)
            {
                audioInitFailureMessagePresented = true;
                DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_ShowAudioInitFailedDialog_Audio_Failed, Resources.RosterViewModel_ShowAudioInitFailedDialog_Audio_Failed,
                    Resources.RosterViewModel_ShowAudioInitFailedDialog_Unable_to_initialize_audio, new string[] { Resources.RosterViewModel_IsCurrentUserMuted_OK }, DialogHelper.ErrorIcon, null);
            }
        }

        // Both audio clients report the same connection events with the same values.
        private void OnConnectionEvent(ConnectionEvent conEvent)
        {
            OnConnectionEvent((AudioSingleton.ConnectionEvent.Event)(int)conEvent);
        }

        private void OnVolumeChange(IList<VolumeMessage> messages)
        {
            // The latest list is kept, and each entry updates the matching participation.
            volumeList = messages;
            foreach (var m in messages)
                UpdateParticipation(m.profile_id, p => p.Volume = m.volume);
        }

        private void OnVolumeChangeSingleton(IList<AudioSingleton.VolumeMessage.volume_message_t> messages)
        {
            volumeListSingleton = messages;
            foreach (var m in messages)
                UpdateParticipation(m.profile_id, p => p.Volume = m.volume);
        }

        private void OnQualityChange(IList<QualityMessage> messages)
        {
            qualityList = messages;
            foreach (var m in messages)
                UpdateParticipation(m.profile_id, p => p.Quality = m.quality);
        }

        private void OnQualityChangeSingleton(IList<AudioSingleton.QualityMessage.quality_message_t> messages)
        {
            qualityListSingleton = messages;
            foreach (var m in messages)
                UpdateParticipation(m.profile_id, p => p.Quality = m.signal_strength);
        }

        private void OnAudioMetricsMessage(AudioMetricsMessage message)
        {
            if (message.metrics != null)
                SetAudioMetrics(message.metrics.Take(message.metric_count).Select(m => new KeyValuePair<float, bool>(m.value, m.show_in_ui)));
        }

        private void OnAudioMetricsMessage(IList<AudioSingleton.AudioMetrics.audio_metric_t> metrics)
        {
            SetAudioMetrics(metrics.Select(m => new KeyValuePair<float, bool>(m.value, m.show_in_ui)));
        }

        /// <summary>
        /// The metrics shown in the roster are kept on the current user's participation, keyed by
        /// their index in the message.
        /// </summary>
        private void SetAudioMetrics(IEnumerable<KeyValuePair<float, bool>> metrics)
        {
            var participant = CurrentParticipant;
            if (participant == null)
                return;
            var values = new Dictionary<int, float>();
            int i = 0;
            foreach (var metric in metrics)
            {
                // The index counts every metric, but only those marked for the UI are stored.
                // Example: [a shown, b hidden, c shown] gives {0: a, 2: c}.
                if (metric.Value)
                    values[i] = metric.Key;
                i++;
            }
            // A new dictionary replaces the old one on each message.
            participant.AudioMetrics = values;
        }

        private void UpdateParticipation(string profileId, Action<CallParticipation> update)
        {
            var meeting = CurrentMeeting;
            if (meeting == null || meeting.Call == null || meeting.Call.Participations == null)
                return;
            // The first participation with a matching profile id gets the update.
            var participation = meeting.Call.Participations.FirstOrDefault(p => p.Profile != null && p.Profile.Id == profileId);
            if (participation != null)
                update(participation);
        }

        private audio_client_status_t AcSetDevicesEventCallback(IntPtr peer, audio_client_event_t type, IntPtr device, IntPtr userData)
        {
            LogManager.Instance.LogInfo("RosterViewModel:: audio devices changed: ", type.ToString());
            // The device lists are rebuilt on the UI thread with BeginInvoke, so the native
            // callback returns OK without waiting.
            UIRunner.Instance.BeginInvoke(() =>
            {
                InitAudioDevicesOriginal();
                SetDevices();
            });
            return audio_client_status_t.AUDIO_CLIENT_STATUS_OK;
        }

        private AudioSingleton.audio_client_status_t AcSetDevicesEventCallbackSingleton(AudioSingleton.audio_client_event_t deviceEvent, AudioSingleton.AudioDevice device)
        {
            LogManager.Instance.LogInfo("RosterViewModel:: audio devices changed: ", deviceEvent.ToString());
            UIRunner.Instance.BeginInvoke(() =>
            {
                InitAudioDevicesSingleton();
                SetDevices();
            });
            return AudioSingleton.audio_client_status_t.AUDIO_CLIENT_OK;
        }

        #endregion

        #region Screen and video

        private void InitializeScreenClient(string currentUserProfileId, string currentUserProfileDisplayName)
        {
            var meeting = CurrentMeeting;
            // Only one screen client is created at a time, and only while there is a meeting.
            if (screenClient != null || meeting == null)
                return;
            lock (gcHandleLock)
            {
                // One GCHandle to this instance is allocated and reused. Its pointer is the ctx
                // that ScreenCallback turns back into the roster, and Dispose frees it.
                if (!hRvm.IsAllocated)
                    hRvm = GCHandle.Alloc(this);
            }
            if (screenClientCallback == null)
                screenClientCallback = ScreenCallback;
            if (screenClientLogCallback == null)
                screenClientLogCallback = ScreenLogCallback;

            // The meeting's screen-share URL is used, else the current participation's, else null.
            string url = meeting.ScreenShareURL ?? (meeting.ParticipationForCurrentUser != null ? meeting.ParticipationForCurrentUser.ScreenShareURL : null);
            screenClient = ScreenClientManager.Instance.CreateScreenClient(currentUserProfileId, currentUserProfileDisplayName, url, RestRequestManager.Instance.AuthToken,
                screenClientCallback, screenClientLogCallback, GCHandle.ToIntPtr(hRvm));
            // Without a client, the connection issue is flagged and sharing stays disabled.
            if (screenClient == null)
            {
                _haveExperienceScreenClientConnectionIssue = true;
                EnableShareButton = false;
                return;
            }
            // The remote-control callbacks are set before Start.
            SetRemoteControlCallbacks(screenClient);
            screenClient.Start();
            EnableShareButton = true;
        }

        /// <summary>
        /// Host side of remote control: a request asks the presenter to allow it, and the start
        /// and end of a session are announced to the presenter controls.
        /// </summary>
        private void SetRemoteControlCallbacks(IScreenClient sc)
        {
            // Each delegate is stored in a field, so every one handed to the screen client stays
            // referenced.
            displayDialogCallback = RemoteControlDisplayDialog;
            // A session start keeps the input callback and its context for sending control events.
            // Session end clears both and tells the presenter controls.
            beginSessionCallback = (client, localEventCallback, localEventCallbackCtx, clientCtx) =>
            {
                remoteControlEventCallback = localEventCallback;
                remoteControlEventCallbackCtx = localEventCallbackCtx;
                IsControlled = true;
                EventManager.Instance.Send(new RemoteControlStartEvent());
            };
            addParticipantCallback = (client, participant, clientCtx) => LogManager.Instance.LogInfo("RosterViewModel:: remote control participant added");
            removeParticipantCallback = (client, participant, clientCtx) => LogManager.Instance.LogInfo("RosterViewModel:: remote control participant removed");
            renderParticipantEventCallback = (client, participant, theEvent, clientCtx) => LogManager.Instance.LogInfo("RosterViewModel:: remote control participant event");
            sessionEndedCallback = (client, clientCtx) =>
            {
                remoteControlEventCallback = null;
                remoteControlEventCallbackCtx = IntPtr.Zero;
                IsControlled = false;
                EventManager.Instance.Send(new RemoteControlEndEvent());
            };
            sc.RemoteControlSetCallbacks(displayDialogCallback, beginSessionCallback, addParticipantCallback, removeParticipantCallback, renderParticipantEventCallback, sessionEndedCallback);
        }

        private void RemoteControlDisplayDialog(remote_control_host_dialog_type_t type, IntPtr arg1, IntPtr ctx, RemoteControlHostDisplayDialogCallback callback, IntPtr callbackCtx)
        {
            string requester = NativeHelper.StringFromNativeUtf8(arg1);
            // Allow, index 0, answers 1. Deny or closing the dialog answers 0.
            DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_RemoteControlDisplayDialog_Remote_Control_Request, Resources.RosterViewModel_RemoteControlDisplayDialog_Remote_Control_Request,
                string.Format(Resources.RosterViewModel_RemoteControlDisplayDialog__0__is_requesting_control_of_your_shared_screen_, requester),
                new string[] { Resources.RosterViewModel_RemoteControlDisplayDialog_Allow, Resources.RosterViewModel_RemoteControlDisplayDialog_Deny }, DialogHelper.QuestionIcon,
                result => callback(result == 0 ? 1 : 0, callbackCtx));
        }

        /// <summary>
        /// Native screen-client callback; ctx is the GCHandle of the roster. Each image is drawn
        /// by the screen view model.
        /// </summary>
        private static int ScreenCallback(ScreenClientState state, IntPtr screenClientImage, IntPtr ctx)
        {
            RosterViewModel rvm;
            try
            {
                // A freed or invalid handle throws InvalidOperationException, and a target of
                // another type throws InvalidCastException. Both are logged and 0 is returned.
                rvm = (RosterViewModel)GCHandle.FromIntPtr(ctx).Target;
            }
            catch (InvalidOperationException)
            {
                LogManager.Instance.LogError("ScreenCallback -- invalid ctx passed to callback");
                return 0;
            }
            catch (InvalidCastException)
            {
                LogManager.Instance.LogError("ScreenCallback -- invalid ctx passed to callback -- bad cast");
                return 0;
            }
            // An image is drawn only when the client passed a non-zero pointer and the screen view
            // model exists.
            if (rvm != null && rvm.scvm != null && screenClientImage != IntPtr.Zero)
                rvm.scvm.RenderImage(screenClientImage);
            return 0;
        }

        private void DestroyScreenClient()
        {
            var sc = screenClient;
            // The field is cleared first, so other callers see no client. Sharing is disabled even
            // when there was none.
            screenClient = null;
            EnableShareButton = false;
            if (sc == null)
                return;
            try
            {
                // Stop runs before Destroy. An ApplicationException from either is logged and not
                // rethrown.
                sc.Stop();
                sc.Destroy();
            }
            catch (ApplicationException e)
            {
                LogManager.Instance.LogError("RosterViewModel:: destroying the screen client failed: " + e.Message);
            }
        }

        public void RequestControl()
        {
            var sc = screenClient;
            if (sc == null)
                return;
            // Kept in a field so that the join callback stays referenced.
            if (remoteControlJoinRequestCallback == null)
                remoteControlJoinRequestCallback = RemoteControlJoinCallback;
            // Stays true until RemoteControlJoinCallback reports the answer.
            scvm.IsRequestingControl = true;
            sc.RemoteControlJoin(remoteControlJoinRequestCallback);
        }

        private void RemoteControlJoinCallback(remote_control_join_request_response_t response, IntPtr participant, IntPtr ctx)
        {
            LogManager.Instance.LogInfo("RosterViewModel:: remote control join response ", response.ToString());
            scvm.IsRequestingControl = false;
            // A non-zero participant means control was granted; zero means it was denied and a
            // dialog says so.
            scvm.IsControlling = participant != IntPtr.Zero;
            RaisePropertyChanged(() => IsControlling);
            if (participant == IntPtr.Zero)
            {
                DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_RemoteControlJoinCallback_Request_Denied, Resources.RosterViewModel_RemoteControlJoinCallback_Request_Denied,
                    Resources.RosterViewModel_RemoteControlJoinCallback_Your_request_for_control_was_denied_, new string[] { Resources.RosterViewModel_IsCurrentUserMuted_OK }, DialogHelper.InfoIcon, null);
            }
        }

        public void CancelRequestControl()
        {
            if (screenClient != null)
                screenClient.RemoteControlCancelJoin();
        }

        public void CancelControl()
        {
            if (screenClient != null)
                screenClient.RemoteControlLeave();
            // The control flags are cleared even when no screen client exists.
            scvm.IsControlling = false;
            scvm.IsRequestingControl = false;
            RaisePropertyChanged(() => IsControlling);
        }

        /// <summary>
        /// Opens the shared screen in the web browser: the presenter's web viewer, else the
        /// meeting's screen page.
        /// </summary>
        private void ShowWeb()
        {
            var meeting = CurrentMeeting;
            if (meeting == null)
                return;
            // Uses the first presenting participant who has a web viewer URL; otherwise opens the
            // meeting URL built from the display id.
            var presenter = meeting.Call == null || meeting.Call.Participations == null ? null
                : meeting.Call.Participations.FirstOrDefault(p => p.SharedScreenIndicator == "present" && !string.IsNullOrEmpty(p.SharedScreenWebViewerURL));
            ProcessStartHelper.StartProcess(presenter != null ? presenter.SharedScreenWebViewerURL : MeetingPinHelper.GenerateMeetingUrl(meeting.MeetingIdForDisplay), "Error load browser...");
        }

        private void ShowScreenInitFailedDialog()
        {
            DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_ShowScreenInitFailedDialog_Screen_Share_Init_Failed, Resources.RosterViewModel_ShowScreenInitFailedDialog_Screen_Share_Init_Failed,
                Resources.RosterViewModel_ShowScreenInitFailedDialog_Unable_to_initialize_screen_sharing, new string[] { Resources.RosterViewModel_IsCurrentUserMuted_OK }, DialogHelper.ErrorIcon, null);
        }

        private void ShowVideoInitFailedDialog()
        {
            DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_ShowVideoInitFailedDialog_Video_Viewer_Init_Failed, Resources.RosterViewModel_ShowVideoInitFailedDialog_Video_Viewer_Init_Failed,
                Resources.RosterViewModel_ShowVideoInitFailedDialog_Unable_to_initialize_video_sharing, new string[] { Resources.RosterViewModel_IsCurrentUserMuted_OK }, DialogHelper.ErrorIcon, null);
        }

        public void ShowNoVideoDevicesInitFailedDialog()
        {
            DialogHelper.Instance.ShowDialogEx(this, Resources.RosterViewModel_ShowNoVideoDevicesInitFailedDialog_Unable_to_Start_Video, Resources.RosterViewModel_ShowNoVideoDevicesInitFailedDialog_Unable_to_Start_Video,
                Resources.RosterViewModel_ShowNoVideoDevicesInitFailedDialog_There_is_no_webcam_attached_to_this_computer_, new string[] { Resources.RosterViewModel_IsCurrentUserMuted_OK }, DialogHelper.ErrorIcon, null);
        }

        /// <summary>
        /// Records how many people were sending video when the view opened, and shows it.
        /// </summary>
        private void SetVideoVisible(Call call)
        {
            // Counts the participants sending video when the view opens, or 0 without
            // participations.
            originalPresentVideoCount = call.Participations == null ? 0 : call.Participations.Count(p => p.VideoIndicator == "present");
            IsVideoViewVisible = true;
            BringVideoWindowToFront();
        }

        private void BringVideoWindowToFront()
        {
            var vm = vcvm;
            // Acts only for a popped-out video view. Its window is looked up by view-model type
            // and activated on the UI thread.
            if (vm == null || !vm.IsPoppedOut)
                return;
            UIRunner.Instance.Invoke(() =>
            {
                Window window;
                if (WindowManager.Instance.ActiveWindows.TryGetValue(typeof(VideoClientViewModel), out window))
                    window.Activate();
            });
        }

        private void StopVideoClientService()
        {
            // Read into a local, so a concurrent change to the field does not affect this stop.
            var vc = videoClient;
            if (vc != null)
                StopAndDestroyVideoClientService(vc);
        }

        private void StopAndDestroyVideoClientService(IVideoClient vc)
        {
            LogManager.Instance.LogInfo("RosterViewModel:: stopping the video client");
            // Destroy runs even when Stop throws. The field is cleared only if it still holds this
            // client, so a client assigned in the meantime is kept.
            try
            {
                vc.Stop();
            }
            finally
            {
                vc.Destroy();
                if (videoClient == vc)
                    videoClient = null;
            }
        }

        #endregion
    }
}
