/*
 * Handles what happens when the user opens conversations and rooms, joins calls and moves between
 * tabs in the main app window. Most actions branch on UserManager.Instance.IsHybridMode: in hybrid
 * mode the request goes to injected scripts through JSInjectionHelper, and otherwise the view
 * model updates its own selection properties or opens modal windows through WindowManager. A
 * joined-call event first passes the join and upgrade checks in HandleJoinedCallEvent and then
 * reaches JoiningCall. JoiningCall either moves the roster to the meeting or brings back the
 * incoming-call popup, refreshing JoinableMeetings through PollJoinableMeetings if needed. The tab
 * commands cycle through three shared collections: ActiveConversations,
 * FavoriteActiveConversations and ActiveRooms.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Properties;
using CefSharp;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.VisualBasic;
using MessageBox = System.Windows.MessageBox;
using System.ServiceModel;
using Application = System.Windows.Application;
using Timer = System.Timers.Timer;

#endregion

namespace RenveDex.ViewModels
{
    public partial class AppWindowViewModel : BaseViewModel, IDisposable
    {
        #region Event Subscribers

        /// <summary>
        /// Finds the conversation view model whose conversation has the given profile IDs as
        /// members, as judged by TextConversationManager.AreMembersOfConversation. The loop does
        /// not stop at the first hit, so when several conversations match, the last one in
        /// enumeration order is returned. Returns null when either argument is null, when nothing
        /// matches, or when every entry has a null Conversation.
        /// </summary>
        private ConversationViewModel DetectOpenedConversation(IEnumerable<ConversationViewModel> conversations, string[] profileIDs)
        {
            ConversationViewModel resultConversationModel = null;
            if (conversations == null || profileIDs == null)
            {
                return null;
            }
            foreach (var convViewModel in conversations)
            {
                var conv = convViewModel.Conversation;
                if (conv != null && TextConversationManager.Instance.AreMembersOfConversation(profileIDs, conv))
                {
                    resultConversationModel = convViewModel;
                }
            }
            return resultConversationModel;
        }

        /// <summary>
        /// A null mention is ignored; otherwise opening a mention is the same as activating its
        /// room by ID.
        /// </summary>
        private void OnMentionSelected(ChatRoomMention mention)
        {
            if (mention == null)
            {
                return;
            }

            ActivateRoomMessage(mention.RoomID);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see its errors; this is why the
        /// hybrid branch catches every exception and logs it.
        /// </summary>
        private async void ActivateConversationMessage(TextMessage convMessage)
        {
            if (convMessage == null)
            {                             
                return;
            }

            // In hybrid mode the conversation is opened by script, keyed only by ConversationId.
            // Outside hybrid mode, the matching conversation is resolved locally and the list is
            // refreshed.
            if (UserManager.Instance.IsHybridMode)
            {
                try
                {
                    var result = await JSInjectionHelper.EvaluateShowConversationScriptAsync(convMessage.ConversationId);
                    if (result.Success)
                    {
                        LogManager.Instance.LogInfo("Successfully submitted open conversation to express, conversation id=", convMessage.ConversationId);
                    }
                    else
                    {
                        LogManager.Instance.LogError(string.Format("Failed to execute open conversation script, result={0}, message={1}, conversation id={2}", result.Result, result.Message, convMessage.ConversationId));
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.LogError(string.Format("Failed to execute open conversation script, message={0}, conversation id={1}", ex.Message, convMessage.ConversationId));
                }
                finally
                {
                    // The finally block brings the app window forward in all three cases: script
                    // success, reported failure and thrown exception.
                    WindowManager.Instance.ShowWindow(typeof(AppWindowViewModel), null, null, 0.0, HorizontalPosition.Default, 0.0, true, true, true);
                }
            }
            else
            {
                // Outside hybrid mode the window is shown first, and then the conversation for the
                // message is looked up and passed to RefreshConversationList.
                WindowManager.Instance.ShowWindow(typeof(AppWindowViewModel), null, null, 0.0, HorizontalPosition.Default, 0.0, true, true, true);
                var conv = TextConversationManager.Instance.GetConversation(convMessage);
                RefreshConversationList(conv);
            }
        }

        /// <summary>
        /// Brings a room to the front from its ID. A null ID does nothing. Like
        /// ActivateConversationMessage, it is async void and logs script errors rather than
        /// throwing them.
        /// </summary>
        private async void ActivateRoomMessage(string roomID)
        {
            if (roomID == null)
            {
                return;
            }

            if (UserManager.Instance.IsHybridMode)
            {
                try
                {
                    // Meeting rooms get no open-room script. The return statement is inside the
                    // try, so the finally block still shows the app window for them.
                    if (MeetingManager.Instance.IsMeetingRoom(roomID))
                    {
                        return;
                    }
                    else
                    {
                        var result = await JSInjectionHelper.EvaluateShowRoomScriptAsync(roomID);
                        if (result.Success)
                        {
                            LogManager.Instance.LogInfo("Successfully submitted open room to express, room id=", roomID);
                        }
                        else
                        {
                            LogManager.Instance.LogError(string.Format("Failed to execute open room script, result={0}, message={1}, room id={2}", result.Result, result.Message, roomID));
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.LogError(string.Format("Failed to execute open room script, message={0}, room id={1}", ex.Message, roomID));
                }
                finally
                {
                    WindowManager.Instance.ShowWindow(typeof(AppWindowViewModel), null, null, 0.0, HorizontalPosition.Default, 0.0, true, true, true);
                }
            }
            else
            {
                WindowManager.Instance.ShowWindow(typeof(AppWindowViewModel), null, null, 0.0, HorizontalPosition.Default, 0.0, true, true, true);
                var room = ChatRoomManager.Instance.GetRoom(roomID);

                // Only a room that exists, is not a meeting room and already has a view model in
                // _activeRooms gets selected. Any other room only brings the window forward.
                if (room != null && !room.IsMeetingRoom)
                {
                    var roomVM = _activeRooms.FirstOrDefault(r => r.ChatRoom != null && r.ChatRoom.Id == room.Id);
                    if (roomVM != null)
                    {
                        // The selection change is queued through UIRunner rather than assigned
                        // directly, so it runs on the UI runner after this method returns.
                        UIRunner.Instance.BeginInvoke(
                            () =>
                            {
                                this.CurrentRoomViewModel = roomVM;
                            });
                    }
                }
            }
        }

        public ICommand ShowRoomsCommand { get; private set; }
        /// <summary>
        /// Hybrid mode asks the script to show its rooms view. Otherwise the rooms picker opens as
        /// a modal window owned by the app window type.
        /// </summary>
        private void ShowRooms()
        {
            if (UserManager.Instance.IsHybridMode)
            {
                JSInjectionHelper.EvaluateShowRoomsScript();
            }
            else
            {
                WindowManager.Instance.ShowModalWindow(typeof(RoomsPickerViewModel),
                    true,
                    null,
                    typeof(AppWindowViewModel),
                    0.0,
                    HorizontalPosition.Default,
                    0.0,
                    true,
                    true,
                    true,
                    false);
            }
        }

        private void StartAdHocMeeting(List<Profile> profiles)
        {
            // The second argument is true only when exactly one profile is passed. For example, a
            // list of one contact gives true and a list of three gives false.
            AdHocMeeting.StartAdHocMeeting(profiles, profiles.Count == 1);
        }

        public ICommand ShowCreateRoomCommand { get; private set; }
        /// <summary>
        /// Uses the same hybrid/non-hybrid split as ShowRooms: a script call in hybrid mode, or a
        /// modal create-room window otherwise.
        /// </summary>
        private void ShowCreateRoom()
        {
            if (UserManager.Instance.IsHybridMode)
            {
                JSInjectionHelper.EvaluateShowCreateRoomScript();
            }
            else
            {
                WindowManager.Instance.ShowModalWindow(typeof(CreateRoomViewModel),
                    true,
                    null,
                    typeof(AppWindowViewModel),
                    0.0,
                    HorizontalPosition.Default,
                    0.0,
                    true,
                    true,
                    true,
                    false);
            }
        }

        /// <summary>
        /// On logout, clears the saved message draft, custom dial-in and recent searches so the
        /// next user does not see them. It also detaches the meeting-creation update action from
        /// the device if one is registered. Unregistering from EventManager comes last, and after
        /// that this view model receives no further events.
        /// </summary>
        public void HandleLogoutEvent(LogoutCompletedEvent arg)
        {
            ConfigManager.AppSettings.MessageDraft = string.Empty;
            ConfigManager.AppSettings.CustomDialIn = string.Empty;
            ConfigManager.AppSettings.RecentSearchesContent = string.Empty;

            if (meetingsCreateActionHandle != null)
            {
                device.RemoveUpdateAction(meetingsCreateActionHandle);
                // The handle is set to null after removal so a second logout event does not try to
                // remove it again.
                meetingsCreateActionHandle = null;
            }

            EventManager.Instance.UnregisterAll(this);
        }

        /// <summary>
        /// With the hosted view shown, the event goes straight to JoiningCall with no join or
        /// upgrade checks.
        /// </summary>
        private void HandleJoinedCallEvent(JoinedCallEvent arg)
        {
            if (_showHostedView)
            {
                JoiningCall(arg);
                return;
            }

            // MeetingHelper.JoinMeeting receives two callbacks. The first continues into
            // JoiningCall. The second runs an upgrade check: if a countdown is required, the
            // upgrade banner is shown and the join does not continue; otherwise JoiningCall runs
            // as usual.
            MeetingHelper.JoinMeeting(this, arg.Meeting, m =>
            {
                JoiningCall(arg);
            }, () =>
            {
                LogManager.Instance.LogInfo("HandleJoinedCallEvent:: do upgrade check");
                EvmevoUpgradeManager.Instance.CheckIsUpdateRequiredAsync(startCountdown =>
                {
                    if (startCountdown)
                        EnsureUpgradeBannerAndCountdown(startCountdown);
                    else
                        JoiningCall(arg);
                });
            }, null);
        }

        /// <summary>
        /// Decides between moving the roster into the call and bringing back the call's
        /// notification. The first branch runs when the event's meeting has the same Id as the
        /// roster's current meeting, or when the event is marked Answered. Because &amp;&amp; binds
        /// tighter than ||, an answered event takes this branch even when no meeting is current.
        /// </summary>
        private async void JoiningCall(JoinedCallEvent arg)
        {
            var roster = RosterViewModel;
            var curMeeting = roster.CurrentMeeting;
            //determine whether to show incoming call
            if (curMeeting != null && arg.Meeting.Id == curMeeting.Id || arg.Answered)
            {
                RosterParticipation selfRoster = null;
                // When the call has RosterNotify turned off, this user's own roster entry is
                // fetched and passed to Refresh. Otherwise selfRoster stays null.
                if(arg.Meeting != null && arg.Meeting.Call != null && !arg.Meeting.Call.RosterNotify)
                {
                    selfRoster = await MeetingHelper.GetSelfRosterAsync(arg.Meeting);
                }

                // The roster is refreshed only when the event's meeting is not equal to the
                // current one, so re-sending the current meeting keeps its roster state.
                if(!arg.Meeting.Equals(curMeeting))
                {
                    RosterViewModel.Refresh(arg.Meeting, arg.UseMyAudio, selfRoster);
                }

                // The audio mode is changed only for events coming from a switch to dial-in, and
                // only when it differs. Using my audio connects the roster; otherwise the roster's
                // DisableAudioCommand runs.
                if (arg.IsFromSwitchToDialin && RosterViewModel.UseMyAudio != arg.UseMyAudio)
                {
                    if (arg.UseMyAudio)
                    {
                        RosterViewModel.Connect();
                    }
                    else
                    {
                        RosterViewModel.DisableAudioCommand.Execute(null);
                    }
                }

                // After the roster is set up, the window is shown, the roster is made visible and
                // CurrentMeeting is set. The call button is then re-enabled through
                // RefreshCallButtonStatusEvent.
                WindowManager.Instance.ShowWindow(typeof(AppWindowViewModel), null, null, 0.0, HorizontalPosition.Default, 0.0, true, true, true);
                RosterViewModel.IsRosterVisible = true;
                CurrentMeeting = arg.Meeting;
                EventManager.Instance.Send<RefreshCallButtonStatusEvent>(new RefreshCallButtonStatusEvent
                {
                    IsEnabled = true
                });
            }
            else
            {
                // look for incoming call notification first
                UIRunner.Instance.BeginInvoke(() =>
                {
                    // Searches notification windows for one whose data context is a call
                    // notification for the same meeting Id. Null windows and other kinds of data
                    // context do not match.
                    var win = WindowManager.Instance.FindNotificationWindow(w =>
                    {
                        if (w == null)
                            return false;

                        var ctx = w.DataContext as ICallNotificationViewModel;
                        return ctx != null && ctx.Meeting != null && ctx.Meeting.Id == arg.Meeting.Id;
                    });

                    if (win != null)
                    {
                        try
                        {
                            // If Show or Activate throws InvalidOperationException, the
                            // notification window is closed and the error is logged. The popup is
                            // not recreated in that case.
                            win.Show();
                            win.Activate();
                        }
                        catch (InvalidOperationException ex)
                        {
                            WindowManager.Instance.CloseNotificationWindow(win);
                            LogManager.Instance.LogError($"InvalidOperationException setting visibility or calling Show() for CallNotificationViewModel. Exception: {ex}");
                        }
                        
                    }
                    else
                    {
                        // incoming call notification is gone, it means it's timeout already.
                        // find the joinable meeting and display popup again
                        PollJoinableMeetings(() =>
                        {
                            var meeting = JoinableMeetings.Find(m => m.Id.Equals(arg.Meeting.Id));
                            if (meeting != null)
                            {
                                var ie = new IncomingCallEvent
                                {
                                    Meeting = meeting,
                                    PlayAudio = !arg.Clicked,
                                };

                                WindowManager.Instance.CreatePopup(ie);
                            }
                        });
                    }
                });
            }
            // An AddCaller request opens the invite dialog on both paths. In the notification path
            // it runs right after the UI work is queued, not after it finishes.
            if (arg.AddCaller)
            {
                OnAddCaller();
            }
        }

        /// <summary>
        /// Replaces JoinableMeetings with the fetched list and then calls ok, if given. On error it
        /// only logs, so ok is not called and the earlier list stays as it was.
        /// </summary>
        private void PollJoinableMeetings(Action ok = null)
        {
            meetingDataContext.GetJoinableMeetings(meetings =>
            {
                LogManager.Instance.LogInfo("AppWindowViewModel:GetData() Found ", meetings.Count, " Joinable Meetings");
                JoinableMeetings = meetings.Select(e => (Meeting)e).ToList();
                if (ok != null)
                    ok();
            }, err =>
            {
                LogManager.Instance.LogInfo("AppWindowViewModel:GetData(). Encountered an error while fetching joinable meetings.");
            });
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds the unread counts of plain conversations, favorite conversations and rooms, plus
        /// the number of joinable meetings with Badgeable set to true. For example, conversations
        /// with 3 and 1 unread, no favorites, one room with 4 unread and two badgeable meetings
        /// give 3 + 1 + 0 + 4 + 2 = 10.
        /// </summary>
        public int GetAllUnreadCount()
        {
            return ActiveConversations.Sum(vm => vm.UnreadMessageCount)
                + FavoriteActiveConversations.Sum(vm => vm.UnreadMessageCount)
                + ActiveRooms.Sum(vm => vm.UnreadMessageCount)
                + JoinableMeetings.Count(x => x.Badgeable == true);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of this property builds a new DelegateCommand. Outside hybrid mode, the
        /// selection moves backwards through the current list, and from the first item it wraps to
        /// the last item of another list. From conversations it goes to favorites, from favorites
        /// to rooms, and from rooms to conversations. Empty lists are skipped, and if the other
        /// lists are empty it wraps within its own list. Example: conversations [A, B], rooms [R]
        /// and favorites [F] give A → F → R → B.
        /// </summary>
        public ICommand MoveToPrevTabCommand
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        LogManager.Instance.LogInfo("AppWindowViewModel: Move to prev tab");
                        if (UserManager.Instance.IsHybridMode)
                        {
                            JSInjectionHelper.EvaluateSelectPreviousRoomOrConversationScript();
                        }
                        else
                        {
                            // The three selections are checked in a fixed order: conversation,
                            // then favorite, then room. The first one that is set decides the
                            // move, and the return statement stops the later checks.
                            if (CurrentConversationViewModel != null)
                            {
                                var convIdx = ActiveConversations.IndexOf(CurrentConversationViewModel);
                                if (convIdx == 0)
                                {
                                    if (FavoriteActiveConversations != null && FavoriteActiveConversations.Count > 0)
                                    {
                                        CurrentFavoriteConversationViewModel = FavoriteActiveConversations.Last();
                                    }
                                    else if (ActiveRooms != null && ActiveRooms.Count > 0)
                                    {
                                        CurrentRoomViewModel = ActiveRooms.Last();
                                    }
                                    else
                                    {
                                        CurrentConversationViewModel = ActiveConversations.Last();
                                    }
                                }
                                else
                                {

                                    CurrentConversationViewModel = ActiveConversations[convIdx - 1];
                                }

                                return;
                            }

                            if (CurrentFavoriteConversationViewModel != null)
                            {
                                var convIdx = FavoriteActiveConversations.IndexOf(CurrentFavoriteConversationViewModel);
                                if (convIdx == 0)
                                {
                                    if (ActiveRooms != null && ActiveRooms.Count > 0)
                                    {
                                        CurrentRoomViewModel = ActiveRooms.Last();
                                    }
                                    else if (ActiveConversations != null && ActiveConversations.Count > 0)
                                    {
                                        CurrentConversationViewModel = ActiveConversations.Last();
                                    }
                                    else
                                    {
                                        CurrentFavoriteConversationViewModel = FavoriteActiveConversations.Last();
                                    }
                                }
                                else
                                {
                                    CurrentFavoriteConversationViewModel = FavoriteActiveConversations[convIdx - 1];
                                }
                                return;
                            }

                            if (CurrentRoomViewModel != null)
                            {
                                var roomIdx = ActiveRooms.IndexOf(CurrentRoomViewModel);
                                if (roomIdx == 0)
                                {
                                    if (ActiveConversations != null && ActiveConversations.Count > 0)
                                    {
                                        CurrentConversationViewModel = ActiveConversations.Last();
                                    }
                                    else if (FavoriteActiveConversations != null && FavoriteActiveConversations.Count > 0)
                                    {
                                        CurrentFavoriteConversationViewModel = FavoriteActiveConversations.Last();
                                    }
                                    else
                                    {
                                        CurrentRoomViewModel = ActiveRooms.Last();
                                    }
                                }
                                else
                                {
                                    CurrentRoomViewModel = ActiveRooms[roomIdx - 1];
                                }
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Mirrors MoveToPrevTabCommand in the other direction. Past the last item, a conversation
        /// goes to the first room, a room goes to the first favorite, and a favorite goes to the
        /// first conversation, skipping empty lists. With conversations [A, B], rooms [R] and
        /// favorites [F], the order is B → R → F → A.
        /// </summary>
        public ICommand MoveToNextTabCommand
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        LogManager.Instance.LogInfo("AppWindowViewModel: Move to next tab");
                        if (UserManager.Instance.IsHybridMode)
                        {
                            JSInjectionHelper.EvaluateSelectNextRoomOrConversationScript();
                        }
                        else
                        {
                            if (CurrentConversationViewModel != null)
                            {
                                var convIdx = ActiveConversations.IndexOf(CurrentConversationViewModel);
                                if (convIdx == (ActiveConversations.Count - 1))
                                {
                                    if (ActiveRooms != null && ActiveRooms.Count > 0)
                                    {
                                        CurrentRoomViewModel = ActiveRooms.First();
                                    }
                                    else if (FavoriteActiveConversations != null && FavoriteActiveConversations.Count > 0)
                                    {
                                        CurrentFavoriteConversationViewModel = FavoriteActiveConversations.First();
                                    }
                                    else
                                    {
                                        CurrentConversationViewModel = ActiveConversations.First();
                                    }
                                }
                                else
                                {

                                    CurrentConversationViewModel = ActiveConversations[convIdx + 1];
                                }
                                return;
                            }

                            if (CurrentFavoriteConversationViewModel != null)
                            {
                                var convIdx = FavoriteActiveConversations.IndexOf(CurrentFavoriteConversationViewModel);
                                if (convIdx == (FavoriteActiveConversations.Count - 1))
                                {
                                    if (ActiveConversations != null && ActiveConversations.Count > 0)
                                    {
                                        CurrentConversationViewModel = ActiveConversations.First();
                                    }
                                    else if (ActiveRooms != null && ActiveRooms.Count > 0)
                                    {
                                        CurrentRoomViewModel = ActiveRooms.First();
                                    }
                                    else
                                    {
                                        CurrentFavoriteConversationViewModel = FavoriteActiveConversations.First();
                                    }
                                }
                                else
                                {
                                    CurrentFavoriteConversationViewModel = FavoriteActiveConversations[convIdx + 1];
                                }
                                return;
                            }

                            if (CurrentRoomViewModel != null)
                            {
                                var roomIdx = ActiveRooms.IndexOf(CurrentRoomViewModel);
                                if (roomIdx == (ActiveRooms.Count - 1))
                                {
                                    if (FavoriteActiveConversations != null && FavoriteActiveConversations.Count > 0)
                                    {
                                        CurrentFavoriteConversationViewModel = FavoriteActiveConversations.First();
                                    }
                                    else if (ActiveConversations != null && ActiveConversations.Count > 0)
                                    {
                                        CurrentConversationViewModel = ActiveConversations.First();
                                    }
                                    else
                                    {
                                        CurrentRoomViewModel = ActiveRooms.First();
                                    }
                                }
                                else
                                {
                                    CurrentRoomViewModel = ActiveRooms[roomIdx + 1];
                                }
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Outside hybrid mode, closes the selected conversation if one is set, otherwise the
        /// selected room. A favorite-only selection does not match either branch, so no tab is
        /// closed.
        /// </summary>
        public ICommand CloseTabCommand
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        LogManager.Instance.LogInfo("AppWindowViewModel: Closing tab");
                        if (UserManager.Instance.IsHybridMode)
                        {
                            JSInjectionHelper.EvaluateHideRoomOrConversationScript();
                        }
                        else
                        {
                            if (CurrentConversationViewModel != null)
                            {
                                OnCloseConversation(CurrentConversationViewModel);
                            }
                            else if (CurrentRoomViewModel != null)
                            {
                                OnCloseRoomTab(CurrentRoomViewModel);
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Leaving and ending a call are passed to the roster's own LeaveCall and EndCall commands.
        /// The roster holds the call state, and this view model only exposes them with their enable
        /// checks.
        /// </summary>
        public ICommand LeaveCallCommand
        {
            get
            {
                return new DelegateCommand(
                    OnLeaveCall, CanExecuteLeaveCall);
            }
        }

        private void OnLeaveCall()
        {
            RosterViewModel.LeaveCall.Execute(null);
        }

        public ICommand EndCallCommand
        {
            get
            {
                return new DelegateCommand(
                    OnEndCall, CanExecuteCall);
            }
        }

        private void OnEndCall()
        {
            RosterViewModel.EndCall.Execute(null);
        }

        public ICommand MuteCallCommand
        {
            get
            {
                return new DelegateCommand(
                    () => { }, CanExecuteCall);
            }
        }

        /// <summary>
        /// A null CanExecute delegate is passed, and control requests are forwarded to
        /// RosterViewModel.RequestControl. StopControlCommand, by contrast, is gated by
        /// ControllingScreenShare.
        /// </summary>
        public ICommand RequestControlCommand
        {
            get
            {
                return new DelegateCommand(
                    OnRequestControl,
                    null);
            }
        }

        public ICommand StopControlCommand
        {
            get
            {
                return new DelegateCommand(
                    OnStopControl,
                    ControllingScreenShare);
            }
        }

        public void OnRequestControl()
        {
            RosterViewModel.RequestControl();
        }

        public void OnStopControl()
        {
            RosterViewModel.CancelControl();
        }

        /// <summary>
        /// Opens the invite-others contact picker, seeded with the current meeting's attendees,
        /// then sends one add-caller create request for each selected profile. Nothing happens when
        /// the roster has no current meeting.
        /// </summary>
        private void OnAddCaller()
        {
            var curMeeting = RosterViewModel.CurrentMeeting;
            if (curMeeting != null)
            {
                var model = new ContactSelectViewModel(DialogType.InviteOthers, "", curMeeting.Attendees);
                WindowManager.Instance.ShowModalWindow(typeof(ContactSelectViewModel),
                    true,
                    model,
                    typeof(RosterViewModel),
                    0.0,
                    HorizontalPosition.Default,
                    0.0,
                    true,
                    true,
                    true,
                    false);
                // The selection is read after the modal call returns. A null SelectedProfiles
                // means nothing was chosen, and no requests are sent.
                if (model.SelectedProfiles != null)
                {
                    if (curMeeting != null)
                    {
                        foreach (var profile in model.SelectedProfiles)
                        {
                            EvmevoRepository<MeetingAddCallerAction>.Instance.Create(
                                new MeetingAddCallerAction()
                                {
                                    Meeting = curMeeting,
                                    Profile = profile
                                },
                                ok =>
                                {
                                    LogManager.Instance.LogInfo(String.Format("Successfully added caller {0} to meeting {1}",
                                        profile.Id, curMeeting.Id));
                                }, err =>
                                {
                                    LogManager.Instance.LogError(string.Format("Error adding caller {0} to meeting {1}",
                                        profile.Id, curMeeting.Id));
                                    // Failed requests are sorted in order: host feature disabled,
                                    // then meeting at capacity, then a general error dialog. Each
                                    // selected profile that fails can show its own dialog.
                                    if(err.IsPaywallDisabledForHostError())
                                    {
                                        PaywallSettingHelper.ShowPaywallSettingDisabledDialog(Resources.RosterViewModel_OnAddCaller_The_host_must_upgrade_to_Evmevo_Pro_to_allow_use_of_this_feature__Contact_sales_to_upgrade_or_start_a_free_trial_);
                                    }
                                    else if(err.IsMeetingAtCapacity())
                                    {
                                        MeetingPinHelper.ShowMeetingAtCapacityDialog(Resources.Meeting_at_capacity_message_invite);
                                    }
                                    else
                                    {
                                        err.ShowGeneralError();
                                    }
                                });
                        }
                    }
                }
            }
        }

        public ICommand MuteSelfCommand
        {
            get
            {
                return new DelegateCommand(
                    OnMuteSelf, CanExecuteMuteSelf);
            }
        }

        private void OnMuteSelf()
        {
            // Flips the roster's mute flag, so each execution toggles between muted and unmuted.
            RosterViewModel.IsCurrentUserMuted = !RosterViewModel.IsCurrentUserMuted;
        }

        public ICommand MuteOthersOnAnswerCommand
        {
            get
            {
                return new DelegateCommand(
                    MuteOthersOnAnswer, null);
            }
        }

        private void MuteOthersOnAnswer()
        {
            // Sends the current IsMuteOthersOnAnswerChecked value to the roster. The command reads
            // the flag when it runs, so the checkbox state must already be updated by then.
            RosterViewModel.PostMuteOnJoin(IsMuteOthersOnAnswerChecked);
        }

        public ICommand VideoAlwaysInFrontCommand
        {
            get
            {
                return new DelegateCommand(() => { }, CanExecuteCall);
            }
        }

        private void SetVideoAlwaysInFront(bool value)
        {
            // Saves the preference first, then applies it to the open video client window by
            // making it topmost or not. The cast is checked, so a window whose data context is not
            // a VideoClientViewModel only gets the saved setting.
            UserManager.Instance.SaveVideoAlwaysInFront(value);

            var win = WindowManager.Instance.ActiveWindows[typeof(VideoClientViewModel)];
            var ctx = win.DataContext as VideoClientViewModel;
            if (ctx != null)
                ctx.IsTopmost = value;
        }

        public int SelectedCoachMarkIndex
        {
            get { return _selectedCoachMarkIndex; }
            set 
            { 
                SetValueAndRaiseEvent(ref _selectedCoachMarkIndex, value, () => SelectedCoachMarkIndex);

                // An index of -1 ends the coach marks. It hides them now and saves the choice, so
                // they stay hidden on later launches.
                if (SelectedCoachMarkIndex == -1)
                {
                    NeedShowCoachMarks = false;
                    UserManager.Instance.SaveShowCoachMarks(false);
                }
            }
        }

        public bool NeedShowCoachMarks
        {
            get { return _needShowCoachMarks; }
            set { SetValueAndRaiseEvent(ref _needShowCoachMarks, value, () => NeedShowCoachMarks); }
        }

        public ICommand NextCommand
        {
            get
            {
                return new DelegateCommandWithParam<string>(GoNext);
            }
        }

        /// <summary>
        /// The step string comes from the view as a command parameter. A numeric string such as "2"
        /// selects coach mark 2, and "-1" ends the tour through the SelectedCoachMarkIndex setter.
        /// A non-numeric string leaves the index unchanged.
        /// </summary>
        private void GoNext(string step)
        {
            int stepEnum = 0;
            if (int.TryParse(step, out stepEnum))
            {
                SelectedCoachMarkIndex = stepEnum;
            }
        }

        public ICommand LearnMoreCommand
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        // Opens the help page through ProcessStartHelper, passing a message string
                        // for the case where the browser cannot be started.
                        ProcessStartHelper.StartProcess("http://help.example", "Error load browser...", null);
                    });
            }
        }

        public ICommand CopyPINInfoCommand
        {
            get
            {
                // Builds the user's dial-in text and copies it to the clipboard. When the user has
                // no vanity name, the passcode and join URL are formatted as empty strings. The
                // toll-free block is appended only when both the toll-free number and the
                // international dial-in URL are non-empty.
                return new DelegateCommand(() =>
                {
                    var vanityName = CurrentUser.VanityName;
                    var passcode = string.Empty;
                    var url = string.Empty;
                    if (vanityName != null)
                    {
                        passcode = vanityName.Passcode;
                        url = vanityName.MeetingJoinUrl;
                    }
                    string infoStr = string.Format(Properties.Resources.AppWindowViewModel_CopyPINInfoCommand_, CurrentUser.TollDialIn, passcode, url);
                    if (!string.IsNullOrEmpty(CurrentUser.TollFreeDialIn) && !string.IsNullOrEmpty(CurrentUser.InternationalDialInInfoUrl))
                    {
                        infoStr += string.Format(Properties.Resources.AppWindowViewModel_CopyPINInfoCommand_2, CurrentUser.TollFreeDialIn, CurrentUser.InternationalDialInInfoUrl);
                    }
                    SystemHelper.CopyToClipboard(infoStr);
                });
            }
        }

        public ICommand LaunchContactsViewCommand
        {
            get
            {
                // Like the other command properties here, each read creates a new command object
                // that wraps LaunchContactsView.
                return new DelegateCommand(LaunchContactsView);
            }
        }

        #endregion

    }
}
