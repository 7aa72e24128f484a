using MahApps.Metro.Controls;
using RenveDex.ViewModels;

namespace RenveDex.Notifications
{
    /// <summary>
    /// Tells that someone started sharing a screen and offers to view it. Opened by type through
    /// WindowManager.ShowNotificationWindow, whose caller sets Profile and RosterViewModel on the view model in DataContext.
    /// </summary>
    public partial class ScreenNotification : MetroWindow
    {
        public ScreenNotification()
        {
            InitializeComponent();
            DataContext = new ScreenNotificationViewModel { Window = this };
        }
    }
}
