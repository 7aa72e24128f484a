/*
 * Backs a closable notification popup with a fixed title and message. Closing goes through
 * WindowManager and happens only once an AssociatedPopup has been set.
 */
using RenveDex.Helpers;
using RenveDex.Managers;
using System.Windows.Input;

namespace RenveDex.ViewModels
{
    public class BaseTaskNotificationViewModel : BaseNotificationViewModel
    {
        public BaseTaskNotificationViewModel(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public ICommand CloseCommand
        {
            // Each read builds a new DelegateCommand bound to CloseNotification.
            get { return new DelegateCommand(CloseNotification); }
        }

        public void CloseNotification()
        {
            if (this.AssociatedPopup != null)
            {
                WindowManager.Instance.CloseNotification(this.AssociatedPopup);
            }
        }

        public ICommand LearnMoreCommand { get; set; }

        public string Title { get; private set; }
        public string Message { get; private set; }
    }
}
