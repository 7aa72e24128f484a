/*
 * Keeps the app window's tab lists (recent conversations, favorite conversations, rooms and
 * searches) and the current selection in step with the chat client, the conversation and room
 * managers, and the user's actions. List-change events are checked first and then applied through
 * UIRunner: an Added item is inserted at its reported position or appended, an Updated item is
 * moved or refreshed in place, and a Removed item goes through the matching close path. The drag
 * commands send the new index of a dropped item to the chat client. Each close path removes a tab
 * and then picks the next thing to show. Starting a conversation reuses an open tab when one
 * matches and otherwise asks TextConversationManager for a new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RenveDex.Chat;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Events;

namespace RenveDex.ViewModels
{
    public partial class AppWindowViewModel : BaseViewModel, IDisposable
    {
        [Obsolete("Use the conv manager to mark a conv as favorite")]
        private void AddConversationToFavorite(ConversationViewModel viewModel)
        {
            // The chat client is only present when TryGetChatClient succeeds; without one, the
            // request is dropped without logging anything.
            IChatClient chatClient;
            if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
            {
                string convId = viewModel.Conversation.Id;
                LogManager.Instance.LogInfo("Marking conversation ", convId, " as favorite...");

                // The calls are chained: the favorite position is queried only after the mark
                // succeeds, and that position is only logged and not stored anywhere.
                chatClient.MarkConversationFavorite(
                    convId,
                    () => {
                        LogManager.Instance.LogInfo("Successfully set conversation ", convId, " as favorite, getting new position...");

                        chatClient.GetPositionInFavorites(
                            convId,
                            (uint position) => {
                                LogManager.Instance.LogInfo("Conversation ", convId, " new position: ", position);
                            },
                            (string error, int code) => {
                                LogManager.Instance.LogError("Error getting position for conversation {0}. {1}", convId, error);
                            });
                    },
                    (error, code) => LogManager.Instance.LogError("Failed to mark conversation {0} as favorite. {1}", convId, error));
            }
        }

        [Obsolete("Use the conv manager instead")]
        private void FetchOpenConversations(Action<IList<TextConversation>> finished = null)
        {
            // A null CurrentUser does not block the fetch; only a user known to lack the Messaging
            // permission returns early.
            if (CurrentUser != null && !CurrentUser.IsPermissionEnabled(PermissionEnum.Messaging))
            {
                return;
            }

            LogManager.Instance.LogInfo("Loading and opening Recent conversations...");
            IChatClient chatClient;
            if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
            {
                // Each recent conversation is opened on the chat client first, so live messages
                // start arriving; only after that is the view model work queued to the UI.
                chatClient.GetRecentConversations(activeConversationList =>
                {
                    //open all the conversations so we get real-time messages
                    foreach (var conv in activeConversationList)
                    {
                        chatClient.OpenConversation(conv.Id);
                    }

                    // GetViewModelForConversation adds each conversation to ActiveConversations
                    // unless it is already a favorite, and finished runs after all of them on the
                    // UI side.
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        foreach (TextConversation conv in activeConversationList)
                        {
                            GetViewModelForConversation(conv);
                        }

                        if (finished != null)
                        {
                            finished(activeConversationList);
                        }
                    });
                    // This is logged once the UI work has been queued, which can be before that
                    // work has actually run.
                    LogManager.Instance.LogInfo("Successfully loaded Recent conversations.");
                }, (error, code) =>
                {
                    LogManager.Instance.LogError(string.Format("Error loading open conversation tabs.... {0}", error));
                });
            }
        }

        [Obsolete("Use the conv manager instead")]
        private void FetchFavoriteConversations(Action<IList<TextConversation>> finished = null)
        {
            IChatClient chatClient;
            if (CurrentUser != null && !CurrentUser.IsPermissionEnabled(PermissionEnum.Messaging))
            { return; }

            if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
            {
                LogManager.Instance.LogInfo("Loading Favorite conversations...");
                chatClient.GetFavoriteConversations(favoriteConversationList =>
                {
                    // A null list ends the callback before anything is queued, so finished is
                    // never called in that case.
                    if (favoriteConversationList == null)
                        return;

                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        // The list is walked from last to first and each new favorite is appended,
                        // so newly added favorites end up in reverse of the server order; for a
                        // list of A, B, C they are appended as C, B, A.
                        for (int index = favoriteConversationList.Count-1; index >= 0; index--)
                        {
                            TextConversation favConv = favoriteConversationList[index];

                            bool isNewAdded;
                            // isNewAdded is false when the manager already held a view model for
                            // this id, so that view model may still be sitting in the recent list.
                            var newVM = TextConversationManager.Instance.GetOrAddConversation(favConv.Id, favConv, out isNewAdded);
                          
                            if (!FavoriteActiveConversations.Contains(newVM))
                            {
                                newVM.Conversation = favoriteConversationList[index];
                                // IsClickMenuToExecuteCommand is true only while
                                // IsFavoriteConversation is being set, and is reset straight
                                // after.
                                newVM.IsClickMenuToExecuteCommand = true;
                                newVM.IsFavoriteConversation = true;
                                newVM.IsClickMenuToExecuteCommand = false;

                                FavoriteActiveConversations.Add(newVM);
                                chatClient.OpenConversation(favoriteConversationList[index].Id);

                                // A conversation that was already known may also be open in the
                                // recent list. It is taken out of there so it appears only under
                                // favorites, and if it was the selected recent conversation it
                                // becomes the selected favorite instead.
                                if (!isNewAdded)
                                {
                                    var selected = CurrentConversationViewModel == newVM;
                                    if (ActiveConversations.Remove(newVM))
                                    {
                                        LogManager.Instance.LogInfo("Conversation ", newVM.Conversation.Id,
                                            " has been removed from recent messages because it is a favorite conversation");
                                        if (selected)
                                        {
                                            CurrentFavoriteConversationViewModel = newVM;
                                        }
                                    }
                                }
                            }
                        }

                        if (finished != null)
                        {
                            finished(favoriteConversationList);
                        }

                        LogManager.Instance.LogInfo("Successfully loaded Favorite conversations; count: ", favoriteConversationList.Count);
                    });
                }, (error, code) =>
                {
                    LogManager.Instance.LogError(string.Format("Error loading favorite tabs.... {0}", error));
                });
            }
        }
        public ICommand CreateMessageCommand
        {
            get
            {
                // Each read of the property builds a new command instance.
                return new DelegateCommand(CreateMessage);
            }
        }
        private void CreateMessage()
        {
            // the following trick is to work-around an issue with CefSharp ExecuteScript and
            // JavaScript settings.  When the script is executed, it doesn't show the "Create Message"
            // window (at least not on Windows 10 using CefSharp 65.0.0)
            if (UserManager.Instance.IsHybridMode)
            {
                // 2018/03/26: Workaround to fix throttling issue when showing the "Create Conversation" window
                JSInjectionHelper.EvaluateShowCreateConversationScript();
            }
            else
            {
                // A group chat that still has no valid name is treated as an unfinished draft and
                // reused, so repeated clicks don't stack several blank conversations in the list.
                ConversationViewModel emptyConversationViewModel = _activeConversations.FirstOrDefault(c => c.Conversation.IsGroupChat && !c.HasValidName);
                if (emptyConversationViewModel == null)
                {
                    emptyConversationViewModel = new ConversationViewModel(new TextConversation());
                    //add new conversation as the first in the listbox
                    _activeConversations.Insert(0, emptyConversationViewModel);
                }
                // Selecting the conversation happens for both the reused draft and the newly
                // inserted one.
                SetCurrentConversation(emptyConversationViewModel);
            }
        }

        public ICommand LoadManualPresenceCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The settings are loaded with the session id. On success only
                    // ManualAvailability is updated; on failure the error is logged and shown
                    // through ShowGeneralError(false).
                    EvmevoRepository<PresenceSettings>.Instance.Get(new PresenceSettings(), null, (PresenceSettings presenceSettings) =>
                    {
                        LogManager.Instance.LogInfo($"AppWindowViewModel: Successfully loaded presence_settings");
                        ManualAvailability = presenceSettings.ManualAvailabilityEnum;
                    }, (IEvmevoRepositoryError err) =>
                    {
                        LogManager.Instance.LogError("Error loading presence_settings..." + err.Message);
                        err.ShowGeneralError(false);
                    },
                    useSessionID: true);

                });
            }
        }

        public ICommand JoinCallCommand
        {
            get
            {
                return new DelegateCommandWithParam<MouseButtonEventArgs>(JoinCall);
            }
        }
        private void JoinCall(MouseButtonEventArgs args)
        {
            // The meeting comes from the DataContext of the clicked element. If that is not a
            // Meeting, nothing happens and the mouse event is left unhandled.
            var meetingVM = ((FrameworkElement)args.Source).DataContext as Meeting;
            if (meetingVM != null)
            {
                var joinedEvent = new JoinedCallEvent { Meeting = meetingVM };
                HandleJoinedCallEvent(joinedEvent);
                // Marking the routed event as handled stops it from travelling further up the
                // element tree after the call is joined.
                args.Handled = true;
            }
        }

        [Obsolete("Try using the Conv manager to start and sync active convs where possible")]
        private ConversationViewModel GetViewModelForConversation(TextConversation selectedConversation, bool needPopToTop = false)
        {
            // A null conversation is the only case that returns null, and RefreshConversationList
            // relies on that to tell the two outcomes apart.
            if (selectedConversation == null)
            {
                return null;
            }

            var conversationId = selectedConversation.Id;

            // The manager hands back one view model per conversation id, so the IndexOf and
            // Contains checks below compare against the same instance that the lists hold.
            var conversationViewModel = TextConversationManager.Instance.GetOrAddConversation(conversationId, selectedConversation);

            UIRunner.Instance.Invoke(() =>
            {
                // A conversation that is already a favorite is never added to or moved in the
                // recent list.
                if ((FavoriteActiveConversations.Contains(conversationViewModel)))
                {
                    // Do nothing on Active Conversation changed when it is in favorite List
                    return;
                }
                int removeIdx = ActiveConversations.IndexOf(conversationViewModel);
                // index is the slot just after the last conversation flagged IsNew. If none is
                // new, LastOrDefault gives null, IndexOf returns -1, and index becomes 0. For the
                // list newA, newB, C, D the slot is 2.
                int index = ActiveConversations.IndexOf(ActiveConversations.LastOrDefault(x => x.Conversation.IsNew)) + 1;
                if (removeIdx == -1)
                {
                    if (needPopToTop)
                    {
                        // needPopToTop places a conversation that is not yet listed right after
                        // the new ones; without it, the conversation is appended at the end.
                        ActiveConversations.Insert(index, conversationViewModel);
                    }
                    else
                    {
                        ActiveConversations.Add(conversationViewModel);
                    }
                }
                else if ((removeIdx != -1 && removeIdx != index) && needPopToTop
                    && removeIdx < ActiveConversations.Count && index < ActiveConversations.Count)
                {
                    // Pop the conversation to the top
                    ActiveConversations.Move(removeIdx, index);
                }
            });

            return conversationViewModel;
        }

        public ICommand WindowActivatedCommand
        {
            // The window and close commands have private setters, so they can only be assigned
            // inside this class.
            get;
            private set;
        }

        public ICommand WindowDeactivatedCommand
        {
            get;
            private set;
        }

        public ICommand WindowStateChangedCommand
        {
            get;
            private set;
        }

        public ICommand CloseConversationCommand
        {
            get;
            private set;
        }

        public ICommand CloseRoomCommand
        {
            get;
            private set;
        }

        public ICommand CloseSearchCommand
        {
            get;
            private set;
        }

        public ICommand RoomDraggedCommand
        {
            get
            {
                return new DelegateCommandWithParam<int>((changedPosition) =>
                {
                    // changedPosition is the index where the room now sits after the drag.
                    // Out-of-range values are dropped before the chat client is touched.
                    if (changedPosition < 0 || changedPosition >= _activeRooms.Count)
                    {
                        return;
                    }
                    IChatClient chatClient;
                    if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
                    {
                        var roomVM = _activeRooms.ElementAt(changedPosition);
                        string roomId = roomVM.ChatRoom == null ? null : roomVM.ChatRoom.Id;
                        if (string.IsNullOrEmpty(roomId))
                        {
                            return;
                        }
                        // The room at that index sends its new index as the position. Rooms
                        // without an id are skipped, and a failure is only logged, so the local
                        // order stays as it is.
                        chatClient.SetVisibleRoomPosition(roomId, (uint)changedPosition, () =>
                        {
                            LogManager.Instance.LogInfo(string.Format("Successfully updated Room {0} to position {1}.", roomId,
                            changedPosition));
                        }, (error, code) =>
                        {
                            LogManager.Instance.LogError(string.Format("Room {0}: Failed to update the position... {1}", roomId, error));
                        });
                    }
                }, null);
            }
        }

        public ICommand ConversationDraggedCommand
        {
            get
            {
                return new DelegateCommandWithParam<int>((changedPosition) =>
                {
                    // This works the same way as room dragging, but it reads from the favorites
                    // list and sends the position through SetPositionInFavorites.
                    if (changedPosition < 0 || changedPosition >= _favoriteActiveConversations.Count)
                    {
                        return;
                    }
                    IChatClient chatClient;
                    if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
                    {
                        var conversationVM = _favoriteActiveConversations.ElementAt(changedPosition);
                        string convId = conversationVM.Conversation == null ? null : conversationVM.Conversation.Id;
                        if (string.IsNullOrEmpty(convId))
                        {
                            return;
                        }
                        chatClient.SetPositionInFavorites(convId, (uint)changedPosition, () =>
                        {
                            LogManager.Instance.LogInfo(string.Format("Successfully updated favorite conversation (Id: {0}) position to {1}.", convId,
                            changedPosition));
                        }, (error, code) =>
                        {
                            LogManager.Instance.LogError(string.Format("Failed to update favorite conversation {0} position. {1}", convId, error));
                        });
                    }
                }, null);
            }
        }

        private void OnRecentListPositionChanged()
        {
            if (_activeConversations == null)
            {
                return;
            }

            // Each view model's Position is rewritten to its current index, so after a move to A,
            // C, B their positions read 0, 1, 2.
            for (var index = 0; index < _activeConversations.Count; index++)
            {
                var vm = _activeConversations[index];
                vm.Position = index;
            }
        }

        private void OnRoomListChanged(RoomListChangedEvent listEvent)
        {
            // Events with no action, no room, no room model or a negative position are ignored
            // before anything is queued to the UI.
            if (listEvent.Action == RoomListChangedEvent.ChangeAction.None ||
                listEvent.RoomVM == null ||
                listEvent.RoomVM.ChatRoom == null ||
                listEvent.Position < 0)
            {
                return;
            }

            UIRunner.Instance.BeginInvoke(() =>
            {
                switch (listEvent.Action)
                {
                    case RoomListChangedEvent.ChangeAction.Added:
                        // A position past the end appends instead of failing: with three rooms,
                        // position 5 ends up at index 3.
                        if (listEvent.Position < _activeRooms.Count)
                        {
                            _activeRooms.Insert(listEvent.Position, listEvent.RoomVM);
                        }
                        else
                        {
                            _activeRooms.Add(listEvent.RoomVM);
                        }
                        break;
                    case RoomListChangedEvent.ChangeAction.Updated:
                        UpdateExistingRoom(listEvent.RoomVM, listEvent.Position);
                        break;
                    case RoomListChangedEvent.ChangeAction.Removed:
                        // OnCloseRoomTab queues its own UI work, so the removal runs after this
                        // dispatched action has finished.
                        OnCloseRoomTab(listEvent.RoomVM);
                        break;
                }

                // This check runs after every action, including Removed, and makes the event's
                // room the current room whenever that room reports itself as selected.
                if (listEvent.RoomVM.IsSelected)
                {
                    CurrentRoomViewModel = listEvent.RoomVM;
                }

                LogManager.Instance.LogInfo("OnRoomListChanged:: room id = ", listEvent.RoomVM.ChatRoom.Id, " action = ", listEvent.Action);
            });
        }

        private void UpdateExistingRoom(RoomViewModel roomVM, int position)
        {
            if (roomVM == null || _activeRooms == null || position < 0 || roomVM.ChatRoom == null)
            {
                return;
            }

            // Unlike the conversation version, an out-of-range update is logged and dropped
            // instead of appended.
            if (position >= _activeRooms.Count)
            {
                LogManager.Instance.LogWarning("Can't update room to position ", position, "; current list count: ", _activeRooms.Count);
                return;
            }

            bool isSelected = false;
            var roomModel = roomVM.ChatRoom;
            var existing = _activeRooms.ElementAt(position);
            // When the id at the target slot matches, the list is left as it is and only the room
            // data is refreshed through ChatRoomManager, so the listed view model instance stays
            // in place.
            if (existing.ChatRoom.Id == roomModel.Id)
            {
                // If its the same position, live-reload the associated data so we don't mess up the UI
                isSelected = existing.IsSelected;
                ChatRoomManager.Instance.UpdateRoom(roomModel);
            }
            else
            {
                // In case the room is being added at a position before its original position,
                // we need to remove it from the current position first and then add it at new position
                existing = _activeRooms.FirstOrDefault(c => c.ChatRoom.Id == roomModel.Id);
                if (existing != null)
                {
                    isSelected = existing.IsSelected;
                    _activeRooms.Remove(existing);
                }

                // In case the conversation was added to a position previously occupied by another conv,
                // the existing conv(if any) will automatically be pushed towards the end
                _activeRooms.Insert(position, roomVM);
            }

            // Selection carries over only when the replaced entry was selected; it is read from
            // the listed instance, not from roomVM.
            if (isSelected)
            {
                CurrentRoomViewModel = roomVM;
            }
        }

        private void OnConversationListChanged(ConversationListChangedEvent listEvent)
        {
            if (listEvent.Action == ConversationListChangedEvent.ChangeAction.None ||
                listEvent.ConversationVM == null ||
                listEvent.ConversationVM.Conversation == null ||
                listEvent.Position < 0)
            {
                return;
            }

            var conversationModel = listEvent.ConversationVM.Conversation;

            UIRunner.Instance.BeginInvoke(() =>
            {
                switch (listEvent.Action)
                {
                    case ConversationListChangedEvent.ChangeAction.Added:
                        // For additions, the model's IsFavorite flag decides the list. A position
                        // past the end appends, in the same way as for rooms.
                        var vms = conversationModel.IsFavorite ? _favoriteActiveConversations : _activeConversations;
                        if (listEvent.Position < vms.Count)
                        {
                            LogManager.Instance.LogInfo($"conv list changed: conv id = {conversationModel.Id}, pos = {listEvent.Position}, count = {vms.Count}, isFav = {conversationModel.IsFavorite}, action = insert");
                            vms.Insert(listEvent.Position, listEvent.ConversationVM);
                        }
                        else
                        {
                            LogManager.Instance.LogInfo($"conv list changed: conv id = {conversationModel.Id}, pos = {listEvent.Position}, count = {vms.Count}, isFav = {conversationModel.IsFavorite}, action = add");
                            vms.Add(listEvent.ConversationVM);
                        }
                        break;
                    case ConversationListChangedEvent.ChangeAction.Updated:
                        // An update can move a conversation between the two lists. It is first
                        // removed from the list it should no longer be in, and then placed in the
                        // list that its IsFavorite flag selects.
                        if (conversationModel.IsFavorite)
                        {
                            bool isSelected = false;
                            bool isAffected = false;
                            // In case the conversation was moved to a different list, remove it from old one if exists
                            var existingVM = _activeConversations.FirstOrDefault(c => c.Conversation.Id == conversationModel.Id);
                            if (existingVM != null)
                            {
                                isSelected = existingVM.IsSelected;
                                _activeConversations.Remove(existingVM);
                            }

                            // Update in the correct position
                            UpdateExistingConversation(listEvent.ConversationVM, listEvent.Position, _favoriteActiveConversations, out isAffected);

                            // The conversation becomes the current favorite if it was selected in
                            // the recent list it left or in the favorites slot it replaced.
                            if (isSelected || isAffected)
                            {
                                CurrentFavoriteConversationViewModel = listEvent.ConversationVM;
                            }
                        }
                        else
                        {
                            bool isSelected = false;
                            bool isAffected = false;

                            // In case the conversation was moved to a different list, remove it from old one if exists
                            var existingVM = _favoriteActiveConversations.FirstOrDefault(c => c.Conversation.Id == conversationModel.Id);
                            if (existingVM != null)
                            {
                                isSelected = existingVM.IsSelected;
                                _favoriteActiveConversations.Remove(existingVM);
                            }

                            // Update in the correct position
                            UpdateExistingConversation(listEvent.ConversationVM, listEvent.Position, _activeConversations, out isAffected);

                            // This mirrors the favorite branch: selection carries over from either
                            // the favorites list it left or the recent slot it replaced.
                            if (isSelected || isAffected)
                            {
                                CurrentConversationViewModel = listEvent.ConversationVM;
                            }
                        }
                        break;
                    case ConversationListChangedEvent.ChangeAction.Removed:
                        var conv = listEvent.ConversationVM;
                        LogManager.Instance.LogInfo($"conv list changed: conv id = {conversationModel.Id}, pos = {listEvent.Position}, isFav = {conversationModel.IsFavorite}, action = remove");
                        // Removal uses the view model's own IsFavoriteConversation flag, not the
                        // model's IsFavorite, to choose which list to close from.
                        CloseConversation(conv, conv.IsFavoriteConversation);
                        break;
                }
            });
        }

        private void UpdateExistingConversation(ConversationViewModel conversationVM, int position, ObservableCollection<ConversationViewModel> vmCollection, out bool isSelected)
        {
            // The out flag is set before any early return, so callers always get false for
            // rejected or appended input.
            isSelected = false;
            if (conversationVM == null || vmCollection == null || position < 0 || conversationVM.Conversation == null)
            {
                return;
            }

            var conversationModel = conversationVM.Conversation;
            // An update past the end of the list is treated as an append and leaves the selection
            // flag false.
            if (position >= vmCollection.Count)
            {
                LogManager.Instance.LogInfo($"conv list changed: conv id = {conversationModel.Id}, pos = {position}, count = {vmCollection.Count}, isFav = {conversationModel.IsFavorite}, action = update but add");
                vmCollection.Add(conversationVM);
                return;
            }

            var existing = vmCollection.ElementAt(position);
            // When the same id is already in the slot, only the data is refreshed through
            // TextConversationManager, so the listed tab and its scroll state stay in place.
            if (existing.Conversation.Id == conversationModel.Id)
            {
                // If its the same position, live-reload the associated data so we don't mess up the UI
                isSelected = existing.IsSelected;
                TextConversationManager.Instance.UpdateConversation(conversationModel);
                LogManager.Instance.LogInfo($"conv list changed: conv id = {conversationModel.Id}, pos = {position}, count = {vmCollection.Count}, isFav = {conversationModel.IsFavorite}, action = update only");
            }
            else
            {
                // In case the conversation was added at a position before its original position,
                // we need to remove it from the current position first and then add it at new position
                existing = vmCollection.FirstOrDefault(c => c.Conversation.Id == conversationModel.Id);

                if (existing != null)
                {
                    isSelected = existing.IsSelected;
                    vmCollection.Remove(existing);
                }

                // In case the conversation was added to a position previously occupied by another conv,
                // the existing conv(if any) will automatically be pushed towards the end
                LogManager.Instance.LogInfo($"conv list changed: conv id = {conversationModel.Id}, pos = {position}, count = {vmCollection.Count}, isFav = {conversationModel.IsFavorite}, action = {(existing == null ? "update but remove then insert" : "update but insert")}");
                // position was below the count before the removal, so it still fits after it and
                // Insert does not go out of range.
                vmCollection.Insert(position, conversationVM);
            }
        }
        private void OnCloseConversation(ConversationViewModel conversationViewModel)
        {
            // Favorites are only closed as tabs. A recent conversation is also hidden in
            // TextConversationManager after its tab is removed.
            bool needSwitchToFavConv = conversationViewModel.IsFavoriteConversation;
            CloseConversation(conversationViewModel, needSwitchToFavConv);
            if (!needSwitchToFavConv)
            {
                TextConversationManager.Instance.HideActiveConversation(conversationViewModel.Conversation);
            }
        }
        private void CloseConversation(
            ConversationViewModel conversationViewModel, 
            bool isFavorite, 
            ConversationViewModel nextConversation = null)
        {
            if(conversationViewModel != null)
            {
                // The draft text and attachment are cleared before the list lookup, so they are
                // cleared even when the view model is not in the chosen list.
                conversationViewModel.AttachFilePath = null;
                conversationViewModel.ChatInput = string.Empty;
                int iRemoveIdx = isFavorite ? FavoriteActiveConversations.IndexOf(conversationViewModel) :ActiveConversations.IndexOf(conversationViewModel);
                if (iRemoveIdx != -1)
                {
                    // Typing is stopped only for a conversation that was actually listed and is
                    // about to be removed.
                    conversationViewModel.StopTyping();
                    if (isFavorite)
                    {
                        FavoriteActiveConversations.RemoveAt(iRemoveIdx);
                    }
                    else
                    {
                        ActiveConversations.RemoveAt(iRemoveIdx);
                    }

                    if (nextConversation == null)
                    {
                        // SHOW the next one
                        if (CurrentFavoriteConversationViewModel == null && CurrentConversationViewModel == null && CurrentRoomViewModel == null)
                        {
                            if (isFavorite)
                            {
                                // The item that slid into the removed index is chosen, else the
                                // last one. For A, B, C, closing B picks C, and closing C picks B.
                                // An empty list shows the home view.
                                CurrentFavoriteConversationViewModel = iRemoveIdx < FavoriteActiveConversations.Count ? FavoriteActiveConversations[iRemoveIdx] : FavoriteActiveConversations.LastOrDefault();
                                if (CurrentFavoriteConversationViewModel == null)
                                {
                                    NeedShowHome = true;
                                }
                            }
                            else
                            {
                                CurrentConversationViewModel = iRemoveIdx < ActiveConversations.Count ? ActiveConversations[iRemoveIdx] : ActiveConversations.LastOrDefault();
                                if (CurrentConversationViewModel == null)
                                {
                                    NeedShowHome = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // An explicit next conversation skips the automatic pick and is selected
                        // in its own list.
                        SetCurrentConversation(nextConversation, nextConversation.IsFavoriteConversation);
                    }
                    conversationViewModel = null;
                    // The unread total is raised again because a closed tab no longer counts
                    // toward it.
                    RaisePropertyChanged(()=>TotalUnreadCount);
                }
            }
        }

        private void OnCloseSearch(SearchViewModel searchViewModel)
        {
            if(searchViewModel != null)
            {
                // The lock covers the lookup, dispose, removal and next pick together, so any
                // other code that locks ActiveSearches can't change the list in between.
                lock (ActiveSearches)
                {
                    int iRemoveIdx = ActiveSearches.IndexOf(searchViewModel);
                    if (iRemoveIdx != -1)
                    {
                        // The search is disposed before it is removed from the list.
                        searchViewModel.Dispose();
                        ActiveSearches.RemoveAt(iRemoveIdx);
                        //show the next one
                        if (CurrentRoomViewModel == null && CurrentConversationViewModel == null && CurrentSearchViewModel == null)
                        {
                            CurrentSearchViewModel = iRemoveIdx < ActiveSearches.Count ? ActiveSearches[iRemoveIdx] : ActiveSearches.LastOrDefault();

                            if (CurrentSearchViewModel == null)
                            {
                                if (ActiveRooms != null && ActiveRooms.Count > 0)
                                {
                                    CurrentRoomViewModel = ActiveRooms[0];
                                }
                                else if (ActiveConversations != null && ActiveConversations.Count > 0)
                                {
                                    CurrentConversationViewModel = ActiveConversations[0];
                                }
                                else
                                {
                                    NeedShowHome = true;
                                }
                            }
                        }
                        searchViewModel = null;
                    }
                }
            }
        }
        private void OnCloseRoom(RoomViewModel roomViewModel)
        {
            if (roomViewModel == null)
            {
                return;
            }

            // This method does not touch ActiveRooms. The tab is removed in OnCloseRoomTab, which
            // OnRoomListChanged calls for a Removed event.
            ChatRoomManager.Instance.DeleteActiveRoom(roomViewModel.ChatRoom);
        }
        private void OnCloseRoomTab(RoomViewModel roomViewModel)
        {
            if (roomViewModel == null)
            {
                return;
            }

            UIRunner.Instance.BeginInvoke(() =>
            {
                roomViewModel.AttachFilePath = null;

                lock (ActiveRooms)
                {
                    int iRemoveIdx = ActiveRooms.IndexOf(roomViewModel);

                    if (iRemoveIdx != -1)
                    {
                        var room = roomViewModel.ChatRoom;
                        // A meeting room's message-all flags are reset on both the model and the
                        // view model, so they are not still set if the room is opened again.
                        if (room != null && room.IsMeetingRoom)
                        {
                            if (room.IsMessageAllClicked)
                            {
                                room.IsMessageAllClicked = false;
                            }
                            // Reset meeting room message all flag
                            roomViewModel.IsMessageAllMeetingRoom = false;
                        }

                        // A room that is the roster's current meeting room is removed from the
                        // tabs but not disposed.
                        if (RosterViewModel.CurrentMeetingRoom == null || !RosterViewModel.CurrentMeetingRoom.Equals(roomViewModel))
                        {
                            roomViewModel.Dispose(); //it will release the cefsharp browser. it should be OK not to dispose the meeting room
                        }

                        ActiveRooms.RemoveAt(iRemoveIdx);
                        //show the next one
                        if (CurrentRoomViewModel == null && CurrentConversationViewModel == null)
                        {
                            // As with conversations, the room that slid into the removed index is
                            // chosen, else the last room, else the home view; this happens only
                            // when no room or conversation is current.
                            CurrentRoomViewModel = iRemoveIdx < ActiveRooms.Count ? ActiveRooms[iRemoveIdx] : ActiveRooms.LastOrDefault();
                            if (CurrentRoomViewModel == null)
                            {
                                NeedShowHome = true;
                            }
                        }

                        roomViewModel = null;
                        RaisePropertyChanged(()=>TotalUnreadCount);
                        // The room unread totals are refreshed after removal so the closed room's
                        // messages no longer count.
                        RefreshTotalRoomMessageCount();
                    }
                }
            });

        }
        public int UnreadMessageCount
        {
            get
            {
                return unreadMessageCount;
            }
            set
            {
                unreadMessageCount = value;

                // The flag is true only when there are unread messages and the room list is
                // collapsed: 3 unread while collapsed gives true, 3 while expanded gives false,
                // and 0 gives false either way.
                if (unreadMessageCount > 0 && !IsRoomExpanded)
                {
                    IsAllUnreadRoomMessageCountZero = true;
                }
                else
                {
                    IsAllUnreadRoomMessageCountZero = false;
                }

                // The change is raised with the property's name, so bindings to
                // UnreadMessageCount are told about it by this call.
                RaisePropertyChanged(() => UnreadMessageCount);
            }
        }

        public bool IsAllUnreadRoomMessageCountZero
        {
            get
            {
                return isAllUnreadRoomMessageCountZero;
            }
            set
            {
                isAllUnreadRoomMessageCountZero = value;
                // The same happens here: the name passed is the property rather than the
                // backing field.
                RaisePropertyChanged(() => IsAllUnreadRoomMessageCountZero);
            }
        }

        /// <summary>
        /// Update an existing conversation or add if the conversation doesn't exist
        /// This method will bring an existing conversation window to focus. For that reason, it is not recommended
        /// to call this method outside user actions
        /// </summary>
        /// <param name="conv"></param>
        public void RefreshConversationList(TextConversation conv, bool requiresSelection = false, bool needPopToTop = false)
        {
            // A null view model here can only come from a null conv, and in that case the window
            // activation command runs instead.
            var viewModel = GetViewModelForConversation(conv, needPopToTop);
            if (viewModel != null)
            {
                // This is needed so that we can scroll to bottom when the conversation is first opened
                viewModel.ShouldScrollToBottom = true;

                // Favorites are selected only on request. A recent conversation is also selected
                // when it is the only one in the list and no favorite, room or meeting is current.
                if (FavoriteActiveConversations.Contains(viewModel))
                {
                    if (requiresSelection)
                    {
                        CurrentFavoriteConversationViewModel = viewModel;
                    }
                }
                else if (((ActiveConversations.Count == 1 && CurrentFavoriteConversationViewModel == null && CurrentRoomViewModel == null && CurrentMeeting == null) || requiresSelection))
                {
                    // Show chat window view if this is the first  conversation
                    CurrentConversationViewModel = viewModel;
                }

                // The unread total is raised whenever a conversation is refreshed, whether or not
                // it becomes selected.
                RaisePropertyChanged(() => TotalUnreadCount);
            }
            else
            {
                WindowActivatedCommand.Execute(null);
            }
        }

        public void StartConversationWithContacts(
            string[] profileIDs, 
            string draftChat = null, 
            string draftAttachment = null, 
            ConversationViewModel conversationVM = null,
            Action<ConversationViewModel, bool> onStartConversation = null)
        {
            if (profileIDs == null)
            {
                return;
            }

            // In hybrid mode the embedded page opens the conversation; there is no chat client here.
            if (UserManager.Instance.IsHybridMode)
            {
                JSInjectionHelper.EvaluateShowCreateConversationScript(profileIDs.ToList());
                return;
            }

            // The error from the contacts load is not checked. When contacts is null the id set
            // stays null, so IsMyContact is not updated and null is passed to StartConversation.
            UserManager.Instance.LoadUserContacts((contacts, error) =>
            {
                HashSet<string> myProfileIds = null;
                if (contacts != null)
                {
                    // Contacts with no profile or a blank profile id are skipped before the ids
                    // are collected, so the set holds only usable ids.
                    myProfileIds = new HashSet<string>(
                        contacts
                        .Where(c => c != null && c.Profile != null && !string.IsNullOrWhiteSpace(c.Profile.Id))
                        .Select(c => c.Profile.Id).ToList());
                }
                // Favorites are searched before recents, so if a match exists in both lists, the
                // favorite tab is the one that gets reused.
                ConversationViewModel convVM = DetectOpenedConversation(_favoriteActiveConversations, profileIDs);
                if (convVM == null)
                {
                    convVM = DetectOpenedConversation(_activeConversations, profileIDs);
                }

                if (convVM != null)
                {
                    // If a previous conversation is found, show the opened conversation & optionally update the draft messages.
                    convVM.ChatInput = draftChat;
                    convVM.AttachFilePath = draftAttachment;
                    SetCurrentConversation(convVM, convVM.IsFavoriteConversation);
                    // IsMyContact is updated only for a one-to-one conversation, when exactly one
                    // profile id was given and the contacts loaded.
                    if (profileIDs.Length == 1 && myProfileIds != null)
                    {
                        convVM.IsMyContact = myProfileIds.Contains(profileIDs.FirstOrDefault());
                    }

                    if (onStartConversation != null)
                    {
                        // The boolean passed to the callback tells the caller whether the
                        // conversation was reused (false) or newly started (true).
                        onStartConversation(convVM, false);
                    }
                }
                else
                {
                    TextConversationManager.Instance.StartConversation(profileIDs, conv=>
                    {
                        // A null result from the manager leaves nothing to update, and the
                        // callback is not invoked.
                        if (conv != null)
                        {
                            convVM = conv;
                            // If opening a new conversation, after showing the Chat window, optionally update the draft
                            UIRunner.Instance.BeginInvoke(() =>
                            {
                                // For a new conversation, the draft and the callback are applied
                                // through UIRunner, after the manager has returned the view model.
                                convVM.ChatInput = draftChat;
                                convVM.AttachFilePath = draftAttachment;
                                if (onStartConversation != null)
                                {
                                    onStartConversation(convVM, true);
                                }
                            });
                        }
                    }, true, myProfileIds, conversationVM);
                }
            }, true, true);
        }
    }
}
