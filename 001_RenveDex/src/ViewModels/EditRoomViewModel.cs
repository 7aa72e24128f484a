/*
 * Lets the user change an existing chat room's name and its open/public flag through NameToChange
 * and PrivacyToChange, which the constructor seeds from the room. Saving marks the view model
 * busy, writes the new values onto the ChatRoom and sends it through the chat client. On success,
 * the callback copies the local membership lists onto the returned room, raises RoomUpdatedEvent
 * and closes the window; on failure, it shows an error dialog. Each callback sets IsNotBusy back
 * to true.
 */
using System.Collections.Generic;
using RenveDex.Chat;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    public class EditRoomViewModel : BaseViewModel
    {
        public ChatRoom ChatRoom { get; set; }
        /// <summary>
        /// Starts true so the form is enabled, and goes false while an update request is
        /// outstanding.
        /// </summary>
        private bool _isNotBusy = true;
        public string NameToChange { get; set; }
        public bool PrivacyToChange { get; set; }

        public bool IsNotBusy
        {
            get { return _isNotBusy; }
            set { this.SetValueAndRaiseEvent(ref _isNotBusy, value, () => IsNotBusy); }
        }

        internal EditRoomViewModel(ChatRoom chatRoom)
        {
            ChatRoom = chatRoom;
            NameToChange = chatRoom.Name;
            PrivacyToChange = chatRoom.IsOpen;
        }
        #region Commands

        /// <summary>
        /// A new command is built on each read, and it can run only while NameToChange has
        /// non-whitespace text.
        /// </summary>
        public System.Windows.Input.ICommand SaveCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    IsNotBusy = false;
                    UpdateRoomSettings(NameToChange, PrivacyToChange);
                }, () => !string.IsNullOrWhiteSpace(NameToChange));
            }
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    WindowManager.Instance.CloseWindow(typeof(EditRoomViewModel));
                });
            }
        }
        #endregion

        /// <summary>
        /// Updates a chat room
        /// </summary>
        /// <param name="newName">new name</param>
        /// <param name="isOpen">is room open to public</param>
        private void UpdateRoomSettings(string newName, bool isOpen)
        {
            // The new values are written onto the bound ChatRoom before the request is sent, so
            // that object holds them whether or not the server accepts the update.
            ChatRoom currentRoom = this.ChatRoom;
            currentRoom.Name = newName;
            currentRoom.IsOpen = isOpen;

            IChatClient evmevo;
            if (ChimeClientManager.Instance.TryGetChatClient(out evmevo))
            {
                evmevo.UpdateRoom(currentRoom, room =>
                {
                    // The room returned by the update takes the lists from the local room, each
                    // copied into a new List so the two rooms do not share one list instance; a
                    // null list stays null.
                    room.ChatRoomMemberships = currentRoom.ChatRoomMemberships != null ? new List<Membership>(currentRoom.ChatRoomMemberships) : null;
                    room.Subscribers = currentRoom.Subscribers != null ? new List<Contact>(currentRoom.Subscribers) : null;
                    room.NonSubscribers = currentRoom.NonSubscribers != null ? new List<Contact>(currentRoom.NonSubscribers) : null;
                    IsNotBusy = true;
                    LogManager.Instance.LogInfo("Successfully updated Room ", room.Id);
                    EventManager.Instance.Send(new Events.RoomUpdatedEvent
                    {
                        Room = room
                    });
                    WindowManager.Instance.CloseWindow(typeof(EditRoomViewModel));
                }, (error, code) =>
                {
                    IsNotBusy = true;
                    LogManager.Instance.LogError(string.Format("Failed to update settings for Room {0}: {1}", currentRoom.Id, error));
                    DialogHelper.Instance.ShowDialogEx(null, Resources.RoomViewModel_ErrorHandled_Error, error, null, new[] { Resources.ButtonOk }, DialogHelper.ErrorIcon);
                });
            }
        }
    }
}
