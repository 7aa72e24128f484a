/*
 * Backs a roster notification popup for one meeting, titled with that meeting's Summary. ShowCall
 * closes the popup, then opens the roster window only when that meeting is the roster's current
 * meeting.
 */
using RenveDex.Managers;
using RenveDex.Models;
using System.Windows.Input;
using RenveDex.Helpers;

namespace RenveDex.ViewModels
{
    public class RosterNotificationViewModel : BaseNotificationViewModel
    {

        public string Title { get; private set; }
        public string Message { get; private set; }
        public Meeting Meeting { get; private set; }

        public RosterNotificationViewModel(Meeting meeting, string message)
        {
            Meeting = meeting;
            // meeting must be non-null here, or reading Summary throws.
            Title = meeting.Summary;
            Message = message;
        }

        public ICommand CloseCommand
        {
            get { return new DelegateCommand(CloseNotification); }
        }

        public ICommand ShowCallCommand
        {
            get { return new DelegateCommand(ShowCall); }
        }

        private void CloseNotification()
        {
            if (AssociatedPopup != null)
            {
                WindowManager.Instance.CloseNotification(AssociatedPopup);
            }
        }

        public void ShowCall()
        {
            // The popup closes first, even if the roster window is not shown afterwards.
            CloseNotification();
            var appWindowViewModel = WindowManager.Instance.GetAppWindowViewModel();
            // Equals is called on the stored Meeting. If the app window view model is missing or
            // the roster shows a different meeting, nothing further happens.
            if (appWindowViewModel != null && Meeting.Equals(appWindowViewModel.RosterViewModel.CurrentMeeting))
            {
                appWindowViewModel.CurrentMeeting = Meeting;
                WindowManager.Instance.ShowWindow(typeof(RosterViewModel), null, null, 0d, HorizontalPosition.Default, 0d, true, true, true);
            }
        }
    }
}
