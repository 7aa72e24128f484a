/*
 * Backs a sign-up form. Bound string properties collect the user's details, and the CreateAccount
 * command stays enabled only while five of them are non-blank. That command sends a SignUp record
 * through EvmevoRepository; the success callback announces the verify-email step, and the error
 * callback turns the server's error into validation state. That state lives in IsEmailInvalid,
 * IsPasswordInvalid and the FailedPassword* flags, which the IDataErrorInfo indexer reads to build
 * message text for WorkEmail and Password. Editing either of those two fields wipes its own state.
 * The other commands open browser pages, move the account flow to another step through
 * EventManager, or open a modal window.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Properties;
using RenveDex.Controls;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Validation here is not local: the only messages the indexer produces come from flags set out
    /// of a failed server response, not from checks on the typed text.
    /// </summary>
    public class CreateAccountViewModel : BaseViewModel, IDataErrorInfo
    {
        private string _firstName = string.Empty;
        private string _lastName = string.Empty;
        private string _companyName = string.Empty;
        private string _phoneNumber = string.Empty;
        private string _workEmail = string.Empty;
        private string _password = string.Empty;
        private string _errorMessage = string.Empty;
        /// <summary>
        /// Starts true. OnCreateAccount sets it false before the request, and both the success and
        /// the error callback set it back to true.
        /// </summary>
        private bool _isNotBusy = true;

        #region Data Bindable Properties

        public string FirstName
        {
            get { return _firstName; }
            set { SetValueAndRaiseEvent(ref _firstName, value, () => FirstName); }
        }

        public string LastName
        {
            get { return _lastName; }
            set { SetValueAndRaiseEvent(ref _lastName, value, () => LastName); }
        }

        public string CompanyName
        {
            get { return _companyName; }
            set { SetValueAndRaiseEvent(ref _companyName, value, () => CompanyName); }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { SetValueAndRaiseEvent(ref _phoneNumber, value, () => PhoneNumber); }
        }

        public string WorkEmail
        {
            get { return _workEmail; }
            // When the email actually changes, any server-reported email error is cleared before
            // the new value is stored, so the old message stops showing. Because of the inequality
            // check, re-assigning the same text leaves the error in place.
            set
            {
                if (value != _workEmail)
                {
                    ClearEmailValidation();
                }

                SetValueAndRaiseEvent(ref _workEmail, value, () => WorkEmail);
            }
        }

        public string Password
        {
            get { return _password; }
            // Mirrors WorkEmail: a real change clears every password rule flag and the minimum
            // length before the new value is stored, while the same text keeps the current error.
            set
            {
                if (value != _password)
                {
                    ClearPasswordValidation();
                }

                SetValueAndRaiseEvent(ref _password, value, () => Password);
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetValueAndRaiseEvent(ref _errorMessage, value, () => ErrorMessage); }
        }

        public bool IsNotBusy
        {
            get { return _isNotBusy; }
            set { SetValueAndRaiseEvent(ref _isNotBusy, value, () => IsNotBusy); }
        }

        /// <summary>
        /// Set only from a server error by UpdatePasswordValidation and reset by
        /// ClearPasswordValidation. GetPasswordValidationError returns an empty message whenever
        /// this is false.
        /// </summary>
        public bool IsPasswordInvalid { get; private set; }

        public bool IsEmailInvalid { get; private set; }

        /// <summary>
        /// These auto-properties raise no change notification of their own.
        /// UpdatePasswordValidation and ClearPasswordValidation raise Password's change instead,
        /// after writing all of them.
        /// </summary>
        public int PasswordMinLength { get; private set; }
        public bool FailedPasswordLengthRule { get; private set; }
        public bool FailedPasswordLowercaseRule { get; private set; }
        public bool FailedPasswordUppercaseRule { get; private set; }
        public bool FailedPasswordNumberRule { get; private set; }
        public bool FailedPasswordSpecialCharacterRule { get; private set; }

        #endregion

        #region Commands

        /// <summary>
        /// Each read builds a fresh DelegateCommand; the command holds no state between uses.
        /// </summary>
        public ICommand TermsAssist
        {
            get
            {
                return new DelegateCommand(LaunchTermsAssist);
            }
        }

        private void LaunchTermsAssist()
        {
            string url = ConfigManager.AppSettings.TermsUrl;
            ProcessStartHelper.StartProcess(url, "Error load browser...");
        }

        public ICommand CreateAccount
        {
            get
            {
                // CanExecuteCreateAccount decides whether this command is enabled.
                return new DelegateCommand(OnCreateAccount, CanExecuteCreateAccount);
            }
        }

        private void OnCreateAccount()
        {
            // Marked busy first so the form reads as busy for the whole request; each callback
            // clears the flag again.
            IsNotBusy = false;
            // PhoneNumber is copied even though CanExecuteCreateAccount never checks it, so it may
            // be empty. Terms is always sent as the fixed string "1".
            var signUp = new SignUp
            {
                Email = WorkEmail,
                FirstName = FirstName,
                CompanyName = CompanyName,
                PhoneNumber = PhoneNumber,
                LastName = LastName,
                Terms = "1",
                Password = Password
            };

            EvmevoRepository<SignUp>.Instance.Create(signUp, (ok) =>
            {
                // On success the current time is stored as LastOnboardTaskCheck and the settings
                // are saved before the next step is announced.
                ConfigManager.AppSettings.LastOnboardTaskCheck = DateTime.Now;
                ConfigManager.Save();
                // The VerifyEmail event carries the email and password that were just submitted,
                // so whatever handles the next step receives the same credentials.
                EventManager.Instance.Send(new CreateAccountProcessEvent()
                {
                    CreateAccountStep = CreateAccountStep.VerifyEmail,
                    Email = signUp.Email,
                    Password = signUp.Password
                });
                IsNotBusy = true;
            }, (err) =>
            {
                IsNotBusy = true;
                // Both updates run before any branch is chosen, so the flags the dialogs and the
                // indexer read already match this response.
                UpdateEmailValidation(err);
                UpdatePasswordValidation(err);
                if (err.IsEmailTakenError())
                {
                    var dialog = DialogHelper.Instance;
                    dialog.ShowDialogEx(null,
                        Resources.CreateAccountViewModel_OnCreateAccount_Email_Already_Registered,
                        string.Format(
                            Resources
                                .CreateAccountViewModel_OnCreateAccount_An_account_with__0__already_exists__Would_you_like_to_recover_your_password_or_sign_in_to_this_account_,
                            signUp.Email),
                        null,
                        new[]
                        {
                            Resources.CreateAccountViewModel_OnCreateAccount_Recover_Password,
                            Resources.CreateAccountViewModel_OnCreateAccount_Sign_In,
                            Resources.CreateAccountViewModel_OnCreateAccount_Cancel
                        },
                        DialogHelper.QuestionIcon,
                        index =>
                        {
                            // Button indexes follow the array order above: 0 opens the
                            // password-reset page, with PasswordResetURL formatted using the
                            // environment suffix; 1 sends the Login step. Index 2 (Cancel), or any
                            // other value, does nothing.
                            switch (index)
                            {
                                case 0:
                                    ProcessStartHelper.StartProcess(
                                        string.Format(
                                            ConfigManager.AppSettings.PasswordResetURL,
                                            EnvironmentHelper.GetEnvironmentSuffix()
                                        ),
                                        "Error load browser...");
                                    break;
                                case 1:
                                    EventManager.Instance.Send(new CreateAccountProcessEvent()
                                    {
                                        CreateAccountStep = CreateAccountStep.Login
                                    });
                                    break;
                            }
                        });
                }

                else if (err.HasFailedAnyOfThePasswordRules())
                {
                    // True when the server reports a failed password rule but none of the five
                    // rule checks reports a failure. Example: HasFailedAnyOfThePasswordRules
                    // returns true while every HasPassed* returns true, so all five flags are
                    // false. The indexer could then show only its header line, so a general dialog
                    // is shown instead. When at least one flag is set, no dialog appears and the
                    // per-rule text reaches the user only through the Password binding.
                    var isSettingEmpty = !FailedPasswordLengthRule &&
                                         !FailedPasswordLowercaseRule &&
                                         !FailedPasswordNumberRule &&
                                         !FailedPasswordSpecialCharacterRule &&
                                         !FailedPasswordUppercaseRule;
                    if (IsPasswordInvalid && isSettingEmpty)
                    {
                        DialogHelper.Instance.ShowDialogEx(null,
                            Resources.PasswordNotSecureTitle,
                            Resources.PasswordNotSecureMessage,
                            Resources.EvmevoUpgradeAdvice,
                            new[]
                            {
                                Resources.CreateAccountViewModel_OnCreateAccount_OK
                            },
                            DialogHelper.ErrorIcon);
                    }
                }
                else
                {
                    // Errors that are neither email-taken nor password-rule failures are logged
                    // and then passed to ShowGeneralError.
                    LogManager.Instance.LogError("Error signup..." + err.Message);
                    err.ShowGeneralError(true);
                }
            });


        }

        public ICommand CancelCreateAccount
        {
            get
            {
                return new DelegateCommand(OnCancelCreateAccount);
            }
        }

        /// <summary>
        /// Sends the Create step. OnSignIn reuses this, so signing in and cancelling lead to the
        /// same step.
        /// </summary>
        private void OnCancelCreateAccount()
        {
            EventManager.Instance.Send(new CreateAccountProcessEvent()
            {
                CreateAccountStep = CreateAccountStep.Create
            });
        }

        public ICommand SignInCommand
        {
            get
            {
                return new DelegateCommand(OnSignIn);
            }
        }
        private void OnSignIn()
        {
            OnCancelCreateAccount();
        }

        public ICommand RecoverPasswordCommand
        {
            get
            {
                return new DelegateCommand(OnRecoverPassword);
            }
        }

        /// <summary>
        /// Opens the same formatted reset URL as button 0 of the email-taken dialog.
        /// </summary>
        private void OnRecoverPassword()
        {
            ProcessStartHelper.StartProcess(
                            string.Format(
                                ConfigManager.AppSettings.PasswordResetURL,
                                EnvironmentHelper.GetEnvironmentSuffix()
                            ),
                            "Error load browser...");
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

        /// <summary>
        /// IsNullOrWhiteSpace treats text made only of spaces as missing. PhoneNumber is not part
        /// of this check.
        /// </summary>
        private bool CanExecuteCreateAccount()
        {
            return
                !string.IsNullOrWhiteSpace(FirstName) &&
                !string.IsNullOrWhiteSpace(LastName) &&
                !string.IsNullOrWhiteSpace(WorkEmail) &&
                !string.IsNullOrWhiteSpace(Password) &&
                !string.IsNullOrWhiteSpace(CompanyName);
        }

        #endregion

        #region Data Validation IDataErrorInfo

        public string Error { get; private set; }

        /// <summary>
        /// Each lookup for Password or WorkEmail recomputes that field's message, stores it in
        /// Error and raises Error's change before returning it.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                switch (propertyName)
                {
                    case "Password":
                        Error = GetPasswordValidationError();
                        break;
                    case "WorkEmail":
                        Error = GetEmailValidationError();
                        break;
                }

                RaisePropertyChanged(() => Error);
                return Error;
            }
        }


        /// <summary>
        /// The email counts as invalid if the server reports it taken or reports any other email
        /// error. Raising WorkEmail's change lets a binding ask the indexer for the new message.
        /// </summary>
        private void UpdateEmailValidation(IEvmevoRepositoryError errorRepository)
        {
            var emailHasError = errorRepository.HasEmailErrors();
            var emailTaken = errorRepository.IsEmailTakenError();

            IsEmailInvalid = emailTaken || emailHasError;
            RaisePropertyChanged(() => IsEmailInvalid);
            RaisePropertyChanged(() => WorkEmail);
        }

        /// <summary>
        /// Returns early when no password rule failed. Any old flags are then left as they are, but
        /// they are not read, because GetPasswordValidationError returns empty while
        /// IsPasswordInvalid is false.
        /// </summary>
        private void UpdatePasswordValidation(IEvmevoRepositoryError errorRepository)
        {
            IsPasswordInvalid = errorRepository.HasFailedAnyOfThePasswordRules();
            if (!IsPasswordInvalid)
            {
                return;
            }

            PasswordMinLength = errorRepository.GetPasswordMinLength();
            // Each server "passed" result is inverted into a "failed" flag. PasswordMinLength is
            // kept so it can be placed into the length message.
            FailedPasswordLengthRule = errorRepository.HasPassedPasswordLengthRule() == false;
            FailedPasswordNumberRule = errorRepository.HasPassedPasswordNumberRule() == false;
            FailedPasswordLowercaseRule = errorRepository.HasPassedPasswordLowercaseRule() == false;
            FailedPasswordSpecialCharacterRule = errorRepository.HasPassedPasswordSpecialCharacterRule() == false;
            FailedPasswordUppercaseRule = errorRepository.HasPassedPasswordUppercaseRule() == false;
            RaisePropertyChanged(() => Password);
        }

        /// <summary>
        /// Nothing is raised when no email error is set, so ordinary typing sends no extra
        /// notifications.
        /// </summary>
        private void ClearEmailValidation()
        {
            if (!IsEmailInvalid)
            {
                return;
            }

            IsEmailInvalid = false;
            RaisePropertyChanged(() => IsEmailInvalid);
            RaisePropertyChanged(() => WorkEmail);
        }

        /// <summary>
        /// Resets the minimum length to 0 and all five flags to false, then raises a single
        /// Password change.
        /// </summary>
        private void ClearPasswordValidation()
        {
            if (!IsPasswordInvalid)
            {
                return;
            }

            IsPasswordInvalid = false;
            PasswordMinLength = 0;
            FailedPasswordLengthRule = false;
            FailedPasswordNumberRule = false;
            FailedPasswordLowercaseRule = false;
            FailedPasswordSpecialCharacterRule = false;
            FailedPasswordUppercaseRule = false;
            RaisePropertyChanged(() => Password);
        }

        /// <summary>
        /// Builds the message as lines: a header, then one line per failed rule in a fixed order
        /// (length, lowercase, uppercase, number, special character). Example: with a minimum
        /// length of 8 and only the length and number rules failed, the text is the header, the
        /// length line formatted with 8, and the number line. Because AppendLine is used, the text
        /// ends with a newline.
        /// </summary>
        private string GetPasswordValidationError()
        {
            if (!IsPasswordInvalid)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            sb.AppendLine(Resources.PasswordNotSecureMessage);
            if (FailedPasswordLengthRule)
            {
                sb.AppendLine(string.Format(Resources.PasswordSecureLength, PasswordMinLength));
            }

            if (FailedPasswordLowercaseRule)
            {
                sb.AppendLine(Resources.PasswordSecureLowercase);
            }

            if (FailedPasswordUppercaseRule)
            {
                sb.AppendLine(Resources.PasswordSecureUppercase);
            }

            if (FailedPasswordNumberRule)
            {
                sb.AppendLine(Resources.PasswordSecureNumber);
            }

            if (FailedPasswordSpecialCharacterRule)
            {
                sb.AppendLine(Resources.PasswordSecureSpecialCharacter);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The email message is always the same two resource lines, whatever the server's reason
        /// was.
        /// </summary>
        private string GetEmailValidationError()
        {
            if (!IsEmailInvalid)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            sb.AppendLine(Resources.CreateAccountViewModel_OnCreateAccount_Invalid_Email_Address);
            sb.AppendLine(Resources.CreateAccountViewModel_OnCreateAccount_Enter_a_valid_email_address_);
            return sb.ToString();
        }

        #endregion
    }
}
