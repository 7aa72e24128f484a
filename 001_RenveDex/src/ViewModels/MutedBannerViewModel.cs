/*
 * Backs a muted-banner popup with a title, a message, and flags for showing unmute and for event
 * mode. Unmute closes the popup and then sends an event that sets the current user as unmuted.
 */
using RenveDex.Events;
using RenveDex.Managers;
using RenveDex.Helpers;
using System.Windows.Input;

namespace RenveDex.ViewModels
{
    public class MutedBannerViewModel : BaseNotificationViewModel
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool ShowUnMute { get; set; }
        public bool InEventMode { get; set; }

        public ICommand CloseCommand
        {
            get { return new DelegateCommand(CloseNotification); }
        }

        private void CloseNotification()
        {
            // Nothing happens if no popup is associated.
            if (AssociatedPopup != null)
            {
                WindowManager.Instance.CloseNotification(AssociatedPopup);
            }
        }

        public ICommand UnmuteCommand
        {
            get
            {
                return new DelegateCommand(
                  () =>
                  {
                      CloseNotification();
                      EventManager.Instance.Send(new SetMuteToCurrentUserEvent() { IsCurrentUserMuted = false });
                  }
                );
            }
        }

        /// <summary>
        /// All arguments are optional. The defaults give a banner reading "You were muted." with
        /// unmute shown and event mode off.
        /// </summary>
        public MutedBannerViewModel(string title = "Name of meeting", string message = "You were muted.", bool showUnMute = true, bool inEventMode = false)
        {
            Title = title;
            Message = message;
            ShowUnMute = showUnMute;
            InEventMode = inEventMode;
        }
    }
}
