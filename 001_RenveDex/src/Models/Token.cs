/*
 * Refreshes the session token once for any number of callers asking while a refresh runs. Refresh
 * does nothing without an identity session. Otherwise it queues the caller's callbacks under a
 * static lock, and only the caller that creates the queues starts a refresh. In hybrid mode that
 * refresh goes through the Express script, and otherwise a Token is created through
 * EvmevoRepository. Completion arrives through DirectRefresh's callback, OnTokenRefreshed or
 * HandleTokenRefreshFailure, and each takes both lists, nulls them under the lock and runs the
 * callbacks outside it. The starting caller also launches two background metrics tasks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RenveDex.Managers;
using RenveDex.Events;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using RenveDex.Helpers;
using System.Threading.Tasks;

namespace RenveDex.Models
{
    [ResourceInfo("/tokens", ServiceEndpoint = Endpoint.PROFILE)]
    public class Token : EvmevoModel
    {
        /// <summary>
        /// Guards both lists. A non-null tokenSuccesses means a refresh is in flight, and both
        /// lists are always created together and nulled together.
        /// </summary>
        private static object tokenLock = new object();
        private static List<Action> tokenSuccesses;
        private static List<Action<IEvmevoRepositoryError>> tokenFailures;

        /// <summary>
        /// Typically this is the JWT authentication token.
        /// </summary>
        [DeserializeFrom("SessionToken")]
        public string SessionToken { get; set; }

        /// <summary>
        /// Refresh the JWT token
        /// </summary>
        /// <param name="refreshAction"> Callback when the refresh is completed</param>
        /// <param name="refreshFailedAction">Callback when the refresh fails</param>
        public static void Refresh(Func<int> refreshAction = null, Action<string, int> refreshFailedAction = null)
        {
            // Adapts the int-returning and message/code callbacks to the Action overload;
            // refreshAction's return value is discarded, and null callbacks become no-ops.
            LogManager.Instance.LogInfo("Refreshing session token...");
            Refresh(
                () => {
                    if (refreshAction != null)
                    {
                        refreshAction();
                    }
                },
                (IEvmevoRepositoryError error) => {
                    if (refreshFailedAction != null)
                    {
                        // Only the error's Message and Code reach this caller.
                        refreshFailedAction(error.Message, error.Code);
                    }
                }
            );
        }

        public static void Refresh(Action ok, Action<IEvmevoRepositoryError> error)
        {
            // With no identity session nothing is queued, so neither callback ever runs.
            if (UserManager.Instance.IdentitySession == null)
            {
                LogManager.Instance.LogInfo("ignore token refresh because identity session is null");
                return;
            }

            lock (tokenLock)
            {
                // Example: caller A creates the lists and starts a refresh. Caller B arrives
                // before completion, adds its callbacks to the same lists and returns without a
                // second refresh or metrics tasks. One completion then runs A's callbacks and then
                // B's.
                if (tokenSuccesses != null)
                {
                    LogManager.Instance.LogInfo("token refresh in flight, queueing completion, count=", tokenSuccesses.Count);
                    if (ok != null)
                    {
                        tokenSuccesses.Add(ok);
                    }
                    if (error != null)
                    {
                        tokenFailures.Add(error);
                    }
                    return;
                }
                else
                {
                    LogManager.Instance.LogInfo("no token refresh in flight");

                    // This caller owns the refresh. The lists exist before the lock is released,
                    // so any later caller sees the in-flight state.
                    tokenSuccesses = new List<Action>();
                    tokenFailures = new List<Action<IEvmevoRepositoryError>>();
                    if (ok != null)
                    {
                        tokenSuccesses.Add(ok);
                    }
                    if (error != null)
                    {
                        tokenFailures.Add(error);
                    }
                }
            }

            // Runs outside the lock so callers can keep queuing. A synchronous exception while
            // starting the refresh fails every queued caller with code -2.
            try
            {
                if (UserManager.Instance.IsHybridMode)
                {
                    ExpressRefresh();
                }
                else
                {
                    DirectRefresh();
                }
            }
            catch (Exception ex)
            {
                HandleTokenRefreshFailure(new EvmevoRestRepositoryError
                {
                    Code = -2,
                    Message = ex.Message
                });
            }

            //send metrics of plugin installed after login
            try
            {
                // Sent whether or not the refresh later succeeds. The surrounding try covers only
                // starting the task, not exceptions thrown inside it.
                Task.Factory.StartNew(() =>
                {
                    PluginMetricsHelper.SendPluginInstalledMetrics();
                });
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError("Failed to start a task to send plugin installed metrics, ex = ", ex.Message);
            }

            //send metrics of upgrade installed after login
            try
            {
                Task.Factory.StartNew(() =>
                {
                    UpgradeMetricsHelper.SendUpgradeInstalledMetrics();
                });
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError("Failed to start a task to send upgrade installed metrics, ex = ", ex.Message);
            }
        }

        /// <summary>
        /// async void, so Refresh cannot await it or catch its exceptions. The inner try/catch
        /// turns any exception into a -1 failure for the queue.
        /// </summary>
        private static async void ExpressRefresh()
        {
            try
            {
                LogManager.Instance.LogInfo("Trying to refresh token via Express");
                var res = await JSInjectionHelper.EvaluateTokenRefreshScriptAsync();
                // Success means only that the script was submitted. The queue stays in flight
                // until OnTokenRefreshed is called.
                if (res.Success)
                {
                    LogManager.Instance.LogInfo("Successfully submitted token refresh request to express");
                    return;
                }

                // Either way a failed script falls back to DirectRefresh. A ready browser also
                // sends a metrics event carrying the script's result as the error description.
                if (JSInjectionHelper.IsBrowserReady())
                {
                    // A null result is reported as an empty description.
                    var error = (res.Result != null) ? res.Result.ToString() : string.Empty;
                    var data = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>("error_description", error)
                    };

                    MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.ExpressBridgeErrorTokenRefresh, data);
                    LogManager.Instance.LogError("Try to refresh token natively. Express is loaded, but it failed to execute token refresh script because " + error);
                    DirectRefresh();
                }
                else
                {
                    LogManager.Instance.LogError(string.Format("Failed to execute token refresh script, result={0}, message={1}. Express hasn't been loaded, try to refresh token natively", res.Result, res.Message));
                    DirectRefresh();
                }
            }
            catch (Exception ex)
            {
                HandleTokenRefreshFailure(new EvmevoRestRepositoryError
                {
                    Code = -1,
                    Message = ex.Message
                });
            }
        }

        /// <summary>
        /// Completion for the Express path: true runs the queued success callbacks, and false fails
        /// the queue with code -1. No token is applied here. A callback that throws ends the loop
        /// and propagates to the caller.
        /// </summary>
        public static void OnTokenRefreshed(bool ok)
        {
            if (ok)
            {
                List<Action> successes;
                lock (tokenLock)
                {
                    // The lists are cleared before the callbacks run, so a callback that calls
                    // Refresh starts a new cycle instead of joining the list being iterated.
                    successes = tokenSuccesses;
                    tokenSuccesses = null;
                    tokenFailures = null;
                }

                foreach (Action handle in successes)
                {
                    LogManager.Instance.LogInfo("dequeueing success completion for token refresh");
                    handle();
                }
            }
            else
            {
                HandleTokenRefreshFailure(new EvmevoRestRepositoryError
                {
                    Code = -1,
                    Message = "Failed to execute token refresh script, express returns false"
                });
            }
        }

        /// <summary>
        /// Creates an empty Token through the repository. On success it applies the returned
        /// SessionToken to RestRequestManager and to any client TryGetChimeClient yields, then
        /// sends TokenRefreshedEvent, then runs the queued successes.
        /// </summary>
        private static void DirectRefresh()
        {
            EvmevoRepository<Token>.Instance.Create(new Token(),
                (Token model) =>
                {
                    try
                    {
                        var sessionToken = model.SessionToken;
                        RestRequestManager.Instance.SetAuthToken(sessionToken);

                        ChimeServices.ChimeServicesClient client;
                        if (ChimeClientManager.Instance.TryGetChimeClient(out client))
                        {
                            client.SetSessionToken(sessionToken);
                        }

                        //Send token refresh event
                        EventManager.Instance.Send(new TokenRefreshedEvent());
                        // The queue is taken only after the token is applied and the event sent.
                        // An exception before this point therefore fails the whole queue through
                        // the catch below with code -1.
                        List<Action> successes;
                        lock (tokenLock)
                        {
                            successes = tokenSuccesses;
                            tokenSuccesses = null;
                            tokenFailures = null;
                        }

                        // A throwing callback is logged and the remaining callbacks still run,
                        // because the token was already applied and the queue was cleared.
                        foreach (Action handle in successes)
                        {
                            LogManager.Instance.LogInfo("dequeueing success completion for token refresh");
                            try
                            {
                                handle();
                            }
                            catch (Exception callbackEx)
                            {
                                LogManager.Instance.LogError("token refresh success completion threw, ex = ", callbackEx.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HandleTokenRefreshFailure(new EvmevoRestRepositoryError
                        {
                            Code = -1,
                            Message = ex.Message
                        });
                    }
                }, (IEvmevoRepositoryError err) =>
                {
                    // A 401 forces a logout before the queued failure callbacks run; any other
                    // code only fails the queue.
                    if (err.Code == 401)
                    {
                        //Send Logout event
                        EventManager.Instance.Send(new LogoutAppEvent
                        {
                            IsForced = true
                        });
                    }
                    HandleTokenRefreshFailure(err);
                });
        }

        /// <summary>
        /// Shared failure path. It clears the in-flight state and passes the same error to every
        /// queued failure callback, so the next Refresh starts a fresh attempt.
        /// </summary>
        private static void HandleTokenRefreshFailure(IEvmevoRepositoryError err)
        {
            LogManager.Instance.LogInfo(string.Format("token refresh failed, code={0}, error={1}", err.Code, err.Message));
            List<Action<IEvmevoRepositoryError>> failures;
            lock (tokenLock)
            {
                failures = tokenFailures;
                // treat this as the last request, all the errors should be executed for the queue
                tokenSuccesses = null;
                tokenFailures = null;
            }

            // The state is already cleared, so a failure callback that throws stops the remaining
            // ones but does not block later refreshes.
            foreach (Action<IEvmevoRepositoryError> handle in failures)
            {
                LogManager.Instance.LogInfo("dequeueing error completion for token refresh");
                handle(err);
            }
        }
    }
}
