using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using RenveDex.Managers;
using RenveDex.ViewModels;

namespace RenveDex.Notifications
{
    public partial class IncomingCallPopup : MetroWindow
    {
        /// <summary>
        /// Opened by type through WindowManager.ShowNotificationWindow, which fills in the view model
        /// it finds in DataContext; the menu items are bound to its commands.
        /// </summary>
        public IncomingCallPopup()
        {
            InitializeComponent();
            DataContext = new IncomingCallViewModel();
        }
    }
}
