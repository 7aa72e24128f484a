using System.Timers;
using RenveDex.Managers;
using MahApps.Metro.Controls;
using RenveDex.ViewModels;

namespace RenveDex.Notifications
{
    /// <summary>
    /// Interaction logic for OutgoingCallPopup.xaml
    /// </summary>
    public partial class OutgoingCallPopup : MetroWindow
    {
        /// <summary>
        /// Opened by type through WindowManager.ShowNotificationWindow, which fills in the view model
        /// it finds in DataContext.
        /// </summary>
        public OutgoingCallPopup()
        {
            InitializeComponent();
            DataContext = new OutgoingCallViewModel();
        }
    }
}
