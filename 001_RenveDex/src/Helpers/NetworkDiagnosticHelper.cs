using RenveDex.Managers;
using RenveDex.ViewModels;

namespace RenveDex.Helpers
{
    public static class NetworkDiagnosticHelper
    {
        /// <summary>
        /// Shows the diagnostics window, or brings up the open one, and starts a run of the
        /// reachability tests unless one is running; WindowManager fills in the results when the
        /// tests complete.
        /// </summary>
        public static void ShowNetworkDiagnosticDialog()
        {
            var window = WindowManager.Instance.FindActiveWindow(typeof(NetworkDiagnosticViewModel));
            var viewModel = (window == null ? null : window.DataContext as NetworkDiagnosticViewModel) ?? new NetworkDiagnosticViewModel();
            if (WindowManager.Instance.ShowWindow(typeof(NetworkDiagnosticViewModel), viewModel) != null && !viewModel.Diagnosing)
            {
                viewModel.SetProperties();
            }
        }
    }
}
