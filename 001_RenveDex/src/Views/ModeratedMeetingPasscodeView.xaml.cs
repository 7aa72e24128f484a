using MahApps.Metro.Controls;
using System.Windows;
using RenveDex.ViewModels;

namespace RenveDex.Views
{
    /// <summary>
    /// Interaction logic for ModeratedMeetingPasscodeView.xaml
    /// </summary>
    public partial class ModeratedMeetingPasscodeView : MetroWindow
    {
        public ModeratedMeetingPasscodeView()
        {
            // Builds the XAML tree; modPasscode, btnJoin and btnCancel stay null until this runs.
            InitializeComponent();
            // Opened by type through WindowManager.ShowNotificationWindow, which reads the view model
            // back from DataContext.
            DataContext = new IncomingCallViewModel();
        }
    }
}
