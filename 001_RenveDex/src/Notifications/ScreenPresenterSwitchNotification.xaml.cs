using MahApps.Metro.Controls;
using RenveDex.ViewModels;

namespace RenveDex.Notifications
{
    /// <summary>
    /// Tells that another attendee now presents the shared screen. Opened by type through
    /// WindowManager.ShowNotificationWindow, whose caller sets Profile on the view model in DataContext.
    /// </summary>
    public partial class ScreenPresenterSwitchNotification : MetroWindow
    {
        public ScreenPresenterSwitchNotification()
        {
            InitializeComponent();
            DataContext = new ScreenPresenterSwitchNotificationViewModel { Window = this };
        }
    }
}
