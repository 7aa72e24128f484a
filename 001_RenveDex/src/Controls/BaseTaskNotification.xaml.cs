using System.Windows.Controls;

namespace RenveDex.Controls
{
    /// <summary>
    /// Balloon for an onboarding task; its DataContext is the task's BaseTaskNotificationViewModel.
    /// </summary>
    public partial class BaseTaskNotification : UserControl
    {
        public BaseTaskNotification()
        {
            InitializeComponent();
        }
    }
}
