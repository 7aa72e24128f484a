/*
 * Backs the window where a user sends diagnostic logs, optionally with an email address. The Done
 * command picks one of two upload paths from UserManager state. When hybrid mode is on and an
 * identity session exists, the client log is collected and uploaded on a background task through
 * JSFeedbackHelper, and OnLogsSubmitted shows the result dialog. Otherwise FeedbackHelper sends
 * the logs, with the email attached only for anonymous users. The window is closed as soon as
 * either path has been started, not when the upload completes.
 */
using RenveDex.Controls;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Properties;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

namespace RenveDex.ViewModels
{
    public class DiagnosticLogsViewModel : BaseViewModel
    {
        private const string AnonymousFeedback = "Anonymous feedback";
        private const string LoggedInUserFeedback = "Logged in user feedback";

        /// <summary>
        /// Holds the address typed into the window; only the anonymous branch of
        /// SendDiagnosticLogsViaSDK passes it on.
        /// </summary>
        public string _email;

        public DiagnosticLogsViewModel()
        {
        }

        public ICommand CloseEnterEmailWindowCommand
        {
            get { return new DelegateCommand(CloseEnterEMailWindow); }
        }

        private void CloseEnterEMailWindow()
        {
            WindowManager.Instance.CloseWindow(typeof(DiagnosticLogsViewModel));
        }

        public ICommand DoneCommand
        {
            get { return new DelegateCommand(SendLogs); }
        }

        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                SetValueAndRaiseEvent(ref _email, value, (() => Email));
            }
        }

        /// <summary>
        /// Evaluated each time it is read, so the choice between anonymous and logged-in feedback
        /// reflects the user at send time.
        /// </summary>
        public bool IsAnonymousUser => UserManager.Instance.GetUser() == null;

        private void SendLogs()
        {
            bool hybridMode = UserManager.Instance.IsHybridMode;
            // Both conditions are needed; hybrid mode without an identity session falls back to
            // the SDK path.
            if (hybridMode && UserManager.Instance.IdentitySession != null)
            {
                SendDiagnosticLogsThroughBrowser();
            }
            else
            {
                SendDiagnosticLogsViaSDK();
            }

            // Runs right after the send is started; the browser path continues on a background
            // task, so its result dialog can appear after this window has closed.
            WindowManager.Instance.CloseWindow(typeof(DiagnosticLogsViewModel));
        }

        private void SendDiagnosticLogsViaSDK()
        {
            if (IsAnonymousUser)
            {
                // Anonymous users pass the typed email with false as the last flag; logged-in
                // users pass no email and true.
                FeedbackHelper.SendFeedBack(AnonymousFeedback, true, null, null, _email, false);
            }
            else
            {
                FeedbackHelper.SendFeedBack(LoggedInUserFeedback, true, null, null, null, true);
            }
        }

        private void SendDiagnosticLogsThroughBrowser()
        {
            // Collecting the log and uploading it run off the calling thread, so the window can
            // close without waiting.
            Task.Run(() =>
            {
                string sysLogsFileName = "ClientLogs.gz";

                // Collect System Logs
                byte[] sysLogsByteArr = LogHelper.CollectClientLog();                

                // OnLogsSubmitted receives the reference ID for this upload and shows it to the
                // user.
                JSFeedbackHelper.UploadDiagnosticsLogs(sysLogsFileName, sysLogsByteArr, OnLogsSubmitted);             
            });
        }
        
        private void OnLogsSubmitted(string referenceID)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Resources.FeedbackThanksForSendingLogs);
            sb.AppendLine(string.Format(Resources.FeedbackHelper_ReferenceId, referenceID));

            DialogHelper.Instance.ShowDialogEx(
                null,
                Resources.SendLogs,
                Resources.FeedbackSuccessfullySent,
                sb.ToString(),
                new[] {
                    Resources.Diagnostic_Logs_View_Copy_Reference_ID,
                    Resources.EvmevoCustomDialogContext_CancelCommand_Cancel,
                }, 
                DialogHelper.InfoIcon,
                (ret) =>
                {
                    // Result 0 is the first button, copy reference ID; the cancel button (1) only
                    // closes the dialog.
                    if(ret == 0)
                        SystemHelper.CopyToClipboard(referenceID);                    
                });
        }
    }
}
