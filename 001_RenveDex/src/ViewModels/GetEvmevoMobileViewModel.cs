/*
 * Sends a text to a phone number the user types, by creating an SmsMessage through
 * EvmevoRepository with BodyTo set to download_mobile_app. The command is enabled only when the
 * trimmed number is non-empty. Running it marks the view busy, and both callbacks clear the busy
 * state before showing a dialog. On success, the number is also emptied. An unprocessable-entity
 * error is reported as an invalid number, and any other error as a failure that names the number.
 */
namespace RenveDex.ViewModels
{
    using Controls;
    using Helpers;
    using Managers;
    using Models;
    using Models.Repositories;
    using System;
    using System.Windows.Input;

    public class GetEvmevoMobileViewModel : BaseViewModel
    {
        private string _phoneNumber = string.Empty;

        private bool _isNotBusy = true;

        public string PhoneNumber
        {
            get
            {
                return this._phoneNumber;
            }

            set
            {
                SetValueAndRaiseEvent(ref _phoneNumber, value, () => PhoneNumber);
            }
        }

        public bool IsNotBusy
        {
            get
            {
                return this._isNotBusy;
            }

            set
            {
                SetValueAndRaiseEvent(ref _isNotBusy, value, () => IsNotBusy);
            }
        }

        public ICommand GetEvmevoMobileCommand
        {
            get
            {
                return new DelegateCommand(SendSMSMessage, CanExecute);
            }
        }

        private void SendSMSMessage()
        {
            // Set false before the request, and each callback sets it back to true.
            IsNotBusy = false;
            SmsMessage mess = new SmsMessage()
            {
                BodyTo = "download_mobile_app",
                To = PhoneNumber
            };

            // To is the number exactly as typed, with any surrounding spaces that CanExecute
            // trimmed only for its check.
            EvmevoRepository<SmsMessage>.Instance.Create(mess,
                (SmsMessage ok) =>
                {
                    IsNotBusy = true;
                    LogManager.Instance.LogInfo("Successfully sent sms.");
                    string content = string.Format("A text message has been sent to your phone.");
                    // Clearing the number also makes CanExecute return false, so another send
                    // needs a newly typed number.
                    PhoneNumber = string.Empty;
                    DialogHelper.Instance.ShowDialogEx(
                          this,
                          Properties.Resources.GetEvmevoMobileViewModel_SendSMSMessage_Text_Message_Sent,
                          content,
                          null,
                          new string[] { Properties.Resources.GetEvmevoMobileViewModel_SendSMSMessage_OK }, DialogHelper.InfoIcon);
                },
                (IEvmevoRepositoryError err) =>
                {
                    IsNotBusy = true;
                    // For the invalid-number dialog, the message goes in the fourth argument and
                    // the content is null, the reverse of the success dialog's layout.
                    if (err.IsUnprocessableEntityError())
                    {
                        LogManager.Instance.LogError("Invalid phone number");
                        DialogHelper.Instance.ShowDialogEx(
                            this,
                            Properties.Resources.GetEvmevoMobileViewModel_SendSMSMessage_Sms_failure,
                            null,
                            Properties.Resources.GetEvmevoMobileViewModel_SendSMSMessage_Invalid_phone_number_,
                            new string[] { Properties.Resources.GetEvmevoMobileViewModel_SendSMSMessage_OK },
                            DialogHelper.ErrorIcon);
                    }
                    else
                    {
                        LogManager.Instance.LogError("Failed to send sms to the provided phone number.");
                        // PhoneNumber still holds the number that was sent, because only the
                        // success path clears it.
                        DialogHelper.Instance.ShowDialogEx(
                            this,
                            Properties.Resources.GetEvmevoMobileViewModel_SendSMSMessage_Sms_failure,
                            null,
                            "Failed to send sms to " + PhoneNumber,
                            new string[] { Properties.Resources.GetEvmevoMobileViewModel_SendSMSMessage_OK },
                            DialogHelper.ErrorIcon);
                    }
                }, true);
        }

        private bool CanExecute()
        {
            // Trims before the empty check, so "   " counts as empty. " 12", for example, passes
            // and is sent untrimmed.
            return !string.IsNullOrEmpty(PhoneNumber.Trim());
        }
    }
}
