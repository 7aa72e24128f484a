/*
 * Starts, schedules and joins meetings, manages the user's personalized link, and holds the window
 * state that surrounds calls for the main app window view model. Most actions check hybrid mode
 * first and hand the request to a browser script through JSInjectionHelper, or else open a native
 * modal dialog through WindowManager. Starting a meeting goes from OnStartMeeting or
 * OnStartMeetingWithVanityName to StartNewMeetingWithAddCaller, which asks to leave any current
 * meeting, and then to StartNewMeeting, which creates an ad hoc meeting and either joins it at
 * once or shows an audio choice popup. Paywall and role permission checks run before any dialog
 * opens. The command state helpers read RosterViewModel, and CanExecuteCall also refreshes
 * IsMuteOthersOnAnswerChecked each time it is queried.
 */
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Notifications;
using RenveDex.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Window = System.Windows.Window;

namespace RenveDex.ViewModels
{
    public partial class AppWindowViewModel : BaseViewModel, IDisposable
    {
        #region Various Lookup Fields
        #region Public
        /// <summary>
        /// Opens the contacts view: the comparison with true means that only a true hybrid flag
        /// goes to the script, and every other value opens a new native ContactsViewModel as a
        /// modal window owned by this view model's type.
        /// </summary>
        private void LaunchContactsView()
        {
            if (UserManager.Instance.IsHybridMode == true)
            {
                JSInjectionHelper.EvaluateShowContactsScript();
            }
            else
            {
                var contactsViewModel = new ContactsViewModel();
                WindowManager.Instance.ShowModalWindow(typeof(ContactsViewModel), true, contactsViewModel, typeof(AppWindowViewModel));
            }
        }

        public ICommand StartMeetingCommand
        {
            get
            {
                // A new DelegateCommand is built on every read of this property, so bindings that
                // read it more than once get separate command instances. The same holds for the
                // other command getters below.
                return new DelegateCommand(OnStartMeeting);
            }
        }

        /// <summary>
        /// Handles Start Meeting. The permission check runs only when CurrentUser is set, so a null
        /// user skips the denial dialog and goes on to start the meeting.
        /// </summary>
        private void OnStartMeeting()
        {      
            if (CurrentUser != null && !CurrentUser.IsPermissionEnabled(PermissionEnum.StartMeeting))
            {
                RolePermissionHelper.ShowRolePermissionDisabledDialog(
                    Resources.AppWindowViewModel_OnStartNewCall_Your_administrator_has_disabled_starting_a_meeting_);
            }
            else
            {
                if (UserManager.Instance.IsHybridMode == true)
                {
                    JSInjectionHelper.EvaluateShowStartMeetingScript();
                }
                else
                {
                    // The dialog view model is created with the "Upcoming Meeting" title. The
                    // repository load below then fills in or replaces the title and flags as the
                    // meetings arrive.
                    StartNewMeetingViewModel startNewMeetingVM = new StartNewMeetingViewModel();
                    startNewMeetingVM.Title = Resources.AppWindowViewModel_OnStartMeeting_Upcoming_Meeting;
                    // Loading starts before the modal opens, so the callbacks update a dialog that
                    // is already showing. A null result leaves IsLoadingInstantMeeting and the
                    // title unchanged.
                    EvmevoRepository<UpComingMeetings>.Instance.Load(null, null, upComingMeetings =>
                    {
                        if (upComingMeetings != null)
                        {
                            startNewMeetingVM.IsLoadingInstantMeeting = false;

                            // An instant meeting is a non-null meeting with no StartedAt value
                            // whose organizer equals the current user. Meetings organized by
                            // others, or already started, are ignored.
                            var instantMeetings = upComingMeetings.Where(
                                meeting => meeting != null && !meeting.StartedAt.HasValue && meeting.Organizer.Equals(CurrentUser));
                            if (instantMeetings != null && instantMeetings.Count() != 0)
                            {
                                startNewMeetingVM.HasInstantMeeting = true;
                                startNewMeetingVM.Title = Resources.AppWindowViewModel_OnStartMeeting_Upcoming_Meeting;
                                // The earliest unstarted meeting is offered. For example, with
                                // unstarted meetings at 11:00, 9:30 and 10:00, the one at 9:30 is
                                // chosen.
                                startNewMeetingVM.InstantMeeting = instantMeetings.OrderBy(i => i.StartAt).FirstOrDefault();
                            }
                            else
                            {
                                startNewMeetingVM.NeedShowNewMeetingView = true;
                                startNewMeetingVM.Title = Resources.AppWindowViewModel_OnStartMeeting_Start_Instant_Meeting;
                            }
                        }
                    }, err =>
                    {
                        // Log error and proceed to starting new meeting.
                        LogManager.Instance.LogError("Error loading all upcoming meetings.");
                        // On error the dialog stops loading and switches to the new meeting view,
                        // just as it does when no instant meeting is found.
                        startNewMeetingVM.IsLoadingInstantMeeting = false;
                        startNewMeetingVM.NeedShowNewMeetingView = true;
                        startNewMeetingVM.Title = Resources.AppWindowViewModel_OnStartMeeting_Start_Instant_Meeting;
                    });

                    WindowManager.Instance.ShowModalWindow(startNewMeetingVM.GetType(), true, startNewMeetingVM, typeof(AppWindowViewModel));
                    // Result is read right after ShowModalWindow, so this relies on that call
                    // returning only after the dialog closes. Only FullMeeting goes on to create a
                    // meeting, and any other result does nothing here.
                    var result = startNewMeetingVM.Result;
                    if (result == StartNewMeetingViewModel.MeetingType.FullMeeting)
                    {
                        StartNewMeetingWithAddCaller(startNewMeetingVM.UsingOneTimePIN);
                    }
                }
            }
        }

        public ICommand StartMeetingWithVanityNameCommand
        {
            get
            {
                return new DelegateCommand(OnStartMeetingWithVanityName);
            }
        }

        /// <summary>
        /// Starts a meeting from the vanity name entry point. A null profile skips the paywall
        /// check, and this path never asks for a one-time PIN.
        /// </summary>
        private void OnStartMeetingWithVanityName()
        {
            var currentProfile = UserManager.Instance.GetUser();
            if (currentProfile != null && currentProfile.IsPaywallSettingDisabled(PaywallSettingEnum.VanityUrl))
            {
                PaywallSettingHelper.ShowPaywallSettingDisabledDialog(Resources.AppWindowViewModel_OnScheduleMeeting_Evmevo_Pro_is_required_to_use_this_feature__Contact_sales_to_upgrade_or_start_a_free_trial_);
            }
            else
            {
                StartNewMeetingWithAddCaller(false);
            }
        }

        /// <summary>
        /// If the roster already has a current meeting, the user must confirm leaving it first. The
        /// dialog runs through UIRunner on the UI thread, and only button index 0 ("Leave and Start
        /// Meeting") goes on to StartNewMeeting, so Cancel or closing the dialog does nothing. With
        /// no current meeting, the new meeting starts at once.
        /// </summary>
        private void StartNewMeetingWithAddCaller(bool useOneTimePIN)
        {
            if (RosterViewModel != null && RosterViewModel.CurrentMeeting != null)
            {
                var title = Resources.AppWindowViewModel_StartNewMeetingWithAddCaller_Start_New_Meeting;
                var okButton = Resources.AppWindowViewModel_StartNewMeetingWithAddCaller_Leave_and_Start_Meeting;
                string[] buttons = { okButton, Resources.AppWindowViewModel_OnStartNewCall_Cancel };

                UIRunner.Instance.Invoke(() =>
                {
                    DialogHelper.Instance.ShowDialogEx(this, title, "",
                                                        Resources.AppWindowViewModel_StartNewMeetingWithAddCaller_Are_you_sure_you_want_to_leave__Would_you_like_to_leave_this_meeting_and_start_a_new_one_,
                                                        buttons, DialogHelper.QuestionIcon,
                                                        result => { if (result == 0) { StartNewMeeting(useOneTimePIN); } });
                });
            }
            else
            {
                StartNewMeeting(useOneTimePIN);
            }
        }

        /// <summary>
        /// Creates an ad hoc meeting and joins it. If no user is signed in, nothing happens beyond
        /// the log line.
        /// </summary>
        private void StartNewMeeting(bool useOneTimePIN)
        {
            LogManager.Instance.LogInfo("Starting a meeting; Use PIN: ", useOneTimePIN);
            var user = UserManager.Instance.GetUser();
            if (user != null)
            {
                // The meeting starts unlocked and not peer to peer, with the signed-in user as its
                // only attendee. A bridge passcode is requested only when a one-time PIN was
                // chosen.
                var adHocMeeting = new AdHocMeeting() { IsBridgeLocked = false, P2p = false, CreateBridgePasscode = useOneTimePIN, Attendees = new List<Profile>() { user } };
                adHocMeeting.Create(adhocMeeting =>
                {
                    LogManager.Instance.LogInfo("Created adhoc meeting successfully.");
                    // The create callback may not run on the UI thread, so the window work is
                    // posted to the dispatcher.
                    UIRunner.Instance.BeginInvoke((System.Action)(() =>
                    {
                        // Any notification window whose call view model already refers to this
                        // meeting's Id is closed first, so the user does not see a second popup
                        // for the same meeting.
                        Window win = WindowManager.Instance.FindNotificationWindow((Window window) =>
                        {
                            if (window == null)
                                return false;
                            ICallNotificationViewModel viewModel = window.DataContext as ICallNotificationViewModel;
                            return viewModel != null && viewModel.Meeting != null && viewModel.Meeting.Id == adhocMeeting.Id;
                        });
                        if (win != null)
                            win.Close();

                        // With AlwaysUseMicAndSpeakers set, the audio choice is skipped and the
                        // meeting is treated as joined and answered, with AddCaller set.
                        if (ConfigManager.AppSettings.AlwaysUseMicAndSpeakers)
                        {
                            HandleJoinedCallEvent(new JoinedCallEvent()
                            {
                                Meeting = adhocMeeting,
                                Answered = true,
                                AddCaller = true
                            });
                        }
                        else
                        {
                            // Otherwise an AnswerCallPopup is shown, and its IncomingCallViewModel
                            // is set up as an audio choice dialog for a meeting the user is
                            // starting, not an incoming call.
                            WindowManager.Instance.ShowNotificationWindow(typeof(AnswerCallPopup), (Window window) =>
                             {
                                 UIRunner.Instance.Invoke(DispatcherPriority.Normal, (System.Action)(() =>
                                 {
                                     IncomingCallViewModel viewModel = window.DataContext as IncomingCallViewModel;
                                     viewModel.IsChooseAudioDialog = true;
                                     viewModel.Window = window;
                                     viewModel.Title = Resources.AppWindowViewModel_StartNewMeeting_Answer_ + adhocMeeting.Summary;
                                     viewModel.Meeting = adhocMeeting;
                                     // The organizer text is the summary for non-ad hoc meetings
                                     // and for multiperson or scheduled ad hoc ones. Only a
                                     // one-to-one ad hoc meeting shows the organizer's full name.
                                     viewModel.Organizer = adhocMeeting.IsAdhocMeeting ? (adhocMeeting.IsMultipersonOrScheduled ? adhocMeeting.Summary : adhocMeeting.Organizer.FullName) : adhocMeeting.Summary;
                                     viewModel.IsStartingNewMeeting = true;
                                     viewModel.rosterViewModel = RosterViewModel;
                                     viewModel.AddCaller = true;
                                 }));
                             }, null, -1, true, typeof(RosterViewModel));
                        }
                    }));
                }, err =>
                {
                    // A failed create is logged with the error message, and
                    // AdHocMeeting.HandleAdHocMeetingError then handles the error.
                    LogManager.Instance.LogError("Error creating adhoc meeting..." + err.Message);
                    AdHocMeeting.HandleAdHocMeetingError(err);
                });
            }
        }

        public string CurrentMatchedContent
        {
            get
            {
                return _currentMatchedContent;
            }
            set
            {
                // SetValueAndRaiseEvent stores the value and raises the change notification for
                // the named property. The other notifying properties in this file use the same
                // pattern.
                SetValueAndRaiseEvent(ref _currentMatchedContent, value, () => CurrentMatchedContent);
            }
        }

        public Contact SelectedContact
        {
            get
            {
                return _selectedContact;
            }
            set
            {
                SetValueAndRaiseEvent(ref _selectedContact, value, () => SelectedContact);
            }
        }

        public ICommand SelectRoomCommand
        {
            get
            {
                return new DelegateCommandWithParam<ChatRoom>(OnSelectRoom);
            }
        }

        /// <summary>
        /// A null room is ignored. Otherwise the selection goes out as a RoomSelectedEvent through
        /// EventManager, and nothing here changes the current room directly.
        /// </summary>
        private void OnSelectRoom(ChatRoom selectedRoom)
        {
            if (selectedRoom != null)
            {
                EventManager.Instance.Send(new RoomSelectedEvent() { Room = selectedRoom });
            }
        }

        public ICommand ScheduleMeetingCommand
        {
            get
            {
                return new DelegateCommand(OnScheduleMeeting);
            }
        }

        public ICommand ResetTextSizeCommand { get; private set; }

        /// <summary>
        /// Resets the text scale through UIHelper, and ResetTextSizeCommand above exposes it to the
        /// UI.
        /// </summary>
        private void OnResetTextSize()
        {
            UIHelper.ResetScale();
        }

        public ICommand IncreaseTextSizeCommand { get; private set; }

        /// <summary>
        /// Raises the font scale one step through UIHelper.
        /// </summary>
        private void OnIncreaseTextSize()
        {
            UIHelper.IncreaseFontScale();
        }

        public ICommand DecreaseTextSizeCommand { get; private set; }

        /// <summary>
        /// Lowers the font scale one step through UIHelper.
        /// </summary>
        private void OnDecreaseTextSize()
        {
            UIHelper.DecreaseFontScale();
        }

        /// <summary>
        /// Scheduling checks run in a set order: hybrid mode goes to the script, and a null profile
        /// does nothing. A disabled ScheduleMeeting paywall setting shows the upgrade dialog before
        /// the role permission is checked. The permission tested is StartMeeting, but the denial
        /// message is the one about scheduling.
        /// </summary>
        private void OnScheduleMeeting()
        {
            if (UserManager.Instance.IsHybridMode == true)
            {
                JSInjectionHelper.EvaluateShowScheduleMeetingScript();
            }
            else
            {
                Profile profile = UserManager.Instance.GetUser();
                if (profile != null)
                {
                    if (profile.IsPaywallSettingDisabled(PaywallSettingEnum.ScheduleMeeting))
                    {
                        PaywallSettingHelper.ShowPaywallSettingDisabledDialog(Resources.AppWindowViewModel_OnScheduleMeeting_Evmevo_Pro_is_required_to_use_this_feature__Contact_sales_to_upgrade_or_start_a_free_trial_);
                    }
                    else
                    {
                        if (!profile.IsPermissionEnabled(PermissionEnum.StartMeeting))
                        {
                            RolePermissionHelper.ShowRolePermissionDisabledDialog(
                                Resources.AppWindowViewModel_OnScheduleMeeting_Your_administrator_has_disabled_scheduling_a_meeting_);
                        }
                        else
                        {
                            ShowDialogs();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the schedule dialog, centered. If the profile does not yet have the meet-at
        /// feature enabled, the enable dialog comes first. The profile is then fetched again,
        /// because that dialog may have changed it, and the schedule dialog opens only if the fresh
        /// profile now reports the feature as enabled. Cancelling the enable step opens nothing
        /// more.
        /// </summary>
        private static void ShowDialogs()
        {
            var result = UserManager.Instance.GetUser();
            if (result != null)
            {
                if (result.IsMeetAtEvmevoEnabled)
                {
                    WindowManager.Instance.ShowModalWindow(typeof(ScheduleDialogViewModel), true, null, typeof(AppWindowViewModel), pos: HorizontalPosition.Center);
                }
                else
                {
                    // Show the meetatbiba dialog and then call ScheduleDialog
                    WindowManager.Instance.ShowModalWindow(typeof(EnableMeetAtEvmevoComViewModel), true, null, typeof(AppWindowViewModel));

                    result = UserManager.Instance.GetUser();
                    if (result != null && result.IsMeetAtEvmevoEnabled == true)
                    {
                        WindowManager.Instance.ShowModalWindow(typeof(ScheduleDialogViewModel), true, null, typeof(AppWindowViewModel), pos: HorizontalPosition.Center);
                    }
                }
            }
        }

        public bool NeedShowHome
        {
            get
            {
                return _needShowHome;
            }
            set
            {
                // Setting true clears the current meeting, room, search, conversation and favorite
                // conversation before the flag is raised, so the home view is the only content
                // left selected. Setting false changes only the flag.
                if (value)
                {
                    CurrentMeeting = null;
                    CurrentRoomViewModel = null;
                    CurrentSearchViewModel = null;
                    CurrentConversationViewModel = null;
                    CurrentFavoriteConversationViewModel = null;
                }

                SetValueAndRaiseEvent(ref _needShowHome, value, () => NeedShowHome);
            }
        }

        public ICommand ReturnToMeetingCommand
        {
            get
            {
                // Returning to a meeting only shows the roster again, and does nothing when the
                // roster has no current meeting.
                return new DelegateCommand(() =>
                {
                    if (RosterViewModel.CurrentMeeting != null)
                    {
                        RosterViewModel.IsRosterVisible = true;
                    }
                });
            }
        }

        public ICommand JoinMeetingCommand
        {
            get
            {
                return new DelegateCommand(OnJoinMeeting);
            }
        }

        /// <summary>
        /// Opens the join dialog. In non-hybrid mode, upcoming meetings load while the modal is
        /// open.
        /// </summary>
        private void OnJoinMeeting()
        {
            if (UserManager.Instance.IsHybridMode == true)
            {
                JSInjectionHelper.EvaluateShowJoinMeetingScript();
            }
            else
            {
                JoinMeetingViewModel joinMeetingViewModel = new JoinMeetingViewModel();
                EvmevoRepository<UpComingMeetings>.Instance.Load(null, null, (upComingMeetings) =>
                {
                    // IsLoading is cleared at once in the callback, but the meeting list is added
                    // later on the UI thread through BeginInvoke.
                    joinMeetingViewModel.IsLoading = false;
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        joinMeetingViewModel.AddJoinableMeeting(upComingMeetings.ToList());
                    });

                }, (err) =>
                {
                    LogManager.Instance.LogError("Error loading all upcoming meetings.");
                    joinMeetingViewModel.IsLoading = false;
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        // On error an empty list is added, so the dialog shows no joinable
                        // meetings instead of staying in its loading state.
                        joinMeetingViewModel.AddJoinableMeeting(new List<UpComingMeetings>());
                    });
                });
                WindowManager.Instance.ShowModalWindow(typeof(JoinMeetingViewModel), true, joinMeetingViewModel, typeof(AppWindowViewModel));
            }
        }

        public ICommand CloseMainWindowCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The main window is hidden, not closed, so its view model and state stay in
                    // place.
                    WindowManager.Instance.HideWindow(typeof(AppWindowViewModel));
                });
            }
        }

        public ICommand AddPersonalizedLinkCommand
        {
            get
            {
                return new DelegateCommand(OnAddPersonalizedLink);
            }
        }

        /// <summary>
        /// Adding a link needs the vanity URL paywall setting enabled and the disclaimer accepted.
        /// The update dialog is then opened with true, while the edit path passes false.
        /// </summary>
        private void OnAddPersonalizedLink()
        {
            if (CheckIsPaywallSettingVanityUrlDisabled())
            {
                return;
            }

            if (!IsDisclaimerAcknowledged())
            {
                return;
            }

            var updatePersonalizedLinkViewModel = new UpdatePersonalizedLinkViewModel(Resources.AppWindowViewModel_OnAddPersonalizedLink_Add_Personalized_Link, Resources.AppWindowViewModel_OnAddPersonalizedLink_Create_a_personalized_link_, true);
            WindowManager.Instance.ShowModalWindow(typeof(UpdatePersonalizedLinkViewModel), true, updatePersonalizedLinkViewModel);
        }

        /// <summary>
        /// Shows the disclaimer and returns whether the confirm button, index 0, was chosen. The
        /// local flag is set only inside the callback, so true comes back only if ShowDialogEx has
        /// already run the callback with 0 by the time it returns. Otherwise false is returned.
        /// </summary>
        private bool IsDisclaimerAcknowledged()
        {
            bool acknowledged = false;
            string[] buttons = { Resources.PersonalizedLinkDisclaimerConfirm, Resources.ButtonCancel };
            DialogHelper.Instance.ShowDialogEx(this, Resources.PersonalizedLinkDisclaimerTitle, string.Empty, Resources.PersonalizedLinkDisclaimerText,
                                               buttons, DialogHelper.WarningIcon, (result) => { acknowledged = result == 0; });
            return acknowledged;
        }

        public ICommand EditPersonalizedLinkCommand
        {
            get
            {
                return new DelegateCommand(OnEditPersonalizedLink);
            }
        }

        /// <summary>
        /// Same checks as adding a link. The dialog is opened with false, and the current name is
        /// filled in first, or an empty string when the user, link or name is null.
        /// </summary>
        private void OnEditPersonalizedLink()
        {
            if (CheckIsPaywallSettingVanityUrlDisabled())
            {
                return;
            }

            if (!IsDisclaimerAcknowledged())
            {
                return;
            }

            var updatePersonalizedLinkViewModel = new UpdatePersonalizedLinkViewModel(Resources.AppWindowViewModel_OnEditPersonalizedLink_Edit_Personalized_Link, Resources.AppWindowViewModel_OnEditPersonalizedLink_Edit_your_personalized_link_, false);
            updatePersonalizedLinkViewModel.VanityName = CurrentUser?.VanityName?.Name ?? string.Empty;
            WindowManager.Instance.ShowModalWindow(typeof(UpdatePersonalizedLinkViewModel), true, updatePersonalizedLinkViewModel);
        }

        public ICommand DeletePersonalizedLinkCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The paywall check comes before the confirmation, so a user without the
                    // feature never sees the delete prompt.
                    if (CheckIsPaywallSettingVanityUrlDisabled())
                    {
                        return;
                    }

                    string[] buttons = { Resources.AppWindowViewModel_DeletePersonalizedLinkCommand_Delete, Resources.AppWindowViewModel_OnStartNewCall_Cancel };
                    DialogHelper.Instance.ShowDialogEx(this, Resources.AppWindowViewModel_DeletePersonalizedLinkCommand_Delete_Personalized_Link,
                                                       string.Empty,
                                                       Resources.AppWindowViewModel_DeletePersonalizedLinkCommand_Are_you_sure_you_want_to_delete_your_personalized_link_,
                                                       buttons, DialogHelper.WarningIcon, (result) =>
                                                       {
                                                           // Only button index 0 (Delete) goes on. A null
                                                           // CurrentUser at that point ends the action quietly.
                                                           if (result == 0)
                                                           {
                                                               var user = CurrentUser;
                                                               if (user != null)
                                                               {
                                                                   // The link has no id of its own, so the delete goes
                                                                   // to the bare resource of the signed-in user.
                                                                   var vanityName = new VanityName
                                                                   {
                                                                       ProfileId = user.Id
                                                                   };
                                                                   EvmevoRepository<VanityName>.Instance.Delete(
                                                                    vanityName,
                                                                    () =>
                                                                    {
                                                                        // On success the local link fields are cleared, and
                                                                        // change notifications are raised for the user, the
                                                                        // display URL and HasVanityUrl so that bindings drop
                                                                        // the deleted link. If the user has no VanityName
                                                                        // object, only the info dialog is shown.
                                                                        var vn = user.VanityName;
                                                                        if (vn != null)
                                                                        {
                                                                            vn.VanityUrl = null;
                                                                            vn.DisplayVanityUrl = null;
                                                                            vn.Name = null;

                                                                            RaisePropertyChanged(() => CurrentUser);
                                                                            RaisePropertyChanged(() => vn.DisplayVanityUrl);
                                                                            RaisePropertyChanged(() => CurrentUser.HasVanityUrl);
                                                                        }

                                                                        DialogHelper.Instance.ShowDialogEx(this,
                                                                            Resources.AppWindowViewModel_DeletePersonalizedLinkCommand_Personalized_Link_Deleted,
                                                                            string.Empty,
                                                                            Resources.AppWindowViewModel_DeletePersonalizedLinkCommand_If_you_scheduled_meetings_with_this_personalized_link__be_sure_to_update_those_meeting_invitations_so_they_no_longer_reference_this_personalized_link_,
                                                                            new string[] { Resources.AppWindowViewModel_ShowNoResultDialog_OK }, DialogHelper.InfoIcon);
                                                                    },
                                                                    (error) =>
                                                                    {
                                                                    }, useModelIdOnly: false);
                                                               }
                                                           }
                                                       });
                });
            }
        }

        /// <summary>
        /// Returns true, after showing the upgrade dialog, only when a signed-in user has the
        /// vanity URL paywall setting disabled. A null user counts as not disabled.
        /// </summary>
        private bool CheckIsPaywallSettingVanityUrlDisabled()
        {
            var user = UserManager.Instance.GetUser();
            if (user != null && user.IsPaywallSettingDisabled(PaywallSettingEnum.VanityUrl))
            {
                PaywallSettingHelper.ShowPaywallSettingDisabledDialog(Resources.AppWindowViewModel_OnScheduleMeeting_Evmevo_Pro_is_required_to_use_this_feature__Contact_sales_to_upgrade_or_start_a_free_trial_);
                return true;
            }

            return false;
        }

        public ICommand CopyPersonalizedLinkCommand
        {
            get
            {
                // Copies the link and confirms it with an info dialog. Nothing happens when there
                // is no user or no VanityName object.
                return new DelegateCommand(() =>
                {
                    var user = CurrentUser;
                    if (user != null)
                    {
                        var vanityName = user.VanityName;
                        if (vanityName != null)
                        {
                            SystemHelper.CopyToClipboard(vanityName.VanityUrl);
                            DialogHelper.Instance.ShowDialogEx(this,
                                                    Resources.AppWindowViewModel_CopyPersonalizedLinkCommand_Personalized_Link_Copied,
                                                    string.Empty,
                                                    Resources.AppWindowViewModel_CopyPersonalizedLinkCommand_Your_personalized_link_has_been_copied_to_the_clipboard_,
                                                    new string[] { Resources.AppWindowViewModel_ShowNoResultDialog_OK }, DialogHelper.InfoIcon);
                        }
                    }
                });
            }
        }

        public ICommand ShowDevToolCommand
        {
            get
            {
                return new DelegateCommand(OnShowDevTool);
            }
        }

        /// <summary>
        /// Dev tools exist only for the hosted browser in hybrid mode. In other modes the command
        /// does nothing.
        /// </summary>
        private void OnShowDevTool()
        {
            if (UserManager.Instance.IsHybridMode == true)
            {
                JSInjectionHelper.ShowDevTool(HostedBrowserID);
            }
        }
        #endregion // Public

        #endregion

        /// <summary>
        /// Clears the current meeting and, if no conversation or room is showing and a user is
        /// signed in, picks what to show next: the first active room, otherwise the first active
        /// conversation, otherwise home. For example, with no rooms and two active conversations,
        /// the first conversation becomes current.
        /// </summary>
        public void CleanupMeeting()
        {
            CurrentMeeting = null;

            if (CurrentConversationViewModel == null && CurrentRoomViewModel == null 
                && UserManager.Instance.GetUser() != null)
            {
                if (ActiveRooms.Any())
                {
                    CurrentRoomViewModel = ActiveRooms.First();
                }
                else if (ActiveConversations.Any())
                {
                    CurrentConversationViewModel = ActiveConversations.FirstOrDefault();
                }
                else
                {
                    NeedShowHome = true;
                }
            }
        }               

        #region Command states
        /// <summary>
        /// True while viewing a screen share without controlling it. Controlling also counts as
        /// viewing here, so the two states do not overlap.
        /// </summary>
        private bool ViewingScreenShare()
        {
            return RosterViewModel.IsViewing && !RosterViewModel.IsControlling;
        }

        /// <summary>
        /// ControllingScreenShare and IsControlling below both return
        /// RosterViewModel.IsControlling.
        /// </summary>
        private bool ControllingScreenShare()
        {
            return RosterViewModel.IsControlling;
        }

        private bool IsControlling()
        {
            return RosterViewModel.IsControlling;
        }

        /// <summary>
        /// Besides reporting roster visibility, each call updates IsMuteOthersOnAnswerChecked: it
        /// is true only when the current meeting's Call has a MuteOnJoinBy value, and it is reset
        /// to false when there is no meeting.
        /// </summary>
        private bool CanExecuteCall()
        {
            var meeting = RosterViewModel.CurrentMeeting;
            if (meeting != null)
            {
                IsMuteOthersOnAnswerChecked = meeting.Call.MuteOnJoinBy != null;
            }
            else
            {
                IsMuteOthersOnAnswerChecked = false;
            }

            return RosterViewModel.IsRosterVisible;
        }

        /// <summary>
        /// Leaving also needs a current meeting that is multiperson or scheduled, on top of the
        /// CanExecuteCall check, which also refreshes the mute option.
        /// </summary>
        private bool CanExecuteLeaveCall()
        {
            return CanExecuteCall() && RosterViewModel.CurrentMeeting != null && RosterViewModel.IsMultipersonOrScheduled;
        }

        /// <summary>
        /// Muting oneself needs the roster visible, the app's own audio in use, and the current
        /// user present in the meeting.
        /// </summary>
        private bool CanExecuteMuteSelf()
        {
            return RosterViewModel.IsRosterVisible && RosterViewModel.UseMyAudio && RosterViewModel.IsCurrentUserPresent;
        }

        #endregion

        public ICommand StartCallForSelectedPeople
        {
            get
            {
                return (new DelegateCommand(() =>
                {
                    ICommand command = null;
                    // The current conversation wins, then the favorite conversation, then the
                    // current room. The chosen command runs only if it reports that it can run
                    // with a null parameter, so if none applies nothing happens.
                    ConversationViewModel conversationViewModel = _currentConversationViewModel == null ? _currentFavoriteConversationViewModel : _currentConversationViewModel;
                    if (conversationViewModel != null)
                    {
                        command = conversationViewModel.StartCallCommand;
                    }
                    else if (_currentRoomViewModel != null)
                    {
                        command = CurrentRoomViewModel.StartGroupCallCommand;
                    }
                    if (command != null && command.CanExecute(null))
                    {
                        command.Execute(null);
                    }
                }));
            }
        }

        #region Commands
        public ICommand DisplayRoomSettings
        {
            get
            {
                return (new DelegateCommand(() =>
                {
                    // With no current room the command does nothing. Otherwise it shows that
                    // room's settings.
                    if (CurrentRoomViewModel == null)
                        return;
                    CurrentRoomViewModel.SettingsVisible = true;
                }));
            }
        }

        /// <summary>
        /// Can be set only inside this class. It is exposed read-only to bindings.
        /// </summary>
        public bool IsUpgradeDefered { get; private set; }

        public int? CountDownTime
        {
            get
            {
                return _countDownTime;
            }
            set
            {
                // Notifies bindings when the countdown changes. Null is allowed, as the type is
                // nullable.
                SetValueAndRaiseEvent(ref _countDownTime, value, () => CountDownTime);
            }
        }

        public int? UpgradeProcess
        {
            get
            {
                return _upgradeProcess;
            }
            set
            {
                // Nullable progress value, with change notification raised through
                // SetValueAndRaiseEvent.
                SetValueAndRaiseEvent(ref _upgradeProcess, value, () => UpgradeProcess);
            }
        }

        public bool ShowUpgradeBanner
        {
            get
            {
                return _showUpgradeBanner;
            }
            set
            {
                // The upgrade, up-to-date and plugin banner flags are separate properties. Nothing
                // here ties them to each other.
                SetValueAndRaiseEvent(ref _showUpgradeBanner, value, () => ShowUpgradeBanner);
            }
        }

        public bool ShowUpToDateBanner
        {
            get
            {
                return _showUpToDateBanner;
            }
            set
            {
                SetValueAndRaiseEvent(ref _showUpToDateBanner, value, () => ShowUpToDateBanner);
            }
        }

        public bool ShowUpgradePluginBanner
        {
            get
            {
                return _showUpgradePluginBanner;
            }
            set
            {
                SetValueAndRaiseEvent(ref _showUpgradePluginBanner, value, () => ShowUpgradePluginBanner);
            }
        }
        #endregion
    }
}
