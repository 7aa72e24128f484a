/*
 * Builds meeting dial-in text from the current user's profile, reports whether a meeting passcode
 * exists, and offers commands to copy an invitation to the clipboard or close the window. Each
 * property reads the user afresh from UserManager on every access, so values track the profile at
 * that moment. The copy command puts fixed invitation wording in front of PINInfo.
 */
using System.Text;
using System.Windows.Input;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.ViewModels
{
    public class ScheduleMeetingViewModel : BaseViewModel
    {
        /// <summary>
        /// Fetched again on every access and may be null; the members below check for that.
        /// </summary>
        public Profile CurrentUser => UserManager.Instance.GetUser();

        public string PINInfo
        {
            get
            {
                var PINInfoBuilder = new StringBuilder();
                var user = CurrentUser;
                // With no user, PINInfo is an empty string.
                if (user != null)
                {
                    PINInfoBuilder.AppendFormat("{0}'s Meeting Information", user.FullName);
                    var VanityName = user.VanityName;
                    // Stays empty when there is no vanity name, so the toll-free line then ends in
                    // ",," with nothing after it.
                    var passcode = string.Empty;
                    if (VanityName != null)
                    {
                        passcode = VanityName.Passcode;
                        // Example: TollDialIn "555" and passcode "1234" produce "555,,1234".
                        PINInfoBuilder.AppendFormat("\r\nDial-in and Meeting PIN: {0},,{1}", user.TollDialIn, passcode);
                        PINInfoBuilder.AppendFormat("\r\nScreen Share: {0}", VanityName.MeetingJoinUrl);
                    }

                    // Needs both values non-empty, and is checked separately from the vanity-name
                    // block above.
                    if (!string.IsNullOrEmpty(user.TollFreeDialIn) && !string.IsNullOrEmpty(user.InternationalDialInInfoUrl))
                    {
                        PINInfoBuilder.AppendFormat("\r\n\r\nToll-free: {0},,{1}", user.TollFreeDialIn, passcode);
                        PINInfoBuilder.AppendFormat("\r\nInternational: {0}", user.InternationalDialInInfoUrl);
                    }
                }

                return PINInfoBuilder.ToString();
            }
        }

        public bool HasOpenPIN
        {
            get
            {
                var user = CurrentUser;
                var vanityName = user?.VanityName;
                // True only when a vanity name exists and its passcode is non-empty.
                return vanityName != null && !string.IsNullOrEmpty(vanityName.Passcode);
            }
        }

        public ICommand CopyPINInfoCommand
        {
            get
            {
                // Each read of the property returns a new command instance.
                return new DelegateCommand(() =>
                {
                    SystemHelper.CopyToClipboard(
                        "You have been invited to an online meeting, powered by Amazon Chime\r\n\r\n\r\n" +
                        "TO JOIN THE MEETING USING THE Amazon Chime APP\r\n" +
                        "Amazon Chime will automatically call you when the meeting begins. You don't need to do anything else.\r\n\r\n" +
                        "For the best meeting experience, use the free Amazon Chime app. http://evmevo.example/downloads\r\n\r\n\r\n" +
                        "TO JOIN THE MEETING VIA PHONE DIAL-IN INSTEAD \r\n" +
                        "If you are NOT going to use the Amazon Chime app, you can dial-in using the information below.\r\n\r\n" +
                        PINInfo);
                });
            }
        }

        public ICommand CloseWindowCommand
        {
            get
            {
                // Closes the window registered under this view model's type.
                return new DelegateCommand(() =>
                    WindowManager.Instance.CloseWindow(typeof(ScheduleMeetingViewModel), false)
                );
            }
        }
    }
}
