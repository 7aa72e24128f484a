/*
 * Collects a Ping Identity domain and starts browser sign-in through the relay. The field starts
 * with the saved default domain. OK rejects a blank or whitespace entry with an error dialog and
 * leaves the window open. Otherwise it saves the domain as the new default, opens the sign-in
 * address and closes the window.
 */
using System.Windows.Input;
using RenveDex.Helpers;
using RenveDex.Managers;
using System;
using System.Linq.Expressions;
using RenveDex.ViewModels;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    public class SignInWithPingIdentityViewModel : BaseViewModel
    {
        public string _domain;
        public string Domain
        {
            get { return _domain; }
            set
            {
                SetValueAndRaiseEvent(ref _domain, value, (() => Domain));
            }
        }

        public SignInWithPingIdentityViewModel()
        {
            Domain = ConfigManager.AppSettings.DefaultPingDomain;
        }

        public ICommand OKCommand
        {
            get
            {
                return new DelegateCommand(SignInWithPingIdentity);
                
            }
        }

        private void SignInWithPingIdentity()
        {
            if (string.IsNullOrWhiteSpace(Domain))
            {
                DialogHelper.Instance.ShowDialogEx(null, Resources.SignInWithPingIdentityViewModel_SignInWithPingIdentity_Error,
                    Resources.SignInWithPingIdentityViewModel_SignInWithPingIdentity_No_domain_name_entered_, string.Empty,
                    new[] { Resources.SignInWithPingIdentityViewModel_SignInWithPingIdentity_OK }, DialogHelper.ErrorIcon, null, null, null);
            }
            else
            {
                // Writing the domain back makes the constructor pre-fill it the next time this
                // window opens.
                ConfigManager.AppSettings.DefaultPingDomain = Domain;
                ConfigManager.Save();

                // The relative PingIdentityUrl is resolved against relay_url under the usual Uri
                // rules. The result is then used as a format string, with Domain filling its {0}
                // placeholder.
                var relayLoginUri = new Uri(new Uri(ConfigManager.AppSettings.relay_url), ConfigManager.AppSettings.PingIdentityUrl);
                ProcessStartHelper.StartProcess(string.Format(relayLoginUri.ToString(), Domain),
                    "Error load browser...");
                CloseWindow();
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new DelegateCommand(CloseWindow);
            }
        }

        private void CloseWindow()
        {
            WindowManager.Instance.CloseWindow(typeof(SignInWithPingIdentityViewModel));
        }
    }
}
