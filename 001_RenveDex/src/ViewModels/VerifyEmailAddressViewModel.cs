/*
 * Drives the verify-email step of account creation by retrying sign-in with the credentials just
 * entered. The constructor tries a login at once. Success moves the flow on to the Invite step. An
 * email-needs-verification error saves the credentials to protected storage, sets the VerifyEmail
 * setting and records the EmailId needed for resending. NextCommand retries the login and offers a
 * resend when the email is still unverified. ResendEmailCommand requests a new verification email,
 * and PreviousCommand sends the flow back. IsNotBusy is false while a login attempt is running and
 * returns to true in either callback.
 */
using System.Windows.Input;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using System.Linq.Expressions;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
	public class VerifyEmailAddressViewModel : BaseViewModel
	{
        private string _emailId;
        /// <summary>
        /// This is kept only to retry the login and is not exposed as a property.
        /// </summary>
        private string password = string.Empty;

        private string _emailAddress = string.Empty;
        public string EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                SetValueAndRaiseEvent(ref _emailAddress, value, (() => EmailAddress));
            }
        }

        public string EmailId
        {
            get { return _emailId; }
            set { SetValueAndRaiseEvent(ref _emailId, value, (() => EmailId)); }
        }

        private bool _isNotBusy = true;
        public bool IsNotBusy
        {
            get { return _isNotBusy; }
            set
            {
                SetValueAndRaiseEvent(ref _isNotBusy, value, (() => IsNotBusy));
            }
        }

        public VerifyEmailAddressViewModel(string email, string pass)
        {
            IsNotBusy = false;
            EmailAddress = email;
            password = pass;

            LoginHelper.TryLogin(email, password, () =>
            {
                EventManager.Instance.Send(new CreateAccountProcessEvent()
                {
                    CreateAccountStep = CreateAccountStep.Invite
                });
                IsNotBusy = true;
            }, (err) =>
            {
                // Unlike TryLogin, this first attempt shows no dialog. It only prepares state so
                // that a later retry or resend can work.
                if (err.IsEmailNeedsVerificationError())
                {
                    EmailId = err.EmailIdToVerify();
                    ProtectedStorageHelper.UserName = email;
                    ProtectedStorageHelper.Password = password;

                    ConfigManager.AppSettings.VerifyEmail = true;
                    ConfigManager.Save();
                }
                IsNotBusy = true;
            });
        }

        public ICommand NextCommand
        {
            get
            {
                return new DelegateCommand(OnNext);
            }
        }

        private void OnNext()
        {
            TryLogin();
        }
        /// <summary>
        /// needShowDialog false suppresses the not-verified dialog and also skips recording
        /// EmailId, since both sit in the same branch. The limited-devices handling still runs.
        /// </summary>
        public void TryLogin(bool needShowDialog = true)
        {
            IsNotBusy = false;
            LoginHelper.TryLogin(EmailAddress, password, () =>
            {
                EventManager.Instance.Send(new CreateAccountProcessEvent()
                {
                    CreateAccountStep = CreateAccountStep.Invite
                });
                IsNotBusy = true;
            }, (err) =>
            {
                if (needShowDialog && err.IsEmailNeedsVerificationError())
                {
                    EmailId = err.EmailIdToVerify();
                    DialogHelper.Instance.ShowDialogEx(null, "Error",
                        "Email Not Verified",
                        "Check your email and click on the \"Verify\" button\r\nin the email to finish creating your account.",
                        new[] { "Resend Email", "OK" }, DialogHelper.InfoIcon,
                        (result) =>
                        {
                            // Result 0 is the first button, Resend Email. Choosing OK does nothing
                            // more.
                            if (result == 0)
                            {
                                OnResendEmail();
                            }
                        }, null, 1);
                }

                IsNotBusy = true;

                // When the account has reached its device limit, the flow returns to the Login
                // step and a limited-login dialog opens with the whitelist token from the error.
                if (err.IsLimitedLoginDevices())
                {
                    EventManager.Instance.Send(new CreateAccountProcessEvent()
                    {
                        CreateAccountStep = CreateAccountStep.Login
                    });
                    LimitedLoginDevicesHelper.ShowLimitedLoginDevicesDialog(this, err.GetWhitelistTokenFromError());
                }
            });
        }

        public ICommand PreviousCommand
        {
            get
            {
                return new DelegateCommand(OnPrevious);
            }
        }

        /// <summary>
        /// The static flag tells whether this step was reached from the login window, which decides
        /// whether going back leads to Login or to Create.
        /// </summary>
        private void OnPrevious()
        {
            if(LoginWindowViewModel.IsVerifyEmailFromLogin)
                EventManager.Instance.Send(new CreateAccountProcessEvent() { CreateAccountStep = CreateAccountStep.Login });
            else
                EventManager.Instance.Send(new CreateAccountProcessEvent() { CreateAccountStep = CreateAccountStep.Create });
            
        }

        public ICommand ResendEmailCommand
        {
            get
            {
                return new DelegateCommand(OnResendEmail);
            }
        }

        private void OnResendEmail()
        {
            // EmailId is only set after a login fails for an unverified email, so before that a
            // resend request does nothing.
            if (!string.IsNullOrEmpty(EmailId))
            {
                var emailVerfication = new EmailPrivateVerfication()
                {
                    EmailId = EmailId
                };
                EvmevoRepository<EmailPrivateVerfication>.Instance.Create(emailVerfication, (ok) =>
                {
                    LogManager.Instance.LogInfo("Successfully resend email...");
                    DialogHelper.Instance.ShowDialogEx(null, "Resend Email Successful",
                        string.Format("We have resent your verification email to {0}", EmailAddress), null,
                        new[] { "OK" }, DialogHelper.InfoIcon, null, null, null);
                }, (err) =>
                {
                    LogManager.Instance.LogError("Error resending email...");
                    err.ShowGeneralError();
                });
            }
        }
	}
}
