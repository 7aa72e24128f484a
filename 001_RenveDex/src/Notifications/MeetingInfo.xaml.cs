using MahApps.Metro.Controls;
using RenveDex.ViewModels;

namespace RenveDex.Notifications
{
    /// <summary>
    /// PIN, ID and dial-ins of one meeting. Opened by type through WindowManager.ShowNotificationWindow, whose
    /// caller sets CurrentMeeting on the view model it finds in DataContext.
    /// </summary>
    public partial class MeetingInfo : MetroWindow
    {
        public MeetingInfo()
        {
            InitializeComponent();
            DataContext = new MeetingInfoViewModel { window = this };
        }
    }
}
