/*
 * Collects free-text feedback and an attach flag, then on Send closes its window before passing
 * both values to FeedbackHelper.SendFeedBack.
 */
using System.Windows.Input;
using AppLimit.NetSparkle;
using RenveDex.Helpers;
using RenveDex.Managers;

namespace RenveDex.ViewModels
{
    public class FeedbackViewModel : BaseViewModel
    {
        public string Comments
        {
            get { return _comments; }
            set { this.SetValueAndRaiseEvent(ref _comments, value, () => Comments, _comments); }
        }

        public bool IsAttached
        {
            get { return isAttached; }
            set { this.SetValueAndRaiseEvent(ref isAttached, value, () => IsAttached, isAttached); }
        }

        private string _comments = string.Empty;
        /// <summary>
        /// Defaults to true, so Send is enabled before any comment is typed.
        /// </summary>
        private bool isAttached = true;

        public ICommand CancelCommand
        {
            get { return new DelegateCommand(CloseFeedbackWindow); }
        }

        public ICommand SendCommand
        {
            get { return new DelegateCommand(SendFeedback, CanExecute); }
        }

        private void CloseFeedbackWindow()
        {
            WindowManager.Instance.CloseWindow(typeof(FeedbackViewModel));
        }

        private void SendFeedback()
        {
            CloseFeedbackWindow();
            FeedbackHelper.SendFeedBack(Comments, IsAttached);
        }

        /// <summary>
        /// Send is allowed when there is non-blank text or attaching is on; for example, empty
        /// comments with IsAttached false disable it.
        /// </summary>
        private bool CanExecute()
        {
            return !string.IsNullOrWhiteSpace(Comments) || IsAttached;
        }
    }
}
