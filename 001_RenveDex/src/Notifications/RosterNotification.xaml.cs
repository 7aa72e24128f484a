using System.Windows.Controls;

namespace RenveDex.Notifications
{
    /// <summary>
    /// Balloon for a call event; clicking it opens the call. Its DataContext is the RosterNotificationViewModel that WindowManager creates.
    /// </summary>
    public partial class RosterNotification : UserControl
    {
        public RosterNotification()
        {
            InitializeComponent();
        }
    }
}
