/*
 * Runs message searches, opens the conversation or room behind a chosen hit, and backs the
 * window's menu commands and meeting ring checks. A search starts in ExecuteSearch, which either
 * selects a contact or room directly or sends a filtered search or NormalSearch, and every
 * successful reply lands in HandleSearchResult, which builds a SearchViewModel. JumpToMessage
 * finds an open conversation or room, or fetches one, then calls LoadTextJumpMessages or
 * LoadRoomJumpMessages to load history up to the hit and send a MessageJumpEvent. These paths
 * share IsSearching, savedSearchingText, IsJumping and the Current*ViewModel properties, and
 * client callbacks reach view models through UIRunner.BeginInvoke. LoadMeetingData refreshes
 * JoinableMeetings, prunes the call archive through CleanUpArchive, then uses ShouldRing to decide
 * which noisy meetings ring.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using RenveDex.Chat;
using RenveDex.Controls;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    public partial class AppWindowViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Handles a text hit by checking open favorite conversations, then open active
        /// conversations, then fetching the conversation from the client, and stops at the first
        /// match. A room hit checks ActiveRooms and then fetches the room. A null result, or a
        /// ParsedMessage of neither type, changes nothing.
        /// </summary>
        private void JumpToMessage(MessageSearchResult result)
        {
            if (result == null) return;

            //We need to find whenther the converstion is already opened
            if (result.ParsedMessage is TextMessage)
            {
                TextMessage tm = result.ParsedMessage as TextMessage;

                // The hit is stored in appWindowAbstractMessage before any lookup, so it is set
                // even when no conversation is found or no client is available.
                appWindowAbstractMessage = tm;
                // A match here passes isFavorite true, so the hit loads into
                // CurrentFavoriteConversationViewModel rather than CurrentConversationViewModel.
                for (int i = 0; i < FavoriteActiveConversations.Count; i++)
                {
                    if (FavoriteActiveConversations[i].Conversation.Id == result.ParentId)
                    {
                        TextConversation tconv = FavoriteActiveConversations[i].Conversation;
                        // The view model comes from TextConversationManager under the conversation
                        // id, with the found conversation passed along.
                        ConversationViewModel conversationViewModel = TextConversationManager.Instance.GetOrAddConversation(tconv.Id, tconv);
                        LoadTextJumpMessages(tm, conversationViewModel, true);
                        return;
                    }
                }
                for (int j = 0; j < ActiveConversations.Count; j++)
                {
                    if (ActiveConversations[j].Conversation.Id == tm.ParentId)
                    {
                        TextConversation idleConversation = ActiveConversations[j].Conversation;
                        ConversationViewModel conversationViewModel = TextConversationManager.Instance.GetOrAddConversation(idleConversation.Id, idleConversation);
                        LoadTextJumpMessages(tm, conversationViewModel);
                        return;
                    }
                }
                //The converstion is not opened, we need to find the conversation to open it.
                if (ChimeClientManager.Instance.TryGetChatClient(out var client))
                {
                    // Nothing open holds the hit, so the conversation is fetched by id, and the
                    // view model work is queued on the UI runner. The error callback does nothing,
                    // so a failed fetch loads nothing and shows nothing.
                    client.GetConversation(result.ParentId, conversation =>
                    {
                        UIRunner.Instance.BeginInvoke(() =>
                        {
                            ConversationViewModel viewModel = GetViewModelForConversation(conversation, true);
                            LoadTextJumpMessages(tm, viewModel);
                        });
                    }, (error, code) =>
                    {
                    });
                }
            }
            else if (result.ParsedMessage is ChatRoomMessage)
            {
                ChatRoomMessage cm = result.ParsedMessage as ChatRoomMessage;

                appWindowAbstractMessage = cm;

                // Only rooms already in ActiveRooms are matched by id. On a match the room is
                // opened through ChatRoomManager and loaded at once, without clearing its
                // messages.
                for (int i = 0; i < ActiveRooms.Count; i++)
                {
                    if (ActiveRooms[i].ChatRoom.Id == result.ParentId)
                    {
                        RoomViewModel roomViewModel = ChatRoomManager.Instance.OpenRoom(ActiveRooms[i].ChatRoom, 0, true);
                        LoadRoomJumpMessages(cm, roomViewModel);
                        return;
                    }
                }
                if (ChimeClientManager.Instance.TryGetChatClient(out var client))
                {
                    client.GetRoom(result.ParentId, localChatRoom =>
                    {
                        UIRunner.Instance.BeginInvoke(() =>
                        {
                            // A room fetched from the client gets a reset view model first: it is
                            // marked as loading, its Messages are emptied and the current search
                            // view leaves searching mode. A null view model skips the load.
                            RoomViewModel roomViewModel = ChatRoomManager.Instance.OpenRoom(localChatRoom, 0, true);
                            if (roomViewModel != null)
                            {
                                roomViewModel.IsLoadingMessage = true;
                                roomViewModel.Messages.Clear();
                                CurrentSearchViewModel.IsSearching = false;
                                LoadRoomJumpMessages(cm, roomViewModel);
                            }
                        });
                    }, (error, code) =>
                    {
                        // Room fetch failures are only logged; no dialog is shown.
                        LogManager.Instance.LogError($"Error opening room {result.ParentId}: {error}");
                    });
                }
            }
            
        }
        /// <summary>
        /// Marks the view model as a loading search result, enables history loading, makes it the
        /// current conversation, then requests messages older than one day after the hit and keeps
        /// those at or before it. For a hit created at 10:00 on day D, the request uses D+1 10:00
        /// as beforeDate, and anything newer than D 10:00 is then dropped, so the kept list ends at
        /// the hit.
        /// </summary>
        private void LoadTextJumpMessages(TextMessage textMessage, ConversationViewModel viewModel, bool isFavorite = false)
        {
            // When the guard returns, no flags are set, so there is no loading state to undo.
            if (textMessage == null || viewModel == null || string.IsNullOrEmpty(textMessage.ConversationId)) return;
            viewModel.IsSearchResult = true;
            viewModel.IsLoadingMessage = true;
            viewModel.CanExecuteLoadMessageHistory = true;
            if (isFavorite)
            {
                CurrentFavoriteConversationViewModel = viewModel;
            }
            else
            {
                CurrentConversationViewModel = viewModel;
            }

            // Without a client, the flags set above stay set, because neither callback runs.
            if (ChimeClientManager.Instance.TryGetChatClient(out var client))
            {
                client.GetMessagesForConversation(textMessage.ConversationId, results =>
                {
                    List<TextMessage> messages = results.messages.Where(m => m.CreatedAt <= textMessage.CreatedAt).ToList();
                    
                    // The jump target starts as the hit's id but becomes the id of the last kept
                    // message in the returned order. It stays the hit's id only when nothing
                    // survives the filter.
                    string curMessageId = textMessage.Id; 
                    string temp = messages.LastOrDefault()?.Id;
                    if (!string.IsNullOrEmpty(temp))  
                        curMessageId = temp;
                    IsJumping = true;
                    EventManager.Instance.Send(new MessageJumpEvent()
                    {
                        MessageId = curMessageId
                    });
                    // The completion callback clears IsLoadingMessage only when the view's last
                    // message has the jump target id. IsSearchResult is cleared every time the
                    // callback runs, because only the line below the if belongs to it.
                    UpdateMessagesInMainQueueForDisplay(viewModel, messages, () =>  
                    {
                        if(string.Equals(viewModel.Messages.LastOrDefault()?.Model.Id, curMessageId))
                        viewModel.IsLoadingMessage = false;
                        viewModel.IsSearchResult = false;
                    });
                },
                    (error, code) =>
                    {
                        // On failure the error is logged and both flags are reset through the UI
                        // runner, so the view does not stay in a loading state.
                        LogManager.Instance.LogError($"Error loading conversation details results: {error}");
                        UIRunner.Instance.BeginInvoke(() =>
                        {
                            viewModel.IsLoadingMessage = false;
                            viewModel.IsSearchResult = false;
                        });
                    }, beforeDate: textMessage.CreatedAt.AddDays(1));
            }
        }
        /// <summary>
        /// Works like LoadTextJumpMessages but for rooms, with one difference in how loading ends.
        /// The last kept message is flagged IsLast, and the flags are cleared only when
        /// UpdateMessageCollection reports a message view model whose model equals that message.
        /// With no kept messages, no jump event is sent and the callback never clears the flags.
        /// </summary>
        private void LoadRoomJumpMessages(ChatRoomMessage roomMesaage, RoomViewModel viewModel)
        {
            // Besides the message and view model, the view model must already carry a ChatRoom and
            // the message must name a RoomId.
            if (roomMesaage == null || viewModel == null || viewModel.ChatRoom == null || string.IsNullOrEmpty(roomMesaage.RoomId)) return;

            if (ChimeClientManager.Instance.TryGetChatClient(out var client))
            {
                ChatRoom chatRoom = viewModel.ChatRoom;
                // Unlike the text path, the flags and CurrentRoomViewModel are set only when a
                // client is available.
                viewModel.IsSearchResult = true;
                viewModel.IsLoadingMessage = true;
                viewModel.CanExecuteLoadMessageHistory =  true;
                CurrentRoomViewModel = viewModel;

                client.GetRoomMessages(roomMesaage.RoomId, results =>
                {
                    // The filter is the same as in the text path: the request is bounded one day
                    // past the hit, and messages newer than the hit are dropped here.
                    List<ChatRoomMessage> messages = results.messages.Where(m => m.CreatedAt <= roomMesaage.CreatedAt).ToList();
                    IsJumping = true;
                    var currentMessage = messages.LastOrDefault();
                    if (currentMessage != null) {
                        currentMessage.IsLast = true;
                        EventManager.Instance.Send(new MessageJumpEvent()
                        {
                            MessageId = currentMessage.Id
                        });
                    }

                    LogManager.Instance.LogInfo($"LoadRoomJumMessages:: update message in conv/room, queue updateMessageCollection, count = {messages.Count}");
                    viewModel.UpdateMessageCollection(messages, true, (mvm) =>
                    {
                        if(currentMessage != null && mvm != null && currentMessage.Equals(mvm.Model)){
                            viewModel.IsLoadingMessage = false;
                            viewModel.IsSearchResult = false;
                            LogManager.Instance.LogInfo($"LoadRoomJumMessages:: update message in conv/room, done updateMessageCollection, count = {messages.Count}");
                        }
                    });
                    
                }, (error, code) =>
                {
                    LogManager.Instance.LogError($"Error loading chat room message results: {error}");
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        viewModel.IsLoadingMessage = false;
                        viewModel.IsSearchResult = false;
                    });
                }, beforeDate: roomMesaage.CreatedAt.AddDays(1));
            }
        }
        /// <summary>
        /// Turns a search reply into the active search view. An empty list stops searching and
        /// shows the no-result dialog instead. The saved query becomes the collection's Name, while
        /// SearchingContent reads SearchText when the reply arrives, so it reflects the box at that
        /// moment. `from` carries the contact filter, if one was used, and nextPageToken is kept
        /// for later pages.
        /// </summary>
        private void HandleSearchResult(IList<MessageSearchResult> msg, string nextPageToken = null, string from = null)
        {
            IsSearching = false;
            if (msg.Count == 0)
            {
                ShowNoResultDialog();
                return;
            }

            MessageSearchesCollections messageCollection = new MessageSearchesCollections();
            messageCollection.Name = savedSearchingText;
            messageCollection.SearchingContent = SearchText;
            messageCollection.ProfileFilter = from;
            messageCollection.RefreshMessages(msg,nextPageToken);

            SearchViewModel viewModel = new SearchViewModel(messageCollection);
            // The collection is already filled, so the view model is built as not loading.
            viewModel.IsLoadingMessage = false;
            UIRunner.Instance.BeginInvoke(() =>
            {
                for (int i = 0; i < ActiveSearches.Count; i++)
                    ActiveSearches.RemoveAt(i);
                // The new view model is added to ActiveSearches and made the current search view
                // before the search-mode and scroll events go out.
                ActiveSearches.Add(viewModel);
                CurrentSearchViewModel = viewModel;
                // The message view switches to search mode and shows the hits from the top.
                EventManager.Instance.Send(new IsSearchingEvent());
                EventManager.Instance.Send(new ScrollToHomeEvent());
            });
            // The timestamp is taken on the calling thread right after the UI work is queued, so
            // it may come before that work has run.
            dateTime = DateTime.Now;
        }
        /// <summary>
        /// Contact or room filters chosen for the next search. ExecuteSearch reads them but never
        /// clears them.
        /// </summary>
        public List<MatchedItem> MatchedItems { get; set; }
        /// <summary>
        /// The argument can carry a MessageSearchEvent, whose SearchItem type decides the action. A
        /// Contact or ChatRoom is opened directly: the current room, search and meeting are
        /// cleared, a selection event is sent, the search text is emptied and no search runs. A
        /// RecentSearches entry puts its stored text into SearchText and the search continues. The
        /// checks compare exact types with GetType(), so subclasses match none of them.
        /// </summary>
        private void ExecuteSearch(object obj)
        {
            string fromId = null, roomId = null;
            resource_type_t sourceType = resource_type_t.message_resource_type;

            if (null != obj && obj is MessageSearchEvent)
            {
                MessageSearchEvent messageSearchEvent = obj as MessageSearchEvent;
                if (null != messageSearchEvent && null != messageSearchEvent.SearchItem)
                {
                    if (messageSearchEvent.SearchItem.GetType() == typeof(Contact))
                    {
                        Contact contact = messageSearchEvent.SearchItem as Contact;

                        CurrentRoomViewModel = null;
                        CurrentSearchViewModel = null;
                        CurrentMeeting = null;
                        EventManager.Instance.Send(new ContactSelectedEvent(contact.Profile));

                        IsSearching = false;
                        SearchText = string.Empty;
                        return;
                    }
                    else if (messageSearchEvent.SearchItem.GetType() == typeof(ChatRoom))
                    {
                        ChatRoom room = messageSearchEvent.SearchItem as ChatRoom;

                        CurrentRoomViewModel = null;
                        CurrentSearchViewModel = null;
                        CurrentMeeting = null;
                        EventManager.Instance.Send(new RoomSelectedEvent() { Room = room });

                        IsSearching = false;
                        SearchText = string.Empty;
                        return;
                    }
                    else if (messageSearchEvent.SearchItem.GetType() == typeof(RecentSearches))
                    {
                        RecentSearches recentSearche = messageSearchEvent.SearchItem as RecentSearches;
                        SearchText = recentSearche.SearchingContent;
                    }
                }
            }
            
            // Blank text with no matched items returns without touching IsSearching. Blank text
            // with matched items still runs, so a filter-only search is possible.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                if (null == MatchedItems || MatchedItems.Count == 0)
                    return;
            }
            IsSearching = true;

            if (null != MatchedItems && MatchedItems.Count > 0)
            {
                // Later items overwrite earlier ones. For [contact A, room R, contact B], fromId
                // ends as B, roomId as R, and the resource type as room.
                foreach (MatchedItem item in MatchedItems)
                {
                    if (null != item.Contact)
                        fromId = item.Contact.Id;
                    if (null != item.Room)
                    {
                        roomId = item.Room.Id;
                        sourceType = resource_type_t.room_resource_type;
                    }
                 
                }
                // A contact or room filter sends a filtered search with the trimmed text. Matched
                // items that hold neither fall back to NormalSearch.
                if (fromId != null || roomId != null)
                {
                    savedSearchingText = SearchText.Trim();
                    if (ChimeClientManager.Instance.TryGetChatClient(out var client))
                    {
                        client.Search(savedSearchingText, fromId, string.Empty, roomId, sourceType, results =>
                        {
                            HandleSearchResult(results.messages, results.next, fromId);
                        }, (error, code) =>
                        {
                            // A failed filtered search stops searching and shows the no-result
                            // dialog, but only while no connecting status is shown. NormalSearch
                            // shows the retry dialog in the same case.
                            IsSearching = false;
                            if (!ShowConnectingStatus)
                            {
                                ShowNoResultDialog();
                            }
                        });
                    }

                    fromId = null;
                    roomId = null;
                }
                else
                    NormalSearch();
            }
            else
                NormalSearch();
        }
        /// <summary>
        /// Sends an unfiltered message search for the current text. savedSearchingText keeps the
        /// text untrimmed here, whereas the filtered path stores it trimmed.
        /// </summary>
        private void NormalSearch()
        {
            MessageSearchResult searchParameter = new MessageSearchResult();
            searchParameter.SearchingContent = SearchText.Trim();
            searchParameter.SearchingPage = 0;

            savedSearchingText = SearchText;

            if (ChimeClientManager.Instance.TryGetChatClient(out var client))
            {
                UserManager.Instance.GetUser();
                // Empty strings go where the filtered search passes the contact and room ids, and
                // the resource type is always message.
                client.Search(savedSearchingText, string.Empty, string.Empty, string.Empty, resource_type_t.message_resource_type,
                results =>
                {
                    HandleSearchResult(results.messages, results.next);
                },
                (error, code) =>
                {
                    IsSearching = false;
                    if (!ShowConnectingStatus)
                    {
                        ShowSearchErrorDialog();
                    }
                });
            }
        }

        private void ShowNoResultDialog()
        {
            // A single OK button and no callback, so dismissing the dialog only closes it.
            String[] informationButtonTexts = { Resources.AppWindowViewModel_ShowNoResultDialog_OK };

            DialogHelper.Instance.ShowDialogEx(this,
                                             Resources.AppWindowViewModel_ShowNoResultDialog_No_Messages_Found,
                                             Resources.AppWindowViewModel_ShowNoResultDialog_No_Messages_Found,
                                             Resources.AppWindowViewModel_ShowNoResultDialog_No_messages_were_found_matching__ + savedSearchingText + "\".",
                                             informationButtonTexts,
                                             DialogHelper.InfoIcon,
                                             null);
        }

        private void ShowSearchErrorDialog()
        {
            
            // Resubmit is button 0 and OK is button 1. The callback reruns NormalSearch only for
            // index 0, and the rerun reads the current SearchText, which may differ from the
            // failed query.
            String[] informationButtonTexts = { Resources.AppWindowViewModel_ResubmitSearch, Resources.AppWindowViewModel_ShowNoResultDialog_OK };

            DialogHelper.Instance.ShowDialogEx(this,
                                             Resources.AppWindowViewModel_ShowSearchError,
                                             Resources.AppWindowViewModel_FailConnectMessageServer,
                                             string.Empty,
                                             informationButtonTexts,
                                             DialogHelper.ErrorIcon,
                                             (ret) =>
                                             {
                                                 if (ret == 0)
                                                 {
                                                     this.NormalSearch();
                                                 }
                                             },
                                             null,
                                             0);
        }

        #region public properties
        /// <summary>
        /// The setter acts only when the value differs from the backing field. A null value empties
        /// the existing collection. Every such set raises change notices for ActiveRooms and
        /// TotalUnreadCount and refreshes the room message count.
        /// </summary>
        public ObservableCollection<RoomViewModel> ActiveRooms
        {
            get { return _activeRooms; }
            set
            {
                if (_activeRooms != value)
                {
                    if (null == value) {
                        _activeRooms.Clear();
                    }
                    RaisePropertyChanged(() => ActiveRooms);
                    RaisePropertyChanged(() => TotalUnreadCount);
                    RefreshTotalRoomMessageCount();
                }
            }
        }

        public bool IsCurrentUserMuted
        {
            get
            {
                return _isCurrentUserMuted;
            }
            set
            {
                // This setter passes its own lock object to SetValueAndRaiseEvent, as do the video
                // and mute-others properties below.
                SetValueAndRaiseEvent(ref _isCurrentUserMuted, value, () => IsCurrentUserMuted, isCurrentUserMutedLock);
            }
        }

        public bool IsVideoAlwaysInFront
        {
            get
            {
                // The getter reads the stored user preference from UserManager, not
                // _isVideoAlwaysInFront, so the field written by the setter is not what bindings
                // read back.
                return UserManager.Instance.GetVideoAlwaysInFront();
            }
            set
            {
                SetValueAndRaiseEvent(ref _isVideoAlwaysInFront, value, () => IsVideoAlwaysInFront, isVideoAlwaysInFrontLock);
                //Set the main windows value that tell the control if it's always in front
                SetVideoAlwaysInFront(value);
            }
        }

        public bool IsMuteOthersOnAnswerChecked
        {
            get
            {
                return _isMuteOthersOnAnswerChecked;
            }
            set
            {
                SetValueAndRaiseEvent(ref _isMuteOthersOnAnswerChecked, value, () => IsMuteOthersOnAnswerChecked, isMuteOthersOnAnswerCheckedLock);
            }
        }

        public Profile.ManualAvailabilityEnum ManualAvailability
        {
            get
            {
                return _manualAvailability;
            }
            set
            {
                // Unlike the boolean properties above, no lock object is passed.
                SetValueAndRaiseEvent(ref _manualAvailability, value, () => ManualAvailability);
            }
        }

        public ICommand ManualPresenceCommand
        {
            get
            {
                // Each read builds a new command instance.
                return new DelegateCommandWithParam<string>(SetManualPresence);
            }
        }

        /// <summary>
        /// Enum.Parse throws for a name that is not an enum member, so the type string must match a
        /// member exactly, for example "Busy". Available and Busy also set CurrentUser.Availability
        /// and refresh the free/busy text. Automatic leaves the current availability as it is.
        /// Whatever the choice, it is then saved as PresenceSettings.
        /// </summary>
        private void SetManualPresence(string type)
        {
            this.ManualAvailability = (Profile.ManualAvailabilityEnum)Enum.Parse(typeof(Profile.ManualAvailabilityEnum), type);
            switch (ManualAvailability)
            {
                case Profile.ManualAvailabilityEnum.Available:
                    CurrentUser.Availability = Profile.AvailabilityEnum.Available;
                    RaisePropertyChanged(() => CurrentUser);
                    RaisePropertyChanged(() => CurrentUserFreeBusyDescription);
                    break;
                case Profile.ManualAvailabilityEnum.Busy:
                    CurrentUser.Availability = Profile.AvailabilityEnum.Busy;
                    RaisePropertyChanged(() => CurrentUser);
                    RaisePropertyChanged(() => CurrentUserFreeBusyDescription);
                    break;
                case Profile.ManualAvailabilityEnum.Automatic:
                    break;
            }

            EvmevoRepository<PresenceSettings>.Instance.Create(
                new PresenceSettings(ManualAvailability),
                ok =>
                {
                    LogManager.Instance.LogInfo($"PresenceSettings: Successfully set to: ", ok.ManualAvailability);
                },
                err =>
                {
                    LogManager.Instance.LogError("PresenceSettings: Error setting PresenceSettings..." + err.Message);
                },
                true);
        }

        public ICommand LogoutCommand { get; private set; }

        private void TriggerLogoutAppEvent()
        {
            // On a conference room computer, signing out first needs a password, entered in a
            // modal window of sign-out type. Elsewhere, LogoutHelper hands the logout event to the
            // callback, which sends it.
            if (ConfigManager.AppSettings.IsConferenceRoomComputer)
            {
                PasswordRequiredViewModel viewModel = new PasswordRequiredViewModel(PasswordRequiredTypeEnum.SignOut);
                WindowManager.Instance.ShowModalWindow(typeof(PasswordRequiredViewModel), true, viewModel, null);
            }
            else
            {
                LogoutHelper.TryLogout(logoutAppEvent => EventManager.Instance.Send(logoutAppEvent));
            }
        }

        public ICommand ShutDownCommand { get; private set; }

        private void TriggerShutDownAppEvent()
        {
            LogManager.Instance.LogInfo("Firing ShutDownEvent");
            EventManager.Instance.Send(new ShutdownAppEvent());
        }

        public ICommand LaunchHelpCommand { get; private set; }

        private void LaunchHelpWindow()
        {
            // The help URL comes from app settings, and the second argument is the text used when
            // the process fails to start.
            ProcessStartHelper.StartProcess(ConfigManager.AppSettings.HelpUrl, "Failed to launch the Chime Help url...");
        }

        public ICommand LaunchInviteCommand { get; private set; }

        /// <summary>
        /// In hybrid mode the invite UI is shown by script, and no permission check is made.
        /// Otherwise the modal invite window opens only for a user with the Contacts permission. A
        /// null user gets the permission-disabled dialog.
        /// </summary>
        private void LaunchInviteWindow()
        {
            if (UserManager.Instance.IsHybridMode)
            {
                JSInjectionHelper.EvaluateShowInviteContactScript();
                return;
            }
            var user = UserManager.Instance.GetUser();
            if (user != null && user.IsPermissionEnabled(PermissionEnum.Contacts))
            {
                WindowManager.Instance.ShowModalWindow(typeof(InviteViewModel), true, null, typeof(AppWindowViewModel));
            }
            else
            {
                RolePermissionHelper.ShowRolePermissionDisabledDialog(Resources.AppWindowViewModel_LaunchInvitetWindow_Your_administrator_has_disabled_the_ability_to_add_a_contact_);
            }
        }

        public ICommand LaunchMuteAllOthersCommand { get; private set; }

        private void LaunchMuteAllOthers()
        {
            // Mute-all is sent on the call of the meeting held by RosterViewModel.
            RosterViewModel.CurrentMeeting.Call.SendMuteAll();
        }

        public ICommand LaunchAboutCommand { get; private set; }

        private void LaunchAboutWindow()
        {
            // In hybrid mode the about view is shown by script, with the app version passed in.
            // Otherwise a modal About window opens.
            if (UserManager.Instance.IsHybridMode)
            {
                JSInjectionHelper.EvaluateShowAboutAppScript(SystemHelper.AppVersion);
                return;
            }
            WindowManager.Instance.ShowModalWindow(typeof(AboutViewModel), true, null, typeof(AppWindowViewModel));
        }

        public ICommand LaunchFeedbackCommand { get; private set; }

        public ICommand LaunchSendLogsCommand { get; private set; }

        public ICommand LaunchNetworkDiagnosticCommand { get; private set; }

        /// <summary>
        /// Feedback and log windows open with ShowWindow, not ShowModalWindow as About and Invite
        /// do, and are owned by the app window.
        /// </summary>
        private void LaunchFeedbackWindow()
        {
            WindowManager.Instance.ShowWindow(typeof(FeedbackViewModel), ownerType: typeof(AppWindowViewModel));
        }

        private void LaunchSendLogsWindow()
        {
            WindowManager.Instance.ShowWindow(typeof(DiagnosticLogsViewModel), ownerType: typeof(AppWindowViewModel));
        }

        private void LaunchNetworkDiagnosticWindow()
        {
            NetworkDiagnosticHelper.ShowNetworkDiagnosticDialog();
        }

        public ICommand LaunchSettingsCommand { get; private set; }

        public ICommand CutCommand { get; private set; }

        private void Cut()
        {
            // Cut, Copy and Paste are forwarded as default browser commands to the hosted browser.
            JSInjectionHelper.DefaultBrowserCommand(BrowserCommand.Cut);
        }

        public ICommand CopyCommand { get; private set; }

        private void Copy()
        {
            JSInjectionHelper.DefaultBrowserCommand(BrowserCommand.Copy);
        }

        public ICommand PasteCommand { get; private set; }

        private void Paste()
        {
            JSInjectionHelper.DefaultBrowserCommand(BrowserCommand.Paste);
            // After pasting, focus goes back to the hosted browser by its id.
            JSInjectionHelper.FocusBrowser(this.HostedBrowserID);
        }

        /// <summary>
        /// Removes each archived call whose id matches no call in JoinableMeetings. For an archive
        /// {A, B} and joinable meetings {A}, B is removed and the archive is saved once. Save runs
        /// only when something was removed.
        /// </summary>
        private void CleanUpArchive()
        {
            // Remove any calls in the archive that don't have a corresponding joinable meeting
            var removed = false;

            // Copying to an array lets Remove run inside the loop without changing the sequence
            // being walked.
            var archive = ArchivedCallManager.Instance.ArchivedCalls.Values.ToArray();
            for (int i = 0; i < archive.Length; i++)
            {
                var archivedCall = archive[i];
                var stillPresent = JoinableMeetings.FirstOrDefault(m => m.Call.Id == archivedCall.CallId) != null;
                if (!stillPresent)
                {
                    ArchivedCallManager.Instance.Remove(archivedCall.CallId);
                    removed = true;
                }
            }

            if (removed)
            {
                ArchivedCallManager.Instance.Save();
            }
        }

        private void LoadMeetingData()
        {
            // JoinableMeetings is replaced before CleanUpArchive runs, because the cleanup
            // compares the archive against that list. The `as Meeting` cast turns items of any
            // other type into null entries.
            meetingDataContext.GetJoinableMeetings(meetings =>
            {
                LogManager.Instance.LogInfo($"AppWindowViewModel:GetData() Found ", meetings.Count, " Joinable Meetings");
                this.JoinableMeetings = meetings
                    .Select(e => e as Meeting)
                    .ToList();
                if (joinableMeetings.Count == 0)
                {
                    // The coach-mark flag is loaded from the user's setting only when there are no
                    // joinable meetings.
                    NeedShowCoachMarks = UserManager.Instance.GetShowCoachMarks();
                }

                CleanUpArchive();

                // Ring the meetings that are noisy
                foreach (var m in JoinableMeetings)
                {
                    if (m.IsNoisy)
                    {
                        // Only noisy meetings load their call, and ShouldRing decides whether a
                        // JoinedCallEvent with Clicked false is sent. Call load errors are
                        // ignored.
                        m.Call.Load(call =>
                        {
                            if (ShouldRing(call))
                            {
                                EventManager.Instance.Send(new JoinedCallEvent()
                                {
                                    Meeting = m,
                                    Clicked = false
                                });
                            }
                        },
                        err =>
                        {
                        });
                    }
                }
            }, err =>
            {
                // A failed fetch is logged at info level and leaves JoinableMeetings and the
                // archive unchanged.
                LogManager.Instance.LogInfo("AppWindowViewModel:GetData(). Encountered an error while fetching joinable meetings.");
            });
        }
        #endregion
        /// <summary>
        /// Rings an invited call the first time it is seen, or when the user's running-late count
        /// has grown since the last check. For example, an archived count of 1 and a current count
        /// of 2 rings, then 2 is stored, so the next check does not ring. The archive is updated
        /// whenever the user is a participant, even when the user is not invited.
        /// </summary>
        private bool ShouldRing(Call call)
        {
            bool shouldRing = false;
            ArchivedCall archivedCall = ArchivedCallManager.Instance.Get(call.Id);

            // The user's participation is matched by comparing each profile with the current user.
            // With no match, the method returns false before the archive is read for updates or
            // written.
            var callParticipation = call.Participations.FirstOrDefault(p => p.Profile.Equals(UserManager.Instance.GetUser()));
            if (callParticipation == null) return false;
            if (callParticipation.IsInvited)
            {
                if (archivedCall == null)
                {
                    // This is the first time seeing this invited call. Recommend ringing.
                    shouldRing = true;
                }
                else if (callParticipation.RunningLateActions.Count > archivedCall.RunningLateCount)
                {
                    // They have run late since last time we saw them. Recommend ringing.
                    shouldRing = true;
                }
            }

            // Save the archived call
            if (archivedCall == null)
            {
                archivedCall = new ArchivedCall();
                archivedCall.CallId = call.Id;
            }
            // The running-late count is stored whether or not the user is invited, so the next
            // check compares against the latest count.
            archivedCall.RunningLateCount = callParticipation.RunningLateActions.Count;
            // Removing before adding replaces the entry for this id, whether or not one existed.
            ArchivedCallManager.Instance.Remove(archivedCall.CallId);
            ArchivedCallManager.Instance.Add(archivedCall.CallId, archivedCall);
            // The archive is saved after every check, unlike CleanUpArchive, which saves once per
            // pass.
            ArchivedCallManager.Instance.Save();

            return shouldRing;
        }
    }
}
