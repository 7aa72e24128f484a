using System.Windows.Controls;

namespace RenveDex.Notifications
{
    /// <summary>
    /// Tray balloon for a new message; its DataContext is the NewTextNotificationViewModel that WindowManager creates.
    /// </summary>
    public partial class NewTextNotification : UserControl
    {
        public NewTextNotification()
        {
            InitializeComponent();
        }
    }
}
