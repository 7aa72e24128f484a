using System;
using System.Windows.Input;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Tray balloon for a new conversation or room message (mentions included); clicking it opens
    /// the message in the main window.
    /// </summary>
    public class NewTextNotificationViewModel : BaseNotificationViewModel
    {
        public NewTextNotificationViewModel(AbstractMessage message)
        {
            Message = message;
            ClickCommand = new DelegateCommand(ShowMessageInAppWindow);
            CloseCommand = new DelegateCommand(ClosePopup);
        }

        public AbstractMessage Message { get; private set; }

        /// <summary>
        /// The sender for a conversation message; the room, or who mentioned the user in it, for a
        /// room message.
        /// </summary>
        public string Title
        {
            get
            {
                var roomMessage = Message as ChatRoomMessage;
                if (roomMessage == null)
                {
                    return Message.ProfileFullName;
                }
                ChatRoom room = ChatRoomManager.Instance.GetRoom(roomMessage);
                string roomName = room != null ? room.Name : roomMessage.ChatRoomName;
                return roomMessage.IsCurrentMentioned
                    ? String.Format(Properties.Resources.MessageNotificationDisplayBehavior_OnMessageChanged__0__mentioned_you_in__1_, roomMessage.ProfileFullName, roomName)
                    : roomName;
            }
        }

        public ICommand ClickCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        private void ShowMessageInAppWindow()
        {
            EventManager.Instance.Send(new ShowMessageInAppWindowEvent(Message));
            EventManager.Instance.Send(new CloseAllTrayNotificationsEvent());
        }

        private void ClosePopup()
        {
            if (AssociatedPopup != null)
            {
                WindowManager.Instance.CloseNotification(AssociatedPopup);
            }
        }
    }
}
