// Stand-in for the Hardcodet WPF tray-icon library: TaskbarIcon hands on to the served fork H.NotifyIcon.Wpf.
// It differs from the fork only where this project's calls need it: an icon made in code shows at once (the fork
// waits for Loaded), ShowCustomBalloon returns the balloon's popup, and CloseBalloon(popup) closes that popup.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        public TaskbarIcon()
        {
            ForceCreate(false);
        }

        public new Popup ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            base.ShowCustomBalloon(balloon, animation, timeout);
            return CustomBalloon;
        }

        public void CloseBalloon(Popup popup)
        {
            if (popup != null && popup == CustomBalloon)
                CloseBalloon();
            else if (popup != null)
                popup.IsOpen = false;
        }
    }
}
