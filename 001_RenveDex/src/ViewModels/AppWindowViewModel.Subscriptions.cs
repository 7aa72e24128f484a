/*
 * Connects the split-view window's view model to the app's event bus. Init loads the current user
 * and bootstraps chat unless the app is in hybrid mode. It then registers handlers for network,
 * room, conversation, search, meeting and user events, each with this instance as the owner. The
 * handlers update bindable state such as the connection banner, the unread count and the
 * hybrid-app load flags, and they route requests to conversation, room, meeting or search views.
 * IsHybridAppLoaded and IsHybridAppLoadedError are shared across handlers: frame-load and
 * loading-error events set them, ReloadExpress clears them, and the network-recovery handler reads
 * them to decide whether to reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Models;
using RenveDex.Views;
using RenveDex.Helpers;
using System.Windows;
using System.Windows.Controls;
using RenveDex.Events;
using RenveDex.Managers.Juggernaut;
using RenveDex.Controls;
using System.Windows.Threading;
using RenveDex.Managers.Reachability;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// View model for the "Split View" window.
    /// </summary>
    public partial class AppWindowViewModel : BaseViewModel, IDisposable
    {
        #region Init

        /// <summary>
        /// Runs the startup steps in a fixed order: read the user, register network handlers,
        /// bootstrap chat, then register the other subscriptions. LoadMeetingData runs before
        /// SubscribeToMeetingUpdates registers the meeting handlers. Metrics and device
        /// availability come last.
        /// </summary>
        private void Init()
        {
            CurrentUser = UserManager.Instance.GetUser();
            // If GetUser returns null, ManualAvailability keeps whatever value it already has.
            if (CurrentUser != null)
                ManualAvailability = CurrentUser.ManualAvailability;

            NeedShowHome = true;

            SubscribeToNetworkUpdates();
            // In hybrid mode chat is not bootstrapped here. Otherwise it starts with offlineReplay
            // false and reloadUsers true, the opposite of the reconnect path.
            if (!UserManager.Instance.IsHybridMode)
            {
                BootstrapChat(false, true);
            }
            SubscribeToRoomUpdates();
            SubscribeToTextConversationUpdates();
            SubscribeToSearchUpdates();
            LoadMeetingData();
            SubscribeToMeetingUpdates();
            SubscribeToUserUpdates();

            // Any unread count above zero brings the main window up if it is hidden. A count of
            // zero only updates the property. The binding is then notified explicitly.
            EventManager.Instance.Register<RefreshEvmevoTitleEvent>(this, arg =>
            {
                if (arg.TotalUnreadCount > 0)
                {
                    WindowManager.Instance.ShowMainWindowIfInvisible();
                }
                TotalUnreadCount = arg.TotalUnreadCount;
                RaisePropertyChanged(() => TotalUnreadCount);
            });
            // Reloads messages for one open view only, checked in the order conversation, favorite
            // conversation, room. The first non-null view wins, and when all three are null the
            // event does nothing.
            EventManager.Instance.Register<RefreshCurrentMessageEvent>(this, arg =>
            {
                if (CurrentConversationViewModel != null)
                {
                    CurrentConversationViewModel.LoadCurrentConversationMessages(true, true);
                }
                else if (CurrentFavoriteConversationViewModel != null)
                {
                    CurrentFavoriteConversationViewModel.LoadCurrentConversationMessages(true, true);
                }
                else if (CurrentRoomViewModel != null)
                {
                    CurrentRoomViewModel.LoadCurrentRoomMessages(true);
                }
            });
            EventManager.Instance.Register<ReloadExpressEvent>(this, arg =>
            {
                // Runs on the UI thread. The reload is skipped while a meeting is ongoing or when
                // reachability fails. The asset-group cookie is awaited before ReloadExpress sends
                // the reload request.
                UIRunner.Instance.BeginInvoke(async () =>
                {
                    if (IsMeetingOngoing)
                    {
                        LogManager.Instance.LogInfo("Meeting is ongoing, ignore ReloadExpressEvent");
                        return;
                    }

                    if (!NetworkReachability.Instance.Reachability().isSuccess)
                    {
                        LogManager.Instance.LogInfo("No internet connection, ignore ReloadExpressEvent");
                        return;
                    }
                    await UserManager.Instance.SetExpressAssetGroupCookie();
                    ReloadExpress();
                });
            });
            EventManager.Instance.Register<BrowserFrameLoadEndEvent>(this, arg =>
            {
                // Only frame loads from the hosted browser count. The error flag is cleared every
                // time, but the loaded flag and its log line change only on the first load.
                if (arg.BrowserID == HostedBrowserID)
                {
                    IsHybridAppLoadedError = false;
                    if (!IsHybridAppLoaded)
                    {
                        LogManager.Instance.LogInfo("Hybrid app loading status = loaded");
                        IsHybridAppLoaded = true;
                    }
                }
            });
            EventManager.Instance.Register<HybridAppLoadingErrorEvent>(this, arg =>
            {
                // NOTE: Current behavior is following.
                // 1. Hybridwebpage caused the error, WebBridge is not loaded.
                // 2. We automatically try to reload hybridapp.
                // 3. Sometimes, still we fail to load hybridapp. Set the error status on.
                // 4. Hybridapp is loaded, but WebBridge is missing. Set the error status off.
                //    User sees hybridapp is loaded, but bibaclient icon in the express is missing.

                if (arg.IsBridgeMissing || !IsHybridAppLoaded)
                {
                    // Reached when the bridge is missing or the app has not loaded yet. Outcomes:
                    // missing bridge gives loaded false and error true; bridge present but not
                    // loaded gives error true; bridge present and already loaded skips this block
                    // entirely.
                    LogManager.Instance.LogInfo("Hybrid app loading status = error, IsBridgeMissing = ", arg.IsBridgeMissing.ToString());
                    if (arg.IsBridgeMissing)
                    {
                        // Either bridge is missing on failure, express part is already loaded when started BA client first time.
                        IsHybridAppLoaded = false;
                    }
                    IsHybridAppLoadedError = true;
                }
            });
			
            // for client metrics measurement
            try
            {
                // A failure to start metrics is logged with its message and swallowed, so Init
                // still goes on to mark the device available.
                MetricsManager.Instance.Start();
            } catch(Exception e)
            {
                LogManager.Instance.LogError("MetricsManager: failed to start, ex=" + e.Message);
            }
            var device = UserManager.Instance.GetDevice();
            // If GetDevice returns null, availability is not set.
            device?.SetAvailable();
        }

        /// <summary>
        /// Clearing both flags means the next BrowserFrameLoadEndEvent or
        /// HybridAppLoadingErrorEvent establishes the load state from scratch. The web view reload
        /// itself is requested through ReLoadMainWebViewEvent.
        /// </summary>
        private void ReloadExpress() 
        {
            LogManager.Instance.LogInfo("AppWindowViewModel:: request to reload express");
            IsHybridAppLoaded = false;
            IsHybridAppLoadedError = false;
            EventManager.Instance.Send(new ReLoadMainWebViewEvent());
        }

        private void BootstrapChat(Boolean offlineReplay, Boolean reloadUsers)
        {
            // Reads the user from UserManager again rather than using CurrentUser. A null user, or
            // one without the Messaging permission, returns before any bootstrap.
            Profile profile = UserManager.Instance.GetUser();
            if (profile == null || !profile.IsPermissionEnabled(PermissionEnum.Messaging))
            {
                LogManager.Instance.LogInfo("Messaging is not enabled for the current; cancel request.");
                return;
            }

            // note: enable current user on first subscription event, helps load contacts on-demand and not pay for fetching data until needed.
            ChatBootstrapHelper.Bootstrap(offlineReplay, reloadUsers);
        }

        private void SubscribeToNetworkUpdates()
        {
            EventManager.Instance.Register<JuggernautDisconnectedEvent>(this, arg =>
            {
                // The snapshot taken here is checked later by the reconnect handler to decide
                // whether an offline replay is needed. The banner text depends on reachability:
                // "trying to connect" when the network answers, "no internet" when it does not.
                ChatBootstrapHelper.SetConversationRoomSnapShot();
                LogManager.Instance.LogInfo("Received Juggernaut DisconnectedEvent.");
                if (NetworkReachability.Instance.Reachability().isSuccess)
                {
                    ConnectingStatus = Resources.AppWindowViewModel_Init_Trying_to_connect___;
                }
                else
                {
                    ConnectingStatus = Resources.AppWindowViewModel_Init_No_Internet_Connection;
                }
                ShowConnectingStatus = true;
            });
            EventManager.Instance.Register<JuggernautReconnectingEvent>(this, arg =>
            {
                LogManager.Instance.LogInfo("Received Juggernaut ReconnectingEvent.");
                ConnectingStatus = Resources.AppWindowViewModel_Init_Connecting;
                ShowConnectingStatus = true;
            });
            EventManager.Instance.Register<JuggernautReconnectedEvent>(this, arg =>
            {
                LogManager.Instance.LogInfo("Received Juggernaut ReconnectedEvent.");

                // Offline replay runs only when the disconnect snapshot is non-empty, and it does
                // not reload users. The banner is then hidden, and if a room tab is current its
                // messages are reloaded.
                if (!ChatBootstrapHelper.IsConversationRoomSnapShotEmpty())
                {
                    BootstrapChat(true, false);
                }
                ConnectingStatus = Resources.AppWindowViewModel_Init_Connected;
                ShowConnectingStatus = false;
                var currentTab = CurrentRoomViewModel;
                if (currentTab != null)
                {
                    LogManager.Instance.LogInfo("Current Selected tab is a room: ", currentTab.ChatRoom.Id, ". Updating messages for the room.");
                    currentTab.LoadCurrentRoomMessages(true);
                }
            });
            EventManager.Instance.Register<NetworkAvailabilityChangedEvent>(this, arg =>
            {
                LogManager.Instance.LogInfo("Received Network Availability Changed Event: ", arg.IsAvailable.ToString());
                // The network-change script runs for both directions before any status is
                // computed.
                JSInjectionHelper.EvaluateNetworkChangeScript(arg.IsAvailable);
                if (arg.IsAvailable)
                {
                    // re-load hybrid app only when previous host access request failed to show web content.
                    if (UserManager.Instance.IsHybridMode)
                    {
                        LogManager.Instance.LogInfo($"IsHybridAppLoadedError = {IsHybridAppLoadedError}, IsHybridAppLoaded = {IsHybridAppLoaded}");
                        // The express app is reloaded only when the last load reported an error
                        // and the app is not marked loaded. An app that is loaded, or one with no
                        // recorded error, is left alone.
                        if (IsHybridAppLoadedError && !IsHybridAppLoaded)
                        {
                            ReloadExpress();
                        }

                        // Hostedchat reload for Meeting chat
                        var currentRoster = RosterViewModel;
                        if (currentRoster != null && currentRoster.CurrentMeeting != null)
                        {
                            LogManager.Instance.LogInfo("IsHostedChatReady = " + currentRoster.IsHostedChatReady.ToString());
                            // Applies only when a roster exists, it has a current meeting, and its
                            // hosted chat reports not ready. Then just that roster's browser is
                            // reloaded.
                            if (!currentRoster.IsHostedChatReady)
                            {
                                JSInjectionHelper.ReloadBrowser(currentRoster.HostedBrowserID);
                            }

                        }
                    }

                    // Connected hides the banner and returns early, skipping the final
                    // ShowConnectingStatus = true. Connecting, and any other state, leave the
                    // banner shown.
                    if (JuggernautManager.Instance.State == Juggernaut.JuggernautConnectionState.connected)
                    {
                        ConnectingStatus = Resources.AppWindowViewModel_Init_Connected;
                        ShowConnectingStatus = false;
                        return;
                    }
                    else if (JuggernautManager.Instance.State == Juggernaut.JuggernautConnectionState.connecting)
                    {
                        ConnectingStatus = Resources.AppWindowViewModel_Init_Connecting;
                    }
                    else
                    {
                        ConnectingStatus = Resources.AppWindowViewModel_Init_Trying_to_connect___;
                        // Searches are cleared and home is shown only when at least 60 seconds
                        // have passed since dateTime. For example, 70 seconds clears them and 30
                        // seconds keeps them. The clearing runs on the UI thread.
                        if ((DateTime.Now - dateTime).TotalSeconds >= 60)
                        {
                            UIRunner.Instance.BeginInvoke(() =>
                            {
                                ActiveSearches.Clear();
                                NeedShowHome = true;
                            });
                        }
                    }
                }
                else
                {
                    // Losing the network always shows the banner with the "no internet" text.
                    ConnectingStatus = Resources.AppWindowViewModel_Init_No_Internet_Connection;
                }

                ShowConnectingStatus = true;
            });
        }

        private void SubscribeToTextConversationUpdates()
        {
            // When _activeConversations is null at this point, no CollectionChanged hook is
            // attached and position changes are not reported.
            if (_activeConversations != null)
            {
                _activeConversations.CollectionChanged += (sender, e) =>
                {
                    OnRecentListPositionChanged();
                };
            }

            EventManager.Instance.Register<ConversationListChangedEvent>(this, listEvent =>
           {
               OnConversationListChanged(listEvent);
           });

            // Null or empty receivers are ignored. A matching favorite tab is searched for first,
            // then a matching regular tab. Each search tries set equality on Receivers, then falls
            // back to comparing sorted ProfileIds with sorted receiver ids.
            EventManager.Instance.Register<ResolveDuplicateTabsEvent>(this, arg =>
            {
                var receivers = arg.Receivers;
                if (receivers == null || receivers.Count == 0)
                {
                    return;
                }

                ConversationViewModel contactVM = FavoriteActiveConversations.FirstOrDefault(x => x.Conversation.Receivers != null && x.Conversation.Receivers.SetEquals(receivers));
                if (contactVM == null)
                {
                    // Example: receivers with ids b and a give idList [a, b]. A conversation whose
                    // ProfileIds are [b, a] sorts to [a, b] and matches.
                    List<string> idList = receivers.Select<Profile, string>(x => x.Id).OrderBy<string, string>(x => x).ToList();
                    contactVM = FavoriteActiveConversations.FirstOrDefault(x => x.Conversation.ProfileIds != null && x.Conversation.ProfileIds.OrderBy(y => y).SequenceEqual(idList));
                }
                if (contactVM != null)
                {
                    // When a favorite matches, the selected regular tab is marked Existed and
                    // removed, and the favorite becomes the current favorite conversation.
                    ConversationViewModel unfavoriteConversationViewModel = ActiveConversations.Where(x => x.IsSelected).FirstOrDefault();
                    if (unfavoriteConversationViewModel != null)
                    {
                        unfavoriteConversationViewModel.Existed = true;
                        ActiveConversations.Remove(unfavoriteConversationViewModel);
                    }
                    CurrentFavoriteConversationViewModel = contactVM;
                }
                else
                {
                    // Unselected tabs only, so the currently selected tab cannot match itself.
                    ConversationViewModel conversationViewModel = ActiveConversations.Where(x => !x.IsSelected).FirstOrDefault(x => x.Conversation.Receivers != null && x.Conversation.Receivers.SetEquals(receivers));
                    if (conversationViewModel == null)
                    {
                        List<string> idList = receivers.Select<Profile, string>(x => x.Id).OrderBy<string, string>(x => x).ToList();
                        conversationViewModel = ActiveConversations.Where(x => !x.IsSelected).FirstOrDefault(x => x.Conversation.ProfileIds != null && x.Conversation.ProfileIds.OrderBy(y => y).SequenceEqual(idList));
                    }
                    
                    // Both the match and the current conversation must exist, otherwise nothing
                    // changes. The draft text and attachment move to the match before the current
                    // tab is marked Existed, removed and replaced.
                    if (conversationViewModel != null && CurrentConversationViewModel != null)
                    {
                        conversationViewModel.ChatInput = _currentConversationViewModel.ChatInput;
                        conversationViewModel.AttachFilePath = _currentConversationViewModel.AttachFilePath;

                        CurrentConversationViewModel.Existed = true;
                        ActiveConversations.Remove(CurrentConversationViewModel);
                        CurrentConversationViewModel = conversationViewModel;
                    }
                }
            });

            EventManager.Instance.Register<CloseTabEvent>(this, sender =>
            {
                // A CloseTabEvent is also handled in SubscribeToRoomUpdates. This handler acts
                // only when the view model is a ConversationViewModel and closes it as favorite or
                // not according to its own flag.
                var viewModel = sender.ViewModel as ConversationViewModel;
                if (viewModel != null)
                {
                    CloseConversation(viewModel, viewModel.IsFavoriteConversation);
                }
            });

            EventManager.Instance.Register<CancelCreateGroupMessageEvent>(this, arg =>
            {
                // Picks the first active conversation that has no receivers and an empty display
                // name. If none matches, null is passed to CloseConversation along with the
                // conversation to switch to.
                ConversationViewModel viewModel = ActiveConversations.FirstOrDefault(x => x.Conversation.Receivers == null && string.IsNullOrEmpty(x.Conversation.DisplayName));
                CloseConversation(viewModel, false, arg.NextConversationVM);
            });

            EventManager.Instance.Register<RefreshConversationListEvent>(this, arg =>
            {
                RefreshConversationList(arg.Conversation, arg.RequiresSelection, true);
            });

            EventManager.Instance.Register<CreateGroupMessageEvent>(this, arg =>
            {
                CreateMessage();
            });

            EventManager.Instance.Register<ContactSelectedEvent>(this, arg =>
            {
                // A null Receivers list returns before the window is shown. The callback selects
                // the conversation only when StartConversationWithContacts created a new one.
                string[] receivers = arg.Receivers?.Select(r => r.Id).ToArray();
                if (receivers == null)
                {
                    return;
                }

                WindowManager.Instance.ShowWindow(typeof(AppWindowViewModel));
                StartConversationWithContacts(receivers, null, null, null,
                    (convVM, isNewConv) =>
                    {
                        if (isNewConv)
                        {
                            SetCurrentConversation(convVM, convVM.IsFavoriteConversation);
                        }
                    });
            });

            EventManager.Instance.Register<ConversationRequestedEvent>(this, arg =>
            {
                string[] receivers = arg.Receivers;
                if (receivers == null)
                {
                    return;
                }

                if (!arg.SkipActivatingMainView)
                {
                    WindowManager.Instance.ShowWindow(typeof(AppWindowViewModel));
                }

                StartConversationWithContacts(receivers, arg.DraftChat, arg.DraftAttachment, arg.ConversationVM,
                    (convVM, isNewConv) =>
                    {
                        // When the conversation already existed, a CancelCreateGroupMessageEvent
                        // is posted on the UI thread with it as the next conversation. The handler
                        // above then closes the receiver-less conversation. A newly created
                        // conversation instead ends member editing.
                        if (!isNewConv)
                        {
                            UIRunner.Instance.BeginInvoke(() =>
                            {
                                EventManager.Instance.Send(new CancelCreateGroupMessageEvent() { NextConversationVM = convVM });
                            });
                        }
                        else
                        {
                            convVM.OnEndEditMembers();
                        }
                    });
            });
        }

        private void SubscribeToRoomUpdates()
        {
            EventManager.Instance.Register<ShowMentionInAppWindowEvent>(this, arg =>
            {
                OnMentionSelected(arg.Mention);
            });

            EventManager.Instance.Register<CloseTabEvent>(this, arg =>
            {
                // The cast yields null for conversation tabs, and that null is passed on to
                // OnCloseRoomTab unchanged.
                OnCloseRoomTab(arg.ViewModel as RoomViewModel);
            });

            EventManager.Instance.Register<RoomListChangedEvent>(this, listEvent =>
            {
                OnRoomListChanged(listEvent);
            });

            // A room picked in the rooms list or the search box, or just created, is opened as the
            // selected tab.
            EventManager.Instance.Register<RoomSelectedEvent>(this, arg => UIRunner.Instance.BeginInvoke(() => ShowRoom(arg.Room)));
            EventManager.Instance.Register<RoomCreatedEvent>(this, arg => UIRunner.Instance.BeginInvoke(() => ShowRoom(arg.Room)));
        }

        private void ShowRoom(ChatRoom room)
        {
            // A null room is ignored. In hybrid mode the room is activated by id. Otherwise the
            // window is shown and the room is opened through ChatRoomManager.
            if (room == null)
            {
                return;
            }

            if (UserManager.Instance.IsHybridMode)
            {
                ActivateRoomMessage(room.Id);
            }
            else
            {
                WindowManager.Instance.ShowWindow(typeof(AppWindowViewModel));
                // The room list change this sends selects the room, as the room is marked selected.
                ChatRoomManager.Instance.OpenRoom(room, 0, true, true);
            }
        }

        private void SubscribeToMeetingUpdates()
        {
            // The device is kept in a field, and the handle returned by AddCreateAction is stored
            // in meetingsCreateActionHandle.
            device = UserManager.Instance.GetDevice();
            if (device != null)
            {
                this.meetingsCreateActionHandle = device.AddCreateAction<JoinableMeetings>(meetings =>
                {
                    LogManager.Instance.LogInfo("Juggernaut says new joinable meetings");
                    // CurrentMeeting is captured before JoinableMeetings is replaced. If the new
                    // list has no meeting equal to it, selection moves to the first active room.
                    // With no rooms it moves to the first active conversation, which may be null.
                    Meeting currentMeeting = this.CurrentMeeting;
                    this.JoinableMeetings = meetings.Meetings;

                    if (currentMeeting != null)
                    {
                        currentMeeting = this.JoinableMeetings.Find(x => currentMeeting.Equals(x));
                        if (currentMeeting == null)
                        {
                            if (ActiveRooms.Any())
                            {
                                this.CurrentRoomViewModel = ActiveRooms.First();

                            }
                            else
                            {
                                this.CurrentConversationViewModel = ActiveConversations.FirstOrDefault();
                            }

                        }
                    }

                });
            }

            EventManager.Instance.Register<JoinedCallEvent>(this, arg =>
            {
                HandleJoinedCallEvent(arg);
            });

            EventManager.Instance.Register<PollJoinableMeetingsEvent>(this, arg =>
            {
                PollJoinableMeetings(null);
            });

            EventManager.Instance.Register<JoinMeetingByIdEvent>(this, arg =>
            {
                // The lookup runs in the callback after polling. A non-blank MeetingId takes
                // precedence over MeetingRoomId, and when both are blank nothing happens.
                PollJoinableMeetings(() =>
                {
                    Meeting newMeeting = null;

                    if (!String.IsNullOrWhiteSpace(arg.MeetingId))
                    {
                        newMeeting = this.JoinableMeetings.Find(m => m.Id.Equals(arg.MeetingId));
                    }
                    else if (!String.IsNullOrWhiteSpace(arg.MeetingRoomId))
                    {
                        newMeeting = this.JoinableMeetings.Find(m => m.MeetingChatRoom != null && m.MeetingChatRoom.Id.Equals(arg.MeetingRoomId));
                    }

                    if (newMeeting != null)
                    {
                        Meeting currentMeeting = this.RosterViewModel.CurrentMeeting;
                        // If the found meeting equals the roster's current meeting, the roster is
                        // just shown. Any other meeting opens the incoming-call popup without
                        // audio.
                        if (currentMeeting != null && currentMeeting.Equals(newMeeting))
                        {
                            this.RosterViewModel.IsRosterVisible = true;
                        }
                        else
                        {
                            // To Keep the same behavior as join by link, call IncomingMeetingEvent to show popup window
                            WindowManager.Instance.CreatePopup(new IncomingCallEvent { Meeting = newMeeting, PlayAudio = false });
                        }
                    }
                });
            });

            EventManager.Instance.Register<StartCallEvent>(this, arg =>
            {
                this.StartNewMeetingWithAddCaller(arg.UseOneTimePIN);
            });

            EventManager.Instance.Register<ScheduleCallEvent>(this, arg =>
            {
                this.OnScheduleMeeting();
            });
        }

        private void SubscribeToSearchUpdates()
        {

            EventManager.Instance.Register<RefreshSearchMessageEvent>(this, arg =>
            {
                // Acts only while a search view exists and is searching. After the refresh, the
                // shared rich text box is told not to scroll to the bottom. The view then scrolls
                // to the first result's model id, with no scroll when there are no results.
                if (CurrentSearchViewModel != null && CurrentSearchViewModel.IsSearching)
                {
                    CurrentSearchViewModel.RefreshMessage();
                    ConversationRichTextBox.conversationRichTextBox.LocalNotToBottom = true;

                    var messages = _currentSearchViewModel.Messages;
                    if (messages != null && messages.Count > 0)
                    {
                        MessageViewModel messageViewModel = messages.First();
                        EventManager.Instance.Send(new ScrollToMessageEvent() { UniqueId = messageViewModel.Model.Id });
                    }
                }
            });

            EventManager.Instance.Register<MessageSearchEvent>(this, arg =>
            {
                // SearchText and MatchedItems are set before ExecuteSearch runs.
                SearchText = arg.SearchingContent;
                MatchedItems = arg.TransferMatchedItemList;
                ExecuteSearch(arg);
            });

            EventManager.Instance.Register<JumpRequestEvent>(this, arg =>
            {
                JumpToMessage(arg.SearchResult);
            });
        }

        private void SubscribeToUserUpdates()
        {
            EventManager.Instance.Register<LogoutCompletedEvent>(this, arg =>
            {
                HandleLogoutEvent(arg);
            });

            EventManager.Instance.Register<ProfilePresenceEvent>(this, arg =>
            {
                if (CurrentUser != null)
                {
                    // Only presence updates for the current user's id are applied; updates for
                    // other profiles are ignored. Availability is changed on the existing object,
                    // so both CurrentUser and the free/busy description are raised by hand.
                    if (arg.ProfilePresenceUpdate.ProfileId == CurrentUser.Id)
                    {
                        CurrentUser.Availability = arg.ProfilePresenceUpdate.PresenceStatus;
                        LogManager.Instance.LogInfo("Set current user availability=", arg.ProfilePresenceUpdate.PresenceStatus);
                        RaisePropertyChanged(() => CurrentUser);
                        RaisePropertyChanged(() => CurrentUserFreeBusyDescription);
                    }
                }
            });

            EventManager.Instance.Register<ProfileUpdateEvent>(this, arg =>
            {
                // CurrentUser is replaced from UserManager. The three properties derived from the
                // profile are then raised.
                CurrentUser = UserManager.Instance.GetUser();
                RaisePropertyChanged(() => CurrentUserHasVanityUrl);
                RaisePropertyChanged(() => CurrentUserDisplayVanityUrl);
                RaisePropertyChanged(() => IsMeetingPinEnabled);
            });

            EventManager.Instance.Register<ShowMessageInAppWindowEvent>(this, arg =>
            {
                // A TextMessage opens its conversation, and a ChatRoomMessage activates its room
                // by RoomId. Any other message type is ignored.
                TextMessage textMessage = arg.Message as TextMessage;
                if (textMessage != null)
                {
                    ActivateConversationMessage(textMessage);
                }
                else
                {
                    ChatRoomMessage chatRoomMessage = arg.Message as ChatRoomMessage;
                    if (chatRoomMessage != null)
                    {
                        ActivateRoomMessage(chatRoomMessage.RoomId);
                    }
                }
            });
        }
        #endregion
    }
}
