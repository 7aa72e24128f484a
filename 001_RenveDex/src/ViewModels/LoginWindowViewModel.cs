/*
 * View model for the login window. Tab 0 is account creation, tab 1 is sign-in, and there is a
 * separate join-by-PIN panel. The constructor picks the starting tab from the stored user name and
 * subscribes to CreateAccountProcessEvent, so other view models can move the window between
 * creation steps. SetCreateAccountProcessStatus is the one place that sets Title, sign-in
 * visibility, tab and step together. Sign-in goes through LoginHelper.TryLogin: its success
 * callback saves the credentials and announces completion, and its error callback sends each
 * failure to verification, a dialog or reachability diagnostics. Every command getter builds a new
 * DelegateCommand.
 */
using RenveDex.Controls;
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Managers.Reachability;
using RenveDex.Events;
using RenveDex.Models;
using RenveDex.Models.Repositories;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Login window view
    /// </summary>
    /// 
    public class LoginWindowViewModel : BaseViewModel
    {
        private const string isAuthErrorKey = "ErrorAuth";
        private const string unknownErrorKey = "ErrorUnknown";
        private string _email;
        private string _title;
        private string _password;
        private bool loggingIn;
        private string _loginError = "";
        private bool _isSignInVisible = true;
        private CreateAccountStep _createAccountStep = CreateAccountStep.Create;
        private bool _isJoinByPINVisible;
        private int _selectedTabIndex;
        private CreateAccountViewModel _createAccountViewModel;
        private InviteContactsViewModel _inviteContactsViewModel;
        private VerifyEmailAddressViewModel _verifyEmailAddressViewModel;
        /// <summary>
        /// This field is static, so all instances share it. It is set true when a login fails
        /// because the email needs verification, and false when account creation starts.
        /// </summary>
        public static bool IsVerifyEmailFromLogin;

        private bool _needDisplayPIN = true;
        private string _pin = string.Empty;
        private string _displayName = string.Empty;
        private bool _isNotBusy = true;
        public LoginWindowViewModel()
        {
            // Assigning tab 1 runs SetTitle through the setter, which sets the sign-in title. That
            // is why only the else branch sets Title directly: the field default of 0 never passes
            // through the setter.
            if (!string.IsNullOrEmpty(ProtectedStorageHelper.UserName))
            {
                SelectedTabIndex = 1;
                Email = ProtectedStorageHelper.UserName;
            }
            else
            {
                Title = RenveDex.Properties.Resources.LoginWindowViewModel_LoginWindowViewModel_Welcome_to_Evmevo;
            }
            CreateAccountViewModel = new CreateAccountViewModel();

            // Registered with this as the receiver. Each step picks its title and creates any
            // child view model it needs, then SetCreateAccountProcessStatus applies visibility,
            // tab and step. A step with no case keeps the welcome title.
            EventManager.Instance.Register<CreateAccountProcessEvent>(this, args =>
            {
                var title = RenveDex.Properties.Resources.LoginWindowViewModel_LoginWindowViewModel_Welcome_to_Evmevo;
                switch (args.CreateAccountStep)
                {
                    case CreateAccountStep.Login:
                        title = RenveDex.Properties.Resources.LoginWindowViewModel_LoginWindowViewModel_Sign_In_to_Evmevo;
                        if (CreateAccountViewModel != null)
                        {
                            // The address just entered during account creation fills the sign-in
                            // form, and the old password is cleared.
                            Email = CreateAccountViewModel.WorkEmail;
                            Password = string.Empty;
                        }
                        break;
                    case CreateAccountStep.Create:
                        title = RenveDex.Properties.Resources.LoginWindowViewModel_LoginWindowViewModel_Welcome_to_Evmevo;
                        // A new CreateAccountViewModel replaces the old one, so returning to the
                        // Create step starts with an empty form.
                        CreateAccountViewModel = new CreateAccountViewModel();
                        break;
                    case CreateAccountStep.VerifyEmail:
                        title = RenveDex.Properties.Resources.LoginWindowViewModel_LoginWindowViewModel_Verify_Your_Email_Address;
                        // The sign-in fields are cleared, but the credentials carried by the event
                        // go to the verification view model.
                        Email = string.Empty;
                        Password = string.Empty;
                        VerifyEmailAddressViewModel = new VerifyEmailAddressViewModel(args.Email, args.Password);
                        break;
                    case CreateAccountStep.Invite:
                        title = RenveDex.Properties.Resources.LoginWindowViewModel_LoginWindowViewModel_Invite_Others;
                        InviteContactsViewModel = new InviteContactsViewModel();
                        break;
                }
                SetCreateAccountProcessStatus(title, args.CreateAccountStep);
            });
            // The backing field is assigned directly, so the DisplayName setter's config save does
            // not run during construction.
            _displayName = ConfigManager.AppSettings.DefaultJoinByPinName;
        }

        public string Email
        {
            get => _email;
            set
            {
                // Strings compare by value here, so assigning the same text raises no
                // notification.
                if (_email != value)
                {
                    _email = value;
                    this.RaisePropertyChanged(() => Email);
                }
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    this.RaisePropertyChanged(() => Title);
                }
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                if (_password != value)
                {
                    _password = value;
                    this.RaisePropertyChanged(() => Password);
                }
            }
        }

        public string LoginError
        {
            get => _loginError;
            set
            {
                // Unlike the other setters, this one raises a notification on every assignment,
                // even when the value is unchanged.
                _loginError = value;
                this.RaisePropertyChanged(() => LoginError);
            }
        }

        public bool LoggingIn
        {
            get => loggingIn;
            set
            {
                if (loggingIn != value)
                {
                    loggingIn = value;
                    this.RaisePropertyChanged(() => LoggingIn);
                }
            }
        }

        public bool IsSignInVisible
        {
            get => _isSignInVisible;
            set => SetValueAndRaiseEvent(ref _isSignInVisible, value, () => IsSignInVisible);
        }

        public bool IsJoinByPINVisible
        {
            get => _isJoinByPINVisible;
            set => SetValueAndRaiseEvent(ref _isJoinByPINVisible, value, () => IsJoinByPINVisible);
        }

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // SetTitle runs after every assignment and overwrites Title for tabs 0 and 1. A
                // Title set just before changing the tab is therefore replaced.
                SetValueAndRaiseEvent(ref _selectedTabIndex, value, () => SelectedTabIndex);
                SetTitle();
            }
        }

        public CreateAccountStep CreateAccountStep
        {
            get => _createAccountStep;
            set => SetValueAndRaiseEvent(ref _createAccountStep, value, () => CreateAccountStep);
        }

        public CreateAccountViewModel CreateAccountViewModel
        {
            get => _createAccountViewModel;
            set => SetValueAndRaiseEvent(ref _createAccountViewModel, value, () => CreateAccountViewModel);
        }

        public InviteContactsViewModel InviteContactsViewModel
        {
            get => _inviteContactsViewModel;
            set => SetValueAndRaiseEvent(ref _inviteContactsViewModel, value, () => InviteContactsViewModel);
        }

        public VerifyEmailAddressViewModel VerifyEmailAddressViewModel
        {
            get => _verifyEmailAddressViewModel;
            set => SetValueAndRaiseEvent(ref _verifyEmailAddressViewModel, value, () => VerifyEmailAddressViewModel);
        }

        public ICommand loginCommand
        {
            get
            {
                // Login can run only when Email and Password are both non-empty (see
                // CanExecuteLogin).
                return new DelegateCommand(OnLogin, CanExecuteLogin);
            }
        }

        public ICommand IdentitySignInCommand
        {
            get
            {
                return new DelegateCommand(OnIdentitySignIn, null);
            }
        }

        public ICommand PassAssist 
        {
            get 
            {

                return new DelegateCommand(() => LaunchPasswordAssist(), null);
            }
        }

        public ICommand PingIdentity
        {
            get
            {
                return new DelegateCommand(() => LaunchPingIdentity(), null);
            }
        }

        private void LaunchPingIdentity()
        {
            // The Uri(base, relative) constructor resolves PingIdentityUrl against relay_url by
            // standard relative rules. If the base path has no trailing slash, its last segment is
            // replaced. A relay_url that is not an absolute URI throws from the Uri constructor.
            var baseUri = new Uri(ConfigManager.AppSettings.relay_url);
            var combinedUri = new Uri(baseUri, ConfigManager.AppSettings.PingIdentityUrl);

            ProcessStartHelper.StartProcess(combinedUri.ToString(), "Error load browser...");
        }

        private void LaunchPasswordAssist()
        {

            // PasswordResetURL is used as a format string, and the environment suffix fills its
            // {0} placeholder.
            ProcessStartHelper.StartProcess(string.Format(ConfigManager.AppSettings.PasswordResetURL, EnvironmentHelper.GetEnvironmentSuffix()), "Error load browser...");
        }

        public ICommand JoinUsingPINCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Showing the panel keeps any PIN already typed. Only CancelJoinByPINCommand
                    // clears it.
                    NeedDisplayPIN = true;

                    Title = RenveDex.Properties.Resources.LoginWindowViewModel_JoinUsingPINCommand_Join_Meeting;
                    IsJoinByPINVisible = true;
                });
            }
        }

        public ICommand CancelJoinByPINCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The PIN is cleared before the panel hides, so reopening starts empty.
                    // SetTitle restores the title of the current tab.
                    PIN = string.Empty;
                    IsJoinByPINVisible = false;
                    SetTitle();
                });
            }
        }

        public ICommand StartCreateAccountCommand
        {
            get
            {
                return new DelegateCommand(OnStartCreateAccount);
            }
        }

        private void OnStartCreateAccount()
        {
            // The status change moves to tab 0 first. A fresh form then replaces the old one, and
            // the static flag marks that verification, if reached, did not start from a failed
            // login.
            SetCreateAccountProcessStatus(RenveDex.Properties.Resources.LoginWindowViewModel_LoginWindowViewModel_Welcome_to_Evmevo, CreateAccountStep.Create);
            CreateAccountViewModel = new CreateAccountViewModel();
            IsVerifyEmailFromLogin = false;
        }

        public ICommand StartSignInCommand
        {
            get
            {
                return new DelegateCommand(OnStartSignIn);
            }
        }

        private void OnStartSignIn()
        {
            SetCreateAccountProcessStatus(RenveDex.Properties.Resources.LoginWindowViewModel_LoginWindowViewModel_Sign_In_to_Evmevo, CreateAccountStep.Login);
        }

        public ICommand ContactCustomerCareCommand
        {
            get
            {
                return new DelegateCommand(ContactCustomerCare);
            }
        }

        private void ContactCustomerCare()
        {
            WindowManager.Instance.ShowModalWindow(typeof(ContactCustomerCareViewModel));
        }

        public ICommand SignInWithPingIdentityCommand
        {
            get
            {
                return new DelegateCommand(OnSignInWithPingIdentity);
            }
        }

        private void OnSignInWithPingIdentity()
        {
            WindowManager.Instance.ShowModalWindow(typeof(SignInWithPingIdentityViewModel));
        }

        public ICommand ActivatedCommand
        {
            get
            {
                return new DelegateCommand(OnActivated);
            }
        }

        private void OnActivated()
        {
            // Retries only while the verification step is showing, which means sign-in is hidden
            // and a verification view model exists.
            if (!IsSignInVisible && CreateAccountStep == CreateAccountStep.VerifyEmail && VerifyEmailAddressViewModel != null)
            {
                VerifyEmailAddressViewModel.TryLogin(false);
            }
        }

        private void SetTitle()
        {
            // Only indexes 0 and 1 have titles. Any other index leaves Title as it was.
            if (SelectedTabIndex == 0)
            {
                Title = RenveDex.Properties.Resources.LoginWindowViewModel_LoginWindowViewModel_Welcome_to_Evmevo;
            }
            else if (SelectedTabIndex == 1)
            {
                Title = RenveDex.Properties.Resources.LoginWindowViewModel_LoginWindowViewModel_Sign_In_to_Evmevo;
            }
        }

        #region Join By PIN

        public bool NeedDisplayPIN
        {
            get => _needDisplayPIN;
            set => SetValueAndRaiseEvent(ref _needDisplayPIN, value, () => NeedDisplayPIN);
        }

        public string PIN
        {
            get => _pin;
            set => SetValueAndRaiseEvent(ref _pin, value, () => PIN);
        }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                SetValueAndRaiseEvent(ref _displayName, value, () => DisplayName);
                // Each assignment writes the name to the app settings and saves them. The next
                // window then starts with it through the constructor.
                ConfigManager.AppSettings.DefaultJoinByPinName = value;
                ConfigManager.Save();
            }
        }

        public ICommand AnonymousSignIn
        {
            get
            {
                return new DelegateCommand(DoAnonymousSignIn, CanExecuteJoinByPIN);
            }
        }

        private bool CanExecuteJoinByPIN()
        {
            // Both the PIN and a display name must be non-empty before anonymous join can run.
            return !string.IsNullOrEmpty(PIN) && !string.IsNullOrEmpty(DisplayName);
        }

        public bool IsNotBusy
        {
            get => _isNotBusy;
            set => SetValueAndRaiseEvent(ref _isNotBusy, value, () => IsNotBusy);
        }

        public bool NeedQuitAppAfterLeaveCall { get; set; }

        private void DoAnonymousSignIn()
        {
            LogManager.Instance.LogInfo("Login: Trying anonymous signin with PIN.", false);
            // IsNotBusy stays false until one of the two callbacks restores it. The error callback
            // passes this method itself to HandleAnonymousLoginError as the action to retry.
            IsNotBusy = false;
            UserManager.Instance.AnonymousLogin(PIN, DisplayName, 
                (AnonymousSession session) =>
                {
                    IsNotBusy = true;
                },
                (IEvmevoRepositoryError err) =>
                {
                    IsNotBusy = true;
                    LoginHelper.HandleAnonymousLoginError(err, PIN, DoAnonymousSignIn);
                }, NeedQuitAppAfterLeaveCall);
        }

        #endregion

        private void OnLogin()
        {
            // Busy and logging-in states are set and any old inline error is cleared before the
            // request. The callbacks read _email and _password when they run, not when this method
            // starts.
            IsNotBusy = false;
            LoggingIn = true;
            LoginError = string.Empty;
            LoginHelper.TryLogin(_email, _password, () =>
            {
                // LoggingIn is not reset on success. The credentials are stored, the verify-email
                // flag is cleared and saved, and then LoginCompletedEvent is sent.
                IsNotBusy = true;
                ProtectedStorageHelper.UserName = _email;
                ProtectedStorageHelper.Password = _password;
                ConfigManager.AppSettings.VerifyEmail = false;
                ConfigManager.Save();
                EventManager.Instance.Send(new LoginCompletedEvent());
            },
                err =>
                {
                    IsNotBusy = true;
                    LoggingIn = false;

                    // Error branches are checked in order and each one returns, so the first match
                    // decides. The order is email verification, account state, device limit, HTTP
                    // 401, and finally reachability diagnostics.
                    if (Session.IsEmailNeedsVerificationError(err))
                    {
                        VerifyEmailAddressViewModel = new VerifyEmailAddressViewModel(
                            _email,
                            _password);
                        // The email id to verify is taken from the error, not from anything the
                        // user entered.
                        VerifyEmailAddressViewModel.EmailId = Session.EmailIdToVerify(err);
                        
                        //User was created, but not logged in. This flow more closely matches the Windows flow (where the user allocates the session)
                        ProtectedStorageHelper.UserName = _email;
                        ProtectedStorageHelper.Password = _password;
                        // The credentials and the verify-email flag are saved even though no
                        // session exists.
                        ConfigManager.AppSettings.VerifyEmail = true;
                        ConfigManager.Save();

                        IsVerifyEmailFromLogin = true;
                        
                        SetCreateAccountProcessStatus(RenveDex.Properties.Resources.LoginWindowViewModel_LoginWindowViewModel_Verify_Your_Email_Address, CreateAccountStep.VerifyEmail);
                        return;
                    }

                    // Deactivated, unregistered and suspended accounts all show the same generic
                    // sign-in-failed dialog.
                    if (Session.IsAccountDeactiviatedError(err) || Session.IsAccountNotRegisteredError(err) || Session.IsAccountSuspendedError(err))
                    {
                        ShowSignInFailedDialog();
                        return;
                    }

                    if (Session.IsLimitedLoginDevices(err))
                    {
                        // The whitelist token carried by the error is passed to the device-limit
                        // dialog.
                        LimitedLoginDevicesHelper.ShowLimitedLoginDevicesDialog(this, err.GetWhitelistTokenFromError());
                        
                        return;
                    }

                    if (err.Code == 401)
                    {
                        // A 401 whose message contains "registration_incomplete" shows an inline
                        // error. Any other 401 shows the sign-in-failed dialog.
                        if (err.Message.Contains("registration_incomplete"))
                        {
                            LoginError = RenveDex.Properties.Resources.ResourceManager.GetString("ErrorRegistrationIncomplete");
                        }
                        else
                        {
                            ShowSignInFailedDialog();
                        }
                        return;
                    }

                    // Any error not matched above runs the reachability tests. Their effect and
                    // cause become the body of the connection-failed dialog.
                    var result = ReachabilityManager.Instance.executeTestsAfterFailedLogin(err);

                    String title = RenveDex.Properties.Resources.ResourceManager.GetString("ConnectionFailed");
                    String type = result.getErrorEffect();
                    String cause = result.getErrorCause();

                    DialogHelper.Instance.ShowDialogEx(
                            this,
                            title,
                            type,
                            cause,
                            new string[] { RenveDex.Properties.Resources.LoginWindowViewModel_OnLogin_Close },
                            icon: DialogHelper.ErrorIcon);
                });
        }

        private void OnIdentitySignIn()
        {
            WindowManager.Instance.ShowWindow(typeof(IdentityLoginViewModel));
        }
        
        private void ShowSignInFailedDialog()
        {
            DialogHelper.Instance.ShowDialogEx(
                this,
                RenveDex.Properties.Resources.LoginWindowViewModel_ShowSignInFailedDialog_Sign_In_Failed,
                Properties.Resources.LoginWindowViewModel_ShowSignInFailedDialog_Check_the_email_address_and_password_combination_and_try_again_,
                null,
                new string[] { RenveDex.Properties.Resources.LoginWindowViewModel_ShowSignInFailedDialog_OK },
                icon: DialogHelper.ErrorIcon);
        }

        private bool CanExecuteLogin()
        {
            return !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(Password);
        }

        /// <summary>
        /// Title is set first. For Login and Create, the tab setter's SetTitle then overrides it
        /// with that tab's title. For Invite and VerifyEmail, sign-in is hidden and the title
        /// passed in stays. The step property is assigned last, after visibility and tab.
        /// </summary>
        private void SetCreateAccountProcessStatus(string title, CreateAccountStep createAccountStep)
        {
            Title = title;
            switch (createAccountStep)
            {
                case CreateAccountStep.Login:
                    IsSignInVisible = true;
                    SelectedTabIndex = 1;
                    break;
                case CreateAccountStep.Create:
                    IsSignInVisible = true;
                    SelectedTabIndex = 0;
                    break;
                case CreateAccountStep.Invite:
                    IsSignInVisible = false;
                    break;
                case CreateAccountStep.VerifyEmail:
                    IsSignInVisible = false;
                    break;
            }
            CreateAccountStep = createAccountStep;
        }
    }
}
