using System.Windows.Input;
using RenveDex.Chat;
using RenveDex.Controls;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    public class CreateRoomViewModel : BaseViewModel
    {
        public CreateRoomViewModel()
        {
            CloseWindowCommand = new DelegateCommand(CloseWindow);
            CreateRoomCommand = new DelegateCommand(CreateRoom, CanExecuteCreateRoom);
        }

        /// <summary>
        /// Called when user chooses to cancel and close the window
        /// </summary>
        public ICommand CloseWindowCommand { get; private set; }
        /// <summary>
        /// User has chosen to create a room
        /// </summary>
        public ICommand CreateRoomCommand { get; private set; }
        /// <summary>
        /// Close the create room window
        /// </summary>
        private void CloseWindow()
        {
            WindowManager.Instance.CloseWindow(typeof(CreateRoomViewModel));
        }

        private string _roomName;
        public string RoomName
        {
            get { return _roomName; }
            set { this.SetValueAndRaiseEvent(ref _roomName, value, ()=> RoomName); }
        }

        /// <summary>
        /// Create a room using the chosen room name.
        /// </summary>
        public void CreateRoom()
        {
            // Check if the user has permission to create a room
            Profile user = UserManager.Instance.GetUser();
            // Without a signed-in user the permission check is skipped and creation proceeds.
            if (user != null && !user.IsPermissionEnabled(PermissionEnum.Messaging))
            {
                RolePermissionHelper.ShowRolePermissionDisabledDialog(Resources.CreateRoomViewModel_CreateRoom_Your_administrator_has_disabled_use_of_chat_rooms_);
                return;
            }
            else if (!string.IsNullOrWhiteSpace(RoomName))
            {
                // Send a create room request with a non-empty room name entered by the user
                IChatClient chatClient;
                if (ChimeClientManager.Instance.TryGetChatClient(out chatClient))
                {
                    // New rooms are always created public and standard type.
                    chatClient.CreateRoom(RoomName, room_privacy_t.public_room, room_type_t.standard_room, chatRoom =>
                    { // Successful creation
                        LogManager.Instance.LogInfo("CreateRoomViewModel: Created Room ", chatRoom.Id);
                        EventManager.Instance.Send(new RoomCreatedEvent
                        {
                            Room = chatRoom
                        });
                    }, (error, code) =>
                    { // Failure to create room
                        LogManager.Instance.LogError(string.Format("Error creating room: error={0}, code={1}", error, code));
                        DialogHelper.Instance.ShowDialogEx(null, Resources.RoomViewModel_ErrorHandled_Error, error, null, new[] { Resources.ButtonOk }, DialogHelper.ErrorIcon);
                    });
                }
                // The window closes right after the request is sent, even if no chat client was
                // available, so errors appear only as a dialog.
                WindowManager.Instance.CloseWindow(typeof(CreateRoomViewModel));
            }
        }

        private bool CanExecuteCreateRoom()
        {
            return !string.IsNullOrWhiteSpace(RoomName);
        }
    }
}
