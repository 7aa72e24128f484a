/*
 * A proxy sign-in prompt that collects a user name and password. The login command can run only
 * when both are non-empty. Running it stores the two values through ProtectedStorageHelper and
 * then closes the window for this view model's runtime type. Message places the current proxy
 * server into the resource text shown to the user.
 */
namespace RenveDex.ViewModels
{
    using System.Windows.Input;
    using RenveDex.Helpers;
    using RenveDex.Managers;
    using RenveDex.Models;
    using RenveDex.Properties;

    public class ProxySettingsViewModel : BaseViewModel
    {
        private string _username;
        private string _password;
        private bool loggingIn;

        public string UserName
        {
            get { return _username; }
            set
            {
                // Change notification is raised only when the value actually differs.
                if (_username != value)
                {
                    _username = value;
                    RaisePropertyChanged(() => UserName);
                }
            }
        }

        public string Message
        {
            get
            {
                // Recomputed on each read from ProxyHelper.ProxyServer, and no change is ever
                // raised for it. A binding therefore shows whatever server was set when it read
                // the value.
                return string.Format(Resources.ProxyAuthMessage, ProxyHelper.ProxyServer);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    RaisePropertyChanged(() => Password);
                }
            }
        }

        public bool LoggingIn
        {
            get { return loggingIn; }
            set
            {
                if (loggingIn != value)
                {
                    loggingIn = value;
                    RaisePropertyChanged(() => LoggingIn);
                }
            }
        }

        public bool IsSignInVisible
        {
            get
            {
                return _isSignInVisible;
            }

            set
            {
                SetValueAndRaiseEvent(ref _isSignInVisible, value, () => IsSignInVisible);
            }
        }

        /// <summary>
        /// Starts true.
        /// </summary>
        private bool _isSignInVisible = true;

        public ProxySettingsViewModel()
        {
        }

        public ICommand loginCommand
        {
            get
            {
                // Each read builds a new command pairing OnLogin with CanExecuteLogin as its
                // enable check.
                return new DelegateCommand(OnLogin, CanExecuteLogin);
            }
        }

        private void OnLogin()
        {
            IsNotBusy = true;
            // The values are stored exactly as entered; CanExecuteLogin is the only check that
            // keeps empty ones out.
            ProtectedStorageHelper.ProxyUserName = _username;
            ProtectedStorageHelper.ProxyPassword = _password;
            // GetType returns the runtime type, so a derived class closes the window registered
            // for itself.
            WindowManager.Instance.CloseWindow(this.GetType(), false);
        }

        private bool CanExecuteLogin()
        {
            // IsNullOrEmpty accepts whitespace, so a password of a single space counts as filled.
            return !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password);
        }

        public bool IsNotBusy
        {
            get
            {
                return _isNotBusy;
            }

            set
            {
                SetValueAndRaiseEvent(ref _isNotBusy, value, () => IsNotBusy);
            }
        }

        private bool _isNotBusy = true;
    }
}
