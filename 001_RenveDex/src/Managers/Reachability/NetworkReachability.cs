/*
 * Runs the operating system's connected-state check and wraps the outcome in a NetworkResult. On
 * failure, the result stores its cause as a resource key in causeMsg, which the base class turns
 * into text through ErrorCause. It formats its success text without the service name.
 */
using System.Net.NetworkInformation;

using RenveDex.Properties;
using RenveDex.Helpers;

namespace RenveDex.Managers.Reachability
{
    public class NetworkResult : ReachabilityManager.Result
    {
        /// <summary>
        /// Holds a resource key, not text; NetworkReachability sets it only on failure.
        /// </summary>
        public string causeMsg;

        public NetworkResult(string svc, bool success) : base(svc, success) { }

        public override string DisplayService
        {
            get { return string.Format(Resources.NetworkResult_DisplayService_Checking_network); }
        }

        /// <summary>
        /// Replaces the base format with a plain lookup, so no service or cause is inserted.
        /// </summary>
        public override string isSuccessStr
        {
            get
            {
                return Resources.ResourceManager.GetString(isSuccess ? "ReachabilityResConnectivityOk" : "ReachabilityResConnectivityNok");
            }
        }

        protected override string ErrorEffect
        {
            get { return "ReachabilityErrConnectivityTitle"; }
        }

        protected override string ErrorCause
        {
            get { return this.causeMsg; }
        }
    }

    public class NetworkReachability
    {
        private static NetworkReachability _instance = null;
        public static NetworkReachability Instance
        {
            get
            {
                if (null == _instance)
                {
                    _instance = new NetworkReachability();
                }
                return _instance;
            }
        }

        private NetworkReachability() { }

        public NetworkResult Reachability()
        {
            uint flags = 0;
            // On failure, the returned flags choose the message: with the offline flag set, the
            // connectivity message key is used; otherwise, the no-network key.
            if (!NativeHelper.InternetGetConnectedState(out flags, 0))
            {
                var r = new NetworkResult("", false);
                if ((flags & NativeHelper.INTERNET_CONNECTION_OFFLINE) != 0)
                {
                    r.causeMsg = "ReachabilityErrConnectivityMsg";
                }
                else
                {
                    r.causeMsg = "ReachabilityErrNoNetworkMsg";
                }
                return r;
            }
            else
            {
                return new NetworkResult("", true);
            }
        }
    }
}
