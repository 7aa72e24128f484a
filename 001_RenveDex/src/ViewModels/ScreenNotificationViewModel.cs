using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.ViewModels
{
    public class ScreenNotificationViewModel : BaseViewModel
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
                // Title depends on the profile, so both change notices are raised together.
                // Setting the same profile again raises neither.
                if (profile != value)
                {
                    profile = value;
                    RaisePropertyChanged(() => Profile);
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public string Title
        {
            get
            {
                if (profile != null)
                {
                    // With no profile set the title is empty, so the formatted resource is only
                    // used when there is a name to put in it.
                    return string.Format(RenveDex.Properties.Resources.ScreenNotificationViewModel_Title__0__is_now_sharing_a_screen_, profile.FullName);
                }
                return "";
            }
        }

        /// <summary>
        /// Command to allow user to "view" a new screen sharer
        /// </summary>
        public ICommand ScreenNotificationViewCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Command to allow user to name "ignore" new screen sharer
        /// </summary>
        public ICommand ScreenNotificationIgnoreCommand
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
        public ScreenNotificationViewModel()
        {
            ScreenNotificationIgnoreCommand = new DelegateCommand(ScreenNotificationIgnore);
            ScreenNotificationViewCommand = new DelegateCommand(ScreenNotificationView, ViewButtonEnabled);
        }

        /// <summary>
        /// The View button stays disabled until a roster is set, and after that follows its
        /// EnableShareButton flag.
        /// </summary>
        private bool ViewButtonEnabled()
        {
            if (RosterViewModel == null)
            {
                return false;
            }
            return RosterViewModel.EnableShareButton;
        }

        /// <summary>
        /// Helper to make RosterViewModel show viewer
        /// </summary>
        private void ScreenNotificationView()
        {
            // The notice is closed before viewing starts, whether or not a roster is set.
            WindowManager.Instance.CloseNotificationWindow(Window);
            if (RosterViewModel != null)
            {
                RosterViewModel.IsViewing = true;
            }
        }

        /// <summary>
        /// Helper method to close notification
        /// </summary>
        private void ScreenNotificationIgnore()
        {
            WindowManager.Instance.CloseNotificationWindow(Window);
        }
    }
}
