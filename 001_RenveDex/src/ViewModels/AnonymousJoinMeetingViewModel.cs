/*
 * Collects a display name for a guest join. JoinCommand is enabled only while the model is not
 * busy and the name is not blank. Join then sends the PIN and the trimmed name to
 * UserManager.AnonymousLogin. IsNotBusy turns false for the request and back to true in both the
 * success and the error callback, so the button is re-enabled either way.
 */
using System.Windows.Input;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Asks a guest for the display name to join a meeting whose PIN came from a meeting link. A
    /// successful join closes this window from the window manager's guest sign-in handler.
    /// </summary>
    public class AnonymousJoinMeetingViewModel : BaseViewModel
    {
        private string _displayName;
        private bool _isNotBusy = true;
        private readonly bool _quitAfterCall;

        public AnonymousJoinMeetingViewModel(string meetingPin, bool quitAfterCall)
        {
            PIN = meetingPin;
            _quitAfterCall = quitAfterCall;
        }

        public string PIN { get; private set; }

        public string DisplayName
        {
            get { return _displayName; }
            set { SetValueAndRaiseEvent(ref _displayName, value, () => DisplayName); }
        }

        public bool IsNotBusy
        {
            get { return _isNotBusy; }
            set { SetValueAndRaiseEvent(ref _isNotBusy, value, () => IsNotBusy); }
        }

        public ICommand JoinCommand
        {
            // A name made only of spaces keeps the command disabled, which matches Join trimming
            // the name before sending it.
            get { return new DelegateCommand(Join, () => IsNotBusy && !string.IsNullOrWhiteSpace(DisplayName)); }
        }

        public ICommand CancelCommand
        {
            get { return new DelegateCommand(() => WindowManager.Instance.CloseWindow(typeof(AnonymousJoinMeetingViewModel))); }
        }

        private void Join()
        {
            LogManager.Instance.LogInfo("AnonymousJoinMeeting: joining a meeting with PIN as a guest.", false);
            // Makes the JoinCommand predicate false until one of the callbacks answers.
            IsNotBusy = false;
            UserManager.Instance.AnonymousLogin(PIN, DisplayName.Trim(),
                (AnonymousSession session) =>
                {
                    IsNotBusy = true;
                },
                (IEvmevoRepositoryError err) =>
                {
                    IsNotBusy = true;
                    // Join itself is passed to the error helper together with the PIN.
                    LoginHelper.HandleAnonymousLoginError(err, PIN, Join);
                }, _quitAfterCall);
        }
    }
}
