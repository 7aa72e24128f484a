/*
 * Backs a new-call notification by exposing the organizer and alert text for display and the
 * meeting the alert concerns. It turns a button click into one call-response event. The click
 * handler matches the clicked button's caption against the localized join, decline and late
 * strings. It then sends the matching event, carrying Meeting, through the shared EventManager.
 */
using System.Windows.Controls;
using System.Windows.Input;
using RenveDex.Models;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Events;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    public class NewCallNotificationViewModel : BaseViewModel
    {
        private string organizer;
        public string Organizer
        {
            get { return organizer; }
            set
            {
                // Notifies only on a real change, so setting the same organizer twice raises no
                // PropertyChanged.
                if (organizer != value)
                {
                    organizer = value;
                    RaisePropertyChanged(() => Organizer);
                }
            }
        }
        private string alertBody;
        public string AlertBody
        {
            get { return alertBody; }
            set
            {
                if (alertBody != value)
                {
                    alertBody = value;
                    RaisePropertyChanged(() => AlertBody);
                }
            }
        }

        public Meeting Meeting { get; set; }

        public ICommand ButtonClicked
        {
            get
            {
                // A fresh command is built on every read, and CanExecute always allows it.
                return new DelegateCommandWithParam(ResolveClick, CanExecute);
            }
        }
        private bool CanExecute()
        {
            return true;
        }
        private void ResolveClick(object obj)
        {
            // The parameter must be a Button, and its Content text decides the event; a caption
            // matching none of the three strings sends nothing.
            if (((Button)obj).Content.ToString() == Resources.NewCallNotificationViewModel_ResolveClick_Join)
            {
                EventManager.Instance.Send(new JoinedCallEvent() { Meeting = Meeting });
            }
            else if (((Button)obj).Content.ToString() == Resources.NewCallNotificationViewModel_ResolveClick_Decline)
            {
                EventManager.Instance.Send(new DeclinedCallEvent() { Meeting = Meeting });
            }
            else if (((Button)obj).Content.ToString() == Resources.NewCallNotificationViewModel_ResolveClick_Late)
            {
                EventManager.Instance.Send(new RunningLateEvent() { Meeting = Meeting });
            }
        }
    }
}
