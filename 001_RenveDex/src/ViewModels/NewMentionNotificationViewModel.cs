using System;
using RenveDex.Helpers;
using RenveDex.Models;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Events;
using System.Windows.Input;

using System.Windows;

namespace RenveDex.ViewModels
{
    [Obsolete("Notifs are consolidated in NewTextNotificationViewModel")]
    class NewMentionNotificationViewModel : BaseNotificationViewModel
    {
        ///
        /// The mention associated with this notification
        ///
        public ChatRoomMention Mention { get; private set; }
        ///
        /// The string to be shown in the notification
        ///
        public string Content
        {
            // This is built on each read and needs the message's room to be found; the room name
            // is read directly from what GetRoom returns.
            get
            {
                ChatRoomMessage message = Mention.ChatRoomMessage;
                ChatRoom room = ChatRoomManager.Instance.GetRoom(message);
                return String.Format(Properties.Resources.MessageNotificationDisplayBehavior_OnMessageChanged__0__mentioned_you_in__1_2,
                                    message.ProfileFullName,
                                    room.Name,
                                    message.Content);
            }
        }
        /// 
        /// The user has clicked on the notification. Navigate to the room/message
        /// 
        public ICommand ClickCommand { get; set; }
        ///
        /// The user has closed the notification
        ///
        public ICommand CloseCommand { get; set; }

        public NewMentionNotificationViewModel(ChatRoomMention mention)
        {
            Mention = mention;
            ClickCommand = new DelegateCommand(ShowMentionInAppWindow);
            CloseCommand = new DelegateCommand(ClosePopup);
        }

        /// <summary>
        /// The parameterless form wraps an empty mention, whose message fields are unset, so
        /// reading Content on it depends on ChatRoomMessage being present.
        /// </summary>
        public NewMentionNotificationViewModel() : this(new ChatRoomMention()) { }

        /// <summary>
        /// After the mention is shown in the main window, every tray notification, including this
        /// one, is asked to close.
        /// </summary>
        public void ShowMentionInAppWindow()
        {
            // Send an event to attach the notification to the app
            EventManager.Instance.Send(new ShowMentionInAppWindowEvent(this.Mention));
            // Close all the other notifications.
            EventManager.Instance.Send(new CloseAllTrayNotificationsEvent());
        }

        public void ClosePopup()
        {
            // Nothing is closed when no popup has been attached yet.
            if (AssociatedPopup != null)
            {
                WindowManager.Instance.CloseNotification(this.AssociatedPopup);
            }
        }
    }
}
