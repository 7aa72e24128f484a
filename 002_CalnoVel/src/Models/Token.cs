/*
 * Gets a new session token by asking the repository to create a Token on the profile service, then
 * makes it the REST layer's auth token. Two static callback lists act as the shared request state.
 * When the lists are non-null a request is in flight, and when they are null none is. Refresh
 * fills the lists under the lock, and only the caller that created them sends the request. On
 * completion the success or failure path takes both lists under the lock, clears them, and runs
 * the matching callbacks outside it.
 */
using System;
using System.Collections.Generic;
using CalnoVel.Managers;
using CalnoVel.Models.Attributes;
using CalnoVel.Models.Repositories;
using CalnoVel.Models.Serialization;
using Endpoint = RenveDex.Managers.Endpoint;

namespace CalnoVel.Models
{
    /// <summary>
    /// The session token resource. Refreshes are coalesced: the first caller starts the request,
    /// later callers queue their callbacks, and all of them run once it completes.
    /// </summary>
    [ResourceInfo("/tokens", ServiceEndpoint = Endpoint.PROFILE)]
    public class Token : EvmevoModel
    {
        /// <summary>
        /// Guards both lists together. Every read, swap and clear of them happens inside this lock.
        /// </summary>
        private static readonly object tokenLock = new object();
        /// <summary>
        /// Null whenever no refresh is in flight. It is created and cleared together with
        /// tokenFailures, so checking this one list tells whether a request is pending.
        /// </summary>
        private static List<Action> tokenSuccesses;
        private static List<Action<IEvmevoRepositoryError>> tokenFailures;

        [DeserializeFrom("SessionToken")]
        public string SessionToken { get; set; }

        /// <summary>
        /// With no identity session nothing is sent and neither callback runs.
        /// </summary>
        public static void Refresh(Action ok, Action<IEvmevoRepositoryError> error)
        {
            // A callback passed here is dropped, not queued, so it will not run on a later
            // refresh.
            if (UserManager.Instance.IdentitySession == null)
            {
                LogManager.Instance.LogInfo("ignore token refresh because identity session is null");
                return;
            }
            lock (tokenLock)
            {
                bool inFlight = tokenSuccesses != null;
                if (!inFlight)
                {
                    tokenSuccesses = new List<Action>();
                    tokenFailures = new List<Action<IEvmevoRepositoryError>>();
                }
                if (ok != null)
                {
                    tokenSuccesses.Add(ok);
                }
                if (error != null)
                {
                    tokenFailures.Add(error);
                }
                // Only the caller that created the lists goes on to send the request. Later
                // callers have queued their callbacks and leave.
                if (inFlight)
                {
                    return;
                }
            }
            LogManager.Instance.LogInfo("Refreshing session token...");
            // The response model carries the new SessionToken, taken from the field named by its
            // DeserializeFrom attribute.
            EvmevoRepository<Token>.Instance.Create(new Token(), model =>
            {
                // The token is set before any callback runs, so requests those callbacks make
                // already carry it.
                RestRequestManager.Instance.SetAuthToken(model.SessionToken);
                List<Action> successes;
                lock (tokenLock)
                {
                    // The lists are swapped out and cleared before the callbacks run. A callback
                    // that calls Refresh again therefore starts a new request instead of joining
                    // the finished one.
                    successes = tokenSuccesses;
                    tokenSuccesses = null;
                    tokenFailures = null;
                }
                successes.ForEach(handle => handle());
            }, HandleTokenRefreshFailure);
        }

        /// <summary>
        /// Ends the round like the success path does: both lists are cleared, so that round's
        /// success callbacks are dropped.
        /// </summary>
        private static void HandleTokenRefreshFailure(IEvmevoRepositoryError err)
        {
            LogManager.Instance.LogInfo(string.Format("token refresh failed, code={0}, error={1}", err.Code, err.Message));
            List<Action<IEvmevoRepositoryError>> failures;
            lock (tokenLock)
            {
                failures = tokenFailures;
                tokenSuccesses = null;
                tokenFailures = null;
            }
            // Each queued error callback receives the same error object.
            failures.ForEach(handle => handle(err));
        }
    }
}
