/*
 * Backs a window for editing a room's members. The ChatRoom setter fills the Contacts collection,
 * on the UI thread, with the room's subscribers and non-subscribers, leaving out bots. A
 * RoomUpdatedEvent registration refreshes that list and sets IsCurrentUserAdmin to false when the
 * user is no longer an admin of the room. The promote and remove commands act on contacts whose
 * Flag is set; demotion acts on one contact passed in; each sends one chat-client request per
 * member and only logs the result. A static flag shared by all instances blocks a second
 * self-demotion while the first is still pending.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RenveDex.Models;
using RenveDex.Helpers;
using RenveDex.Events;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Controls;
using RenveDex.ViewModels;

namespace RenveDex.ViewModels
{
    public class EditMembersViewModel: BaseViewModel
    {
        private string _title = string.Empty;
        private ChatRoom _chatRoom;
        private readonly ObservableCollection<Contact> _contacts = new ObservableCollection<Contact>();
        /// <summary>
        /// Starts true, and this class only ever sets it to false, from the room-update handler.
        /// </summary>
        private bool _isCurrentUserAdmin = true;
        /// <summary>
        /// Static, so it is shared by every instance of this view model. It is set while a request
        /// to demote the current user is pending, and cleared in the success and error callbacks or
        /// when no chat client is available.
        /// </summary>
        private static bool _isRemovingYourAdminRight = false;

        public string Title
        {
            get { return _title; }
            set { SetValueAndRaiseEvent(ref _title, value, () => Title); }
        }

        public ObservableCollection<Contact> Contacts
        {
            get { return _contacts; }
        }

        public ICommand MakeAdministratorCommand
        {
            get
            {
                // CanExecute enables this command only while at least one contact is flagged.
                return new DelegateCommand(OnMakeAdministrator, CanExecute);
            }
        }

        public ICommand DeleteAdministratorCommand
        {
            get
            {
                // The can-execute check takes no parameter, so the command is disabled for every
                // contact while a self-demotion is pending.
                return new DelegateCommandWithParam<Contact>(OnDeleteAdministrator,CanExecuteDeleteAdmin);
            }
        }

        private bool CanExecuteDeleteAdmin()
        {
            return !_isRemovingYourAdminRight;
        }

        public ICommand RemoveMembersCommand
        {
            get
            {
                return new DelegateCommand(OnRemoveMembers, CanExecute);
            }
        }

        public ICommand AddMembersCommand
        {
            get
            {
                return new DelegateCommand(OnAddMembers);
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                return new DelegateCommand(OnSelectAll);
            }
        }

        public ICommand DoneCommand
        {
            get
            {
                // Closes whatever Window is passed as the command parameter.
                return new DelegateCommandWithParam<Window>(win =>
                {
                    win.Close();
                });
            }
        }

        public ChatRoom ChatRoom
        {
            get { return _chatRoom; }
            set
            {
                // A room not equal to the current one replaces it. An equal room replaces it only
                // when IsNewerThan reports it newer; otherwise it is ignored and the list stays as
                // it is.
                if (!value.Equals(_chatRoom) || value.IsNewerThan(_chatRoom))
                {
                    // The field is assigned and the list rebuilt inside the UIRunner call.
                    // Contacts is cleared, then refilled with subscribers first and
                    // non-subscribers after, without bots; a null list is skipped.
                    UIRunner.Instance.Invoke(() =>
                    {
                        _chatRoom = value;
                        Contacts.Clear();
                        if(_chatRoom.Subscribers != null)
                        { 
                            foreach (Contact c in _chatRoom.Subscribers.Where(s => !s.Profile.IsBot))
                            {
                                Contacts.Add(c);
                            }
                        }
                        if (_chatRoom.NonSubscribers != null)
                        {
                            foreach (Contact c in _chatRoom.NonSubscribers.Where(s => !s.Profile.IsBot))
                            {
                                Contacts.Add(c);
                            }
                        }
                    });
                }
            }
        }

        public bool IsCurrentUserAdmin
        {
            get { return _isCurrentUserAdmin; }
            set { SetValueAndRaiseEvent(ref _isCurrentUserAdmin, value, () => IsCurrentUserAdmin); }
        }

        /// <summary>
        /// ChatRoom is assigned before Title so the member list is filled from the room given here.
        /// The handler registered next keeps the list in line with later room updates.
        /// </summary>
        internal EditMembersViewModel(ChatRoom chatRoom)
        {
            ChatRoom = chatRoom;
            Title = chatRoom.Name;
            EventManager.Instance.Register<RoomUpdatedEvent>(this, e =>
            {
                // Updates without a room, or for a different room id, are ignored.
                if (e.Room == null || e.Room.Id != _chatRoom.Id)
                {
                    return;
                }

                LogManager.Instance.LogInfo("Juggernaut: updated room status; room ", e.Room.Id);

                // Passes through the setter, so the same equality and newer-than filter applies to
                // updates.
                ChatRoom = e.Room;
                var user = UserManager.Instance.GetUser();
                if (user == null)
                {
                    return;
                }
                // A missing membership or any role other than Admin sets IsCurrentUserAdmin to
                // false; nothing here sets it back to true.
                var membership = _chatRoom.ChatRoomMemberships.FirstOrDefault(x => x.MemberId == user.Id);
                if (membership == null || membership.Role != MembershipRole.Admin)
                {
                    IsCurrentUserAdmin = false;
                }
            });
        }

        /// <summary>
        /// Sends one administrator-role request per flagged contact. It returns without doing
        /// anything when no chat client is available, and the callbacks only log.
        /// </summary>
        private void OnMakeAdministrator()
        {
            Chat.IChatClient config;
            if (!ChimeClientManager.Instance.TryGetChatClient(out config)) return;

            // The room is read once so every request in the loop uses the same room id.
            var chatRoom = ChatRoom;

            foreach (var client in Contacts.Where(x => x.Flag))
            {
                config.UpdateMembershipInRoom(roomId: chatRoom.Id, profileId: client.Profile.Id, role: Chat.room_membership_role_t.administrator_role,
                    ok: () =>
                    {
                        LogManager.Instance.LogInfo("MemberShipAction: Successfully updated the member's role");
                    },
                    err: (error, code) =>
                    {
                        LogManager.Instance.LogError($"Error updating member role: {error}");
                    }
                );
            }
        }

        /// <summary>
        /// Sends one removal request per flagged contact, with the same early return and log-only
        /// callbacks as OnMakeAdministrator.
        /// </summary>
        private void OnRemoveMembers()
        {
            Chat.IChatClient config;
            if (!ChimeClientManager.Instance.TryGetChatClient(out config)) return;

            var chatRoom = ChatRoom;

            foreach (var client in _contacts.Where(x => x.Flag))
            {
                config.RemoveMembershipInRoom(roomId: chatRoom.Id, profileId: client.Profile.Id,
                    ok: () =>
                    {
                        LogManager.Instance.LogInfo("MemberShipAction: Successfully deleted member");
                    },
                    err: (error, code) =>
                    {
                        LogManager.Instance.LogError($"Error deleting member: {error}");
                    }
                );
            }
        }

        /// <summary>
        /// Demotes one contact to the member role. A null contact does nothing.
        /// </summary>
        private void OnDeleteAdministrator(Contact contact)
        {
            if(contact == null)
            {
                return;
            }

            if (contact.Profile.IsCurrentUser)
            {
                if (EditMembersViewModel._isRemovingYourAdminRight)
                {
                    LogManager.Instance.LogInfo("OnDeleteAdministrator is excuted twice to remove your admin right, do nothing for this one");
                    return;
                }
                // The flag is cleared in the success and error callbacks below, or when no request
                // is sent, so a repeated click while the request is in flight is ignored.
                EditMembersViewModel._isRemovingYourAdminRight = true;
            }

            Chat.IChatClient config;
            if (!ChimeClientManager.Instance.TryGetChatClient(out config))
            {
                // Clears the guard here too, because no request is sent and no callback would
                // clear it.
                if (contact.Profile.IsCurrentUser) EditMembersViewModel._isRemovingYourAdminRight = false;
                return;
            }

            var chatRoom = ChatRoom;

            config.UpdateMembershipInRoom(roomId: chatRoom.Id, profileId: contact.Profile.Id, role: Chat.room_membership_role_t.member_role,
                ok: () =>
                {
                    // After a successful self-demotion, every window of this view model's type is
                    // closed and the guard is cleared. For other contacts the guard was never set
                    // by this call.
                    if (contact.Profile.IsCurrentUser)
                    {
                        WindowManager.Instance.CloseWindow(GetType());
                        EditMembersViewModel._isRemovingYourAdminRight = false;
                    }

                    LogManager.Instance.LogInfo("MemberShipAction: Successfully updated the member's role");
                },
                err: (error, code) =>
                {
                    EditMembersViewModel._isRemovingYourAdminRight = false;
                    LogManager.Instance.LogError($"Error updating member role: {error}");

                    // When the error code is 1047 the dialog shows a resource message; for any
                    // other code it shows the error text returned by the call.
                    string message = code == 1047 ? Properties.Resources.EditMembersViewModel_OnRemoveMembers_Rooms_must_have_at_least_one_administrator_ : error;
                    
                    DialogHelper.Instance.ShowDialogEx(this, 
                                  Properties.Resources.EditMembersViewModel_OnRemoveMembers_Error, 
                                  message, 
                                  null, 
                                  new[] { Properties.Resources.EditMembersViewModel_OnRemoveMembers_OK },
                                  DialogHelper.ErrorIcon);
                }
            );
        }

        private void OnAddMembers()
        {
            // The picker is given the current members' profiles.
            var membersToSelect = new ContactSelectViewModel(DialogType.Room,
                ChatRoom.Name, _contacts.Select(x => x.Profile).ToList());
            WindowManager.Instance.ShowModalWindow(typeof(ContactSelectViewModel), true, membersToSelect,
                typeof(AppWindowViewModel));

            // SelectedProfiles is read as soon as ShowModalWindow returns; a null value means
            // there is nothing to add.
            if (membersToSelect.SelectedProfiles != null)
            {
                AddMembersToRoom(membersToSelect.SelectedProfiles.Select(x => x.Id).ToList());
            }
        }

        private void OnSelectAll()
        {
            // Only sets flags, and never on the current user; flags that are already set stay set.
            var contacts1 = Contacts.Where(x => !x.Profile.IsCurrentUser);
            foreach (var contact in contacts1)
            {
                contact.Flag = true;
            }
        }

        private bool CanExecute()
        {
            return Contacts != null && Contacts.Any(x => x.Flag);
        }

        /// <summary>
        /// Public entry point for adding members. It returns early when no room or chat client is
        /// available, then sends one request per id, so an empty list sends nothing.
        /// </summary>
        public void AddMembersToRoom(List<string> profileIds)
        {
            ChatRoom chatRoom = ChatRoom;
            if (chatRoom == null)
            {
                return;
            }
            Chat.IChatClient config;
            if (!ChimeClientManager.Instance.TryGetChatClient(out config)) return;

            for (var i = 0; i < profileIds.Count; i++)
            {
                // The id is copied into a variable declared inside the loop body, so each callback
                // captures and logs its own id rather than a shared loop variable.
                var profileId = profileIds[i];

                config.AddMemberToRoom(roomId: chatRoom.Id, profileId: profileId, ok: () =>
                       {
                           LogManager.Instance.LogInfo($"ChatRoom {chatRoom.Id}: Add {profileId} to room successfully.");
                       },
                       err: (error, code) =>
                       {
                           // The error log names the room but not the profile id that failed.
                           LogManager.Instance.LogError($"Error Adding Members To Room {chatRoom.Id}....");
                       }
                );
            }
            
        }
    }
}
