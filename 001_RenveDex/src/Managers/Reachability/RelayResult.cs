/*
 * Result of the application server test. Unlike the other results, getErrorCause returns causeMsg
 * as ready text, which callers fill from resources or from a repository error message, so
 * ErrorCause's empty key is not looked up by it.
 */
using System;

using RenveDex.Properties;

namespace RenveDex.Managers.Reachability
{
    public class RelayResult : ReachabilityManager.Result
    {
        public string causeMsg;

        public RelayResult(string url, bool success)
            : base(url, success)
        {
        }

        public override string DisplayService
        {
            get { return string.Format(Resources.RelayResult_DisplayService_Connecting_to_application_host__0_, Service); }
        }

        protected override string ErrorEffect
        {
            get { return "ReachabilityErrRelayEffect"; }
        }

        protected override string ErrorCause
        {
            get { return string.Empty; }
        }

        public override String getErrorCause()
        {
            return causeMsg;
        }
    }
}
