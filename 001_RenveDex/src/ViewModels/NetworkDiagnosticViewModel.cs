/*
 * Runs a network reachability diagnostic and exposes its progress and per-service results for a
 * window to bind to. SetProperties starts a run. It shows the running text, sets Diagnosing,
 * creates a ReachabilityManager on the first run and keeps it for later runs, and passes it the
 * Results collection. Stop interrupts that same manager, so SetProperties has to run first.
 * ContactSupport turns the current Results into a plain-text body through GenerateBody and gives
 * it to the support contact helper.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows.Input;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Managers.Reachability;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    public class NetworkDiagnosticViewModel : BaseViewModel
    {
        private ObservableCollection<ReachabilityManager.Result> results;
        private ReachabilityManager rm;
        private string runningStatisticsText;
        private bool diagnosing;

        #region Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkDiagnosticViewModel" /> class.
        /// </summary>
        public NetworkDiagnosticViewModel()
        {
            ContactSupportCommand = new DelegateCommand(ContactSupport);
            StopCommand = new DelegateCommand(Stop);
        }

        public ICommand ContactSupportCommand { get; set; }
        public ICommand StopCommand { get; set; }

        /// <summary>
        /// Each read builds a new command, and running it asks the WindowManager to close the
        /// window registered under this view model's type.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    WindowManager.Instance.CloseWindow(typeof(NetworkDiagnosticViewModel));
                });
            }
        }

        public void ContactSupport()
        {
            ContactSupportHelper.Contact(Resources.NetworkDiagnosticViewModel_ContactSupport_Evmevo_Network_Diagnostics, GenerateBody());
        }

        public void Stop()
        {
            rm.interruptTests();
        }

        /// <summary>
        /// The body starts with a resource header and a dashed divider, then adds one line per
        /// result holding its DisplayService and isSuccessStr. Results must be non-null here, and
        /// only SetProperties assigns it.
        /// </summary>
        public string GenerateBody()
        {
            var diagnosticText = Resources.NetworkDiagnosticViewModel_GenerateBody_;
            diagnosticText += "--------------------\r\n";
            foreach (var result in Results)
            {
                diagnosticText += result.DisplayService + "\r\t" + result.isSuccessStr + "\r\n";
            }
            return diagnosticText;
        }

        public void SetProperties()
        {
            RunningStatisText = Resources.NetworkDiagnosticViewModel_SetProperties_Running_Diagnostics;
            Diagnosing = true;
            if (rm == null)
            {
                rm = new ReachabilityManager();
            }
            // Clearing the existing collection keeps the instance a view is already bound to. Only
            // the first run assigns through Results, so the change notification fires only then.
            if (results == null)
            {
                Results = new ObservableCollection<ReachabilityManager.Result>();
            }
            else
            {
                results.Clear();
            }
            rm.executeTests(results);
        }

        public ObservableCollection<ReachabilityManager.Result> Results
        {
            get { return results; }
            set { SetValueAndRaiseEvent(ref results, value, () => Results); }
        }

        public string RunningStatisText
        {
            get { return runningStatisticsText; }
            set
            {
                runningStatisticsText = value;
                RaisePropertyChanged(() => RunningStatisText);
            }
        }

        public bool Diagnosing
        {
            get { return diagnosing; }
            set
            {
                SetValueAndRaiseEvent(ref diagnosing, value, () => Diagnosing);
            }
        }

        #endregion
    }
}
