using MahApps.Metro.Controls;
using RenveDex.ViewModels;

namespace RenveDex.Notifications
{
    /// <summary>
    /// Shown while the meeting audio reconnects, with the dial-in to use meanwhile. Opened by type through
    /// WindowManager.ShowNotificationWindow, whose caller fills in the view model it finds in DataContext.
    /// </summary>
    public partial class AudioReconnect : MetroWindow
    {
        public AudioReconnect()
        {
            InitializeComponent();
            DataContext = new AudioReconnectViewModel();
        }
    }
}
