using System.Windows;
using System.Windows.Controls;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;
using RenveDex.ViewModels;
using MahApps.Metro.Controls;

namespace RenveDex.Notifications
{
    public partial class AnswerCallPopup : MetroWindow
    {
        /// <summary>
        /// Opened by type through WindowManager.ShowNotificationWindow, which fills in the view model
        /// it finds in DataContext; the audio choices are bound to its commands.
        /// </summary>
        public AnswerCallPopup()
        {
            InitializeComponent();
            DataContext = new IncomingCallViewModel();
        }
    }
}
