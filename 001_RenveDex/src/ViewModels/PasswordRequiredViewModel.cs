/*
 * Asks for the account's e-mail address and password before a sign-out or quit goes ahead. The
 * e-mail field starts with the signed-in user's address, or is empty when there is no user, and OK
 * is enabled only when the view model is not busy and both fields are filled. Verify clears
 * IsNotBusy while LoginHelper.TryLogin checks the credentials. On success the window closes and
 * then Proceed runs; on failure the error is logged, a dialog is shown and the window stays open
 * for another try.
 */
using System.Windows.Input;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models.Repositories;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// On a conference-room computer, quitting and signing out need the account's e-mail address
    /// and password; only a successful sign-in check lets the action go on.
    /// </summary>
    public class PasswordRequiredViewModel : BaseViewModel
    {
        private string _email;
        private string _password;
        /// <summary>
        /// Starts true so OK can be used at once. Verify clears it for the length of the check.
        /// </summary>
        private bool _isNotBusy = true;

        public PasswordRequiredViewModel(PasswordRequiredTypeEnum type)
        {
            Type = type;
            var user = UserManager.Instance.GetUser();
            _email = user != null ? user.Email : string.Empty;
        }

        public PasswordRequiredTypeEnum Type { get; private set; }

        public string Title => Resources.TitlePasswordRequired;

        public string Message => Resources.TextBlockPasswordRequired;

        public string Email
        {
            get { return _email; }
            set { SetValueAndRaiseEvent(ref _email, value, () => Email); }
        }

        public string Password
        {
            get { return _password; }
            set { SetValueAndRaiseEvent(ref _password, value, () => Password); }
        }

        public bool IsNotBusy
        {
            get { return _isNotBusy; }
            set { SetValueAndRaiseEvent(ref _isNotBusy, value, () => IsNotBusy); }
        }

        public ICommand OkCommand
        {
            // The command is rebuilt on each read. Its CanExecute depends on IsNotBusy, Email and
            // Password, so an empty field or a running check disables OK.
            get { return new DelegateCommand(Verify, () => IsNotBusy && !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(Password)); }
        }

        public ICommand CancelCommand
        {
            get { return new DelegateCommand(CloseWindow); }
        }

        private void Verify()
        {
            // Cleared before the request starts, which disables OK through its CanExecute while
            // the check runs.
            IsNotBusy = false;
            LoginHelper.TryLogin(Email, Password, () =>
            {
                // Busy is cleared in both the success and the failure callback, so OK becomes
                // usable again either way.
                IsNotBusy = true;
                // The window is closed before the guarded action starts, so it is gone before a
                // shutdown or sign-out begins.
                CloseWindow();
                Proceed();
            }, (IEvmevoRepositoryError err) =>
            {
                // On failure the window stays open with both fields kept, so the user can correct
                // them and press OK again.
                IsNotBusy = true;
                LogManager.Instance.LogError("PasswordRequiredViewModel:: password check failed: ", err.Message);
                ShowVerifyFailedDialog();
            });
        }

        /// <summary>
        /// Quitting goes straight to the shutdown, since the shutdown request is what asked for the
        /// password.
        /// </summary>
        private void Proceed()
        {
            if (Type == PasswordRequiredTypeEnum.Quit)
            {
                WindowManager.Instance.ShutdownApp();
            }
            else
            {
                // For sign-out, LogoutHelper hands back the logout event and it is sent through
                // the EventManager.
                LogoutHelper.TryLogout(logoutAppEvent => EventManager.Instance.Send(logoutAppEvent));
            }
        }

        private void ShowVerifyFailedDialog()
        {
            DialogHelper.Instance.ShowDialogEx(this,
                Resources.PasswordRequiredViewModel_ShowVerifyFailedDialog_Sign_in_Failed,
                Resources.PasswordRequiredViewModel_ShowVerifyFailedDialog_Sign_in_Failed,
                Resources.PasswordRequiredViewModel_ShowVerifyFailedDialog_Check_the_email_address_and_password_combination_and_try_again,
                new[] { Resources.PasswordRequiredViewModel_ShowVerifyFailedDialog_OK },
                DialogHelper.ErrorIcon,
                null);
        }

        private void CloseWindow()
        {
            // The window is found by its view-model type, so this closes whichever
            // PasswordRequiredViewModel window is registered.
            WindowManager.Instance.CloseWindow(typeof(PasswordRequiredViewModel));
        }
    }
}
