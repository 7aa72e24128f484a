/*
 * Collects feedback after a call: a comment, a rating held as a string that starts at "5", and an
 * IsAttached flag that starts true, all bound to the view through change-raising properties. The
 * call id is fixed at construction. Send closes the window first and then passes all four values
 * to FeedbackHelper; Cancel only closes the window.
 */
using RenveDex.Helpers;
using RenveDex.Managers;
using System.Windows.Input;

namespace RenveDex.ViewModels
{
    public class CallFeedbackViewModel : BaseViewModel
    {

        public string Comments { 
            get
            {
                return _comments;
            }
            set
            {
                // SetValueAndRaiseEvent also receives the current value as a last argument.
                SetValueAndRaiseEvent(ref _comments, value, () => Comments, _comments);
            }
        }
        public bool IsAttached 
        {
            get
            {
                return isAttached;
            }
            set
            {
                SetValueAndRaiseEvent(ref isAttached, value, () => IsAttached, isAttached);
            }
        }
        private string _comments = string.Empty;
        private bool isAttached = true;
        private string _ratingValue = "5";
        private string _callId = string.Empty;
        public string RatingValue { 
            get
            {
                return _ratingValue;
            }
            set
            {
                SetValueAndRaiseEvent(ref _ratingValue, value, () => RatingValue, _ratingValue);
            }
        }
        public CallFeedbackViewModel(string callId)
        {
            _callId = callId;
        }
        private void CloseFeedbackWindow()
        {
            WindowManager.Instance.CloseWindow(typeof(CallFeedbackViewModel), false);
        }

        /// <summary>
        /// The window is closed before sending, so the dialog goes away even if the send call is
        /// slow or throws.
        /// </summary>
        private void SendFeedback()
        {
            CloseFeedbackWindow();
            FeedbackHelper.SendFeedBack(Comments, IsAttached, _callId, RatingValue);
        }

        // Commands 
        public ICommand CancelCommand
        {
            get
            {
                return new DelegateCommand(CloseFeedbackWindow);
            }
        }

        public ICommand SendCommand
        {
            get
            {
                return new DelegateCommand(SendFeedback);
            }
        }
    }
}
