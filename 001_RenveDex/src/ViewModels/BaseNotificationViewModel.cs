namespace RenveDex.ViewModels
{
    using Events;
    using Managers;
    using EventManager = RenveDex.Managers.EventManager;
    using System.Windows;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Base view model class for notification windows
    /// </summary>
    public class BaseNotificationViewModel : BaseViewModel
    {
        /// <summary>
        /// Popup that a close-all request will close; null means nothing to close.
        /// </summary>
        public Popup AssociatedPopup { get; set; }

        /// <summary>
        /// Registers the event manager
        /// </summary>
        public void RegisterEvent()
        {
            // Must be called for the close-all event to reach this instance; the registration is
            // keyed on this object.
            EventManager.Instance.Register<CloseAllTrayNotificationsEvent>(this, (CloseAllTrayNotificationsEvent arg) =>
            {
                HandleCloseAllPopups(arg);
            });
        }

        /// <summary>
        /// Closes all popups currently displayed
        /// </summary>
        /// <param name="arg"></param>
        private void HandleCloseAllPopups(CloseAllTrayNotificationsEvent arg)
        {
            // close opened popup tray notifications
            if (AssociatedPopup != null)
            {
                WindowManager.Instance.CloseNotification(AssociatedPopup);
            }
        }
    }    
}
