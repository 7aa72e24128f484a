using System.Net.NetworkInformation;
using RenveDex.Properties;

namespace RenveDex.Screen
{
    public class ScreenResult : Managers.Reachability.ReachabilityManager.Result
    {
        /// <summary>
        /// The service name passed to the base is only the scheme, host and port of the url, so
        /// results for different paths on one host share a name.
        /// </summary>
        public ScreenResult(string url, bool success) : base(Reachability.serviceName(url), success)
        {

        }

        public override string DisplayService => string.Format(Resources.ScreenResult_DisplayService_Connecting_to_bithub_host__0_, Service);

        /// <summary>
        /// Both strings are resource keys, not display text.
        /// </summary>
        protected override string ErrorEffect => "ReachabilityErrBithubEffect";

        protected override string ErrorCause => "ReachabilityErrBithubCause";
    }
}
