/*
 * Backs a notification that a different person is now presenting. Its one piece of data is the
 * presenter's Profile, from which the displayed name is derived. Its one action is a dismiss
 * command that asks the window manager to close the notification window held in Window. The caller
 * assigns Profile and Window; setting Profile also refreshes the name binding.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.ViewModels
{
    public class ScreenPresenterSwitchNotificationViewModel : BaseViewModel
    {
        private Profile profile;

        public Profile Profile
        {
            get
            {
                return profile;
            }
            set
            {
                // Compares by reference, so assigning the same profile again raises no change
                // notifications.
                if (profile != value)
                {
                    profile = value;
                    RaisePropertyChanged(() => Profile);
                    // PresenterName has no field of its own, so it must be raised here or bound
                    // text keeps the old name.
                    RaisePropertyChanged(() => PresenterName);
                }
            }
        }

        public string PresenterName
        {
            get
            {
                if (profile != null)
                {
                    return profile.DisplayName;
                }
                // With no profile the name is empty rather than null.
                return "";
            }
        }

        /// <summary>
        /// Command to allow user to dismiss the presenter switch notification
        /// </summary>
        public ICommand ScreenPresenterSwitchNotificationDismissCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Container roster view
        /// </summary>
        public RosterViewModel RosterViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// Container window whose fade out helper is called here
        /// </summary>
        public Window Window
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ScreenPresenterSwitchNotificationViewModel()
        {
            // Built once here, so bindings always see the same command instance.
            ScreenPresenterSwitchNotificationDismissCommand = new DelegateCommand(ScreenPresenterSwitchNotificationDismiss);
        }

        /// <summary>
        /// Helper method to close notification
        /// </summary>
        private void ScreenPresenterSwitchNotificationDismiss()
        {
            // Closes whatever Window holds at the time, so Window must be assigned before the
            // command runs.
            WindowManager.Instance.CloseNotificationWindow(Window);
        }
    }
}
