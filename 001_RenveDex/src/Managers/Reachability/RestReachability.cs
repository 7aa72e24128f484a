/*
 * Tests the application server by fetching the reachability config through the repository and, on
 * failure, works out why. Reachable blocks up to sixty seconds for the repository callbacks, and a
 * successful fetch also stores the config in UserManager for the push, audio and screen tests that
 * follow. ReachabilityWithRepositoryError classifies a failure as no endpoint, offline, timeout or
 * the error's own message, and is also used directly after a failed login.
 */
using System;

using RenveDex.Helpers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Properties;

namespace RenveDex.Managers.Reachability
{
    public class RestReachability
    {
        private const int CONNECTION_TEST_TIMEOUT = 60000; // in milliseconds
        private const int TIMEOUT_ERROR = -2;
        private static RestReachability _instance = null;
        public static RestReachability Instance
        {
            get
            {
                if (null == _instance)
                {
                    _instance = new RestReachability();
                }
                return _instance;
            }
        }

        private RestReachability() { }

        /// <summary>
        /// Checks in order: a missing endpoint, local connectivity to the endpoint, then the error.
        /// With working connectivity, a null error counts as reachable.
        /// </summary>
        public RelayResult ReachabilityWithRepositoryError(IEvmevoRepositoryError existingError)
        {
            RelayResult rReturn;

            Uri reachabilityUri = EndpointManager.Instance.GetUri(Endpoint.REACHABILITY);
            if (reachabilityUri == null)
            {
                rReturn = new RelayResult("no uri", false);
                rReturn.causeMsg = Resources.ResourceManager.GetString("ReachabilityErrConnectivityMsg");
                return rReturn;
            }
            // If we get this far, the server is not reachable. Need to determine the error
            String url = reachabilityUri.ToString();

            // Is this failure our network being offline?
            if (!NativeHelper.InternetCheckConnection(url, 1, 0))
            {
                rReturn = new RelayResult(url, false);
                rReturn.causeMsg = Resources.ResourceManager.GetString("ReachabilityErrConnectivityMsg");
                return rReturn;
            }

            // We are online - what was the connection error for the Relay server?
            if (null == existingError)
            {
                return new RelayResult(url, true);
            }

            rReturn = new RelayResult(url, false);
            // An error code equal to TIMEOUT_ERROR maps to the timed-out message; any other code
            // uses the error's message, or the unknown-error text when that is null.
            int errCode = existingError.Code;
            if (errCode == TIMEOUT_ERROR)
            {
                rReturn.causeMsg = Resources.ResourceManager.GetString("ReachabilityErrTimedOutMsg");
            }
            else
            {
                rReturn.causeMsg = (null == existingError.Message) ? Resources.ResourceManager.GetString("ErrorUnknown") : existingError.Message;
            }
            return rReturn;
        }

        /// <summary>
        /// Both callbacks set rReturn and pulse a local monitor that the calling thread waits on
        /// below.
        /// </summary>
        public RelayResult Reachable()
        {
            object syncAccess = new object();
            RelayResult rReturn = null;

            Uri reachabilityUri = EndpointManager.Instance.GetUri(Endpoint.REACHABILITY);
            // A missing endpoint still runs the fetch; the result then has an empty service name.
            String url = (null == reachabilityUri) ? String.Empty : reachabilityUri.ToString();

            EvmevoRepository<ReachabilityConfig>.Instance.Get(null
                                                            , null
                                                            , (ReachabilityConfig config) =>
                                                            {
                                                                // A null config is not stored, but the server still
                                                                // counts as reached, so UserManager keeps any
                                                                // earlier config.
                                                                if (null != config)
                                                                {
                                                                    UserManager.Instance.ReachabilityConfig = config;
                                                                }
                                                                // Reached Evmevo Config - Relay server is reachable
                                                                rReturn = new RelayResult(url, true);
                                                                lock (syncAccess)
                                                                {
                                                                    System.Threading.Monitor.Pulse(syncAccess);
                                                                }
                                                            }
                                                            , (IEvmevoRepositoryError err) =>
                                                            {
                                                                // Not reachable - are we online?
                                                                rReturn = ReachabilityWithRepositoryError(err);
                                                                lock (syncAccess)
                                                                {
                                                                    System.Threading.Monitor.Pulse(syncAccess);
                                                                }
                                                            }
                                                            , false
                                                            );

            lock (syncAccess)
            {
                // Waiting only while rReturn is unset covers a callback that ran before this lock
                // was taken, for instance synchronously inside Get; its pulse would be lost and
                // the wait would otherwise run the full timeout.
                if (null == rReturn)
                {
                    System.Threading.Monitor.Wait(syncAccess, CONNECTION_TEST_TIMEOUT);
                }
            }
            // No callback arrived within CONNECTION_TEST_TIMEOUT, so a timed-out failure is
            // reported.
            if (null == rReturn)
            {
                rReturn = new RelayResult(url, false);
                rReturn.causeMsg = Resources.ResourceManager.GetString("ReachabilityErrTimedOutMsg");
            }
            return rReturn;
        }
    }
}
