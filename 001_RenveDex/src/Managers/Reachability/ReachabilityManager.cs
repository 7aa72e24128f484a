/*
 * Coordinates the connectivity diagnostics. A background run tests the network, application
 * server, push hosts, audio and screen-sharing hosts in turn, adds results to an observable
 * collection on the UI thread and ends by sending a ReachabilityCompletedEvent. The run polls
 * isInterrupted between tests, and when it is set, sends the event marked interrupted with the
 * results so far. Also defines the abstract Result base that turns resource keys into display
 * text, and single checks used after a failed login and for the relay and push hosts.
 */
using System;
using System.Threading;
using System.Collections.ObjectModel;

using RenveDex.Audio;
using RenveDex.Events;
using RenveDex.Properties;
using RenveDex.Helpers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.AudioSingleton;
using AudioClient = RenveDex.Audio.AudioClient;
using AudioResult = RenveDex.AudioSingleton.AudioResult;
using IAudioReachability = RenveDex.AudioSingleton.IAudioReachability;

namespace RenveDex.Managers.Reachability
{
    public class ReachabilityManager
    {
        private static ReachabilityManager _instance = null;
        public static ReachabilityManager Instance
        {
            get
            {
                if (null == _instance)
                {
                    _instance = new ReachabilityManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Created on the first singleton audio test and reused afterwards.
        /// </summary>
        private IAudioReachability reachability;
        /// <summary>
        /// Set by interruptTests, cleared only by the public executeTests, and read by the worker
        /// thread between tests.
        /// </summary>
        private bool isInterrupted = false;

        /// <summary>
        /// Any exception from the audio reachability check counts as unreachable.
        /// </summary>
        public AudioResult ReachabilityForHost(string host, xtl_transport_mode_t mode)
        {
            if (reachability == null)
            {
                reachability = new RenveDex.AudioSingleton.Reachability();
            }

            bool reached;
            try
            {
                reached = reachability.ReachabilityForHost(host, mode);
            }
            catch (Exception)
            {
                reached = false;
            }

            return new AudioResult(host, mode, reached);
        }

        /// <summary>
        /// Subclasses give resource keys through ErrorCause and ErrorEffect, and getErrorCause and
        /// getErrorEffect look them up. A subclass can override getErrorCause to return ready text
        /// instead.
        /// </summary>
        public abstract class Result
        {
            public string Service { get; set; }
            public bool isSuccess { get; set; }

            public Result(string svc, bool success)
            {
                this.Service = svc;
                this.isSuccess = success;
            }

            public virtual string isSuccessStr
            {
                get
                {
                    // The chosen resource string is formatted with the service as argument 0 and
                    // the error cause as argument 1; the cause is looked up even on success.
                    return string.Format(Resources.ResourceManager.GetString(isSuccess ? "ReachabilityResOk" : "ReachabilityResNok"), Service, getErrorCause());
                }
            }

            /// <summary>
            /// Tells the network check apart from the other results by its type.
            /// </summary>
            public bool isConnectivity()
            {
                return this is NetworkResult;
            }

            public virtual string getErrorCause()
            {
                return Resources.ResourceManager.GetString(ErrorCause);
            }

            public string getErrorEffect()
            {
                return Resources.ResourceManager.GetString(ErrorEffect);
            }

            public abstract string DisplayService { get; }
            protected abstract string ErrorCause { get; }
            protected abstract string ErrorEffect { get; }
        }

        /// <summary>
        /// Runs in order: network, application server, push hosts, audio, screen sharing. Returns the
        /// collection at once while a background thread fills it, adding each result on the UI thread
        /// so bound views stay consistent.
        /// </summary>
        private ObservableCollection<Result> executeTests(ObservableCollection<Result> results, bool reportErrorsOnly, ReachabilityCompletedEvent e)
        {
            // A null collection is replaced by a new one, and that one is filled and returned.
            if (results == null)
            {
                results = new ObservableCollection<Result>();
            }

            new System.Threading.Thread(new System.Threading.ThreadStart(delegate
            {
                LogManager.Instance.LogInfo("ReachabilityManager::executeTests - thread starts");
                if (isInterrupted)
                {
                    Interupt(e, results);
                    return;
                }

                // Each result is added when reporting everything; in errors-only mode, it is added
                // only if it failed.
                Result r = NetworkReachability.Instance.Reachability();

                if (!reportErrorsOnly || !r.isSuccess)
                {
                    UIRunner.Instance.Invoke(() => results.Add(r));
                }

                if (isInterrupted)
                {
                    Interupt(e, results);
                    return;
                }

                // The application server test also fetches the config read below.
                r = RestReachability.Instance.Reachable();
                if (!reportErrorsOnly || !r.isSuccess)
                {
                    UIRunner.Instance.Invoke(() => results.Add(r));
                }

                // Read only after the server test, which stores the fetched config; if the fetch
                // failed, this is null or an earlier value.
                ReachabilityConfig config = UserManager.Instance.ReachabilityConfig;

                // Without config, the remaining hosts cannot be listed, so the run ends as
                // interrupted.
                if (config == null)
                {
                    LogManager.Instance.LogWarning("ReachabilityManager - ReachabilityConfig is null.");
                    Interupt(e, results);
                    return;
                }

                foreach (String host in config.PushReachability)
                {
                    if (isInterrupted)
                    {
                        Interupt(e, results);
                        return;
                    }
                    r = JuggernautReachability.Instance.ReachabilityForUrl(host);
                    if (!reportErrorsOnly || !r.isSuccess)
                    {
                        UIRunner.Instance.Invoke(() => results.Add(r));
                    }
                }

                // Reset before the audio tests so that afterwards a true value means they already
                // sent the interrupted event.
                e.Interupted = false;

                // With the singleton audio client, the audio tests always run; otherwise, they run
                // only when an AudioSessionManager instance exists.
                if (FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
                {
                    if (reportErrorsOnly)
                    {
                        executeTestsAudioReportErrorsOnly(config, results, e);
                    }
                    else
                    {
                        // Execute all tests, even ones that don't fail.
                        executeTestsAudioComplete(config, results, e);
                    }
                }
                else
                {
                    if (AudioSessionManager.Instance != null)
                    {
                        if (reportErrorsOnly)
                        {
                            executeTestsAudioReportErrorsOnly(config, results, e);
                        }
                        else
                        {
                            // Execute all tests, even ones that don't fail.
                            executeTestsAudioComplete(config, results, e);
                        }
                    }
                }

                // The audio helpers send the interrupted event themselves before returning.
                // Checking e.Interupted avoids sending it twice while still covering an interrupt
                // that arrived just after they finished.
                if (isInterrupted)
                {
                    if (!e.Interupted)
                    {
                        Interupt(e, results);
                    }
                    return;
                }

                foreach (String host in config.ScreenReachability)
                {
                    if (isInterrupted)
                    {
                        Interupt(e, results);
                        return;
                    }
                    r = ScreenClientManager.Instance.ReachabilityForUrl(host);
                    if (!reportErrorsOnly || !r.isSuccess)
                    {
                        UIRunner.Instance.Invoke(() => results.Add(r));
                    }
                }

                // On completion, the same event object carries the filled collection and is marked
                // not interrupted.
                e.Interupted = false;
                e.results = results;
                EventManager.Instance.Send(e);

                LogManager.Instance.LogInfo("ReachabilityManager::executeTests - thread ends, sent ReachabilityCompletedEvent, results=" + results.Count);
            })).Start();

            return results;

        }

        /// <summary>
        /// Sends the completion event flagged as interrupted, with the results gathered so far; it
        /// is also used when the config is missing.
        /// </summary>
        private void Interupt(ReachabilityCompletedEvent e, ObservableCollection<Result> results)
        {
            e.results = results;
            e.Interupted = true;
            EventManager.Instance.Send(e);
        }

        /// <summary>
        /// Executes tests but displays only test failures
        /// </summary>
        /// <param name="results">ObservableCollection<Result> to fill up with results</param>
        public void executeTestsSilently(ObservableCollection<Result> results)
        {
            LogManager.Instance.LogInfo("ReachabilityManager::executeTestsSilently");

            // Does not clear isInterrupted, so after interruptTests this run stops at its first
            // check until a full executeTests resets the flag.
            executeTests(results, true, new ReachabilityCompletedEvent(true));
        }

        /// <summary>
        /// Executes a wide range of reachability tests, building
        /// a list of results as it goes. Some tests might take some time
        /// to complete, and will be displayed in the results list when they complete.
        /// </summary>
        /// <param name="results">ObservableCollection<Result> to fill up with results</param>
        public void executeTests(ObservableCollection<Result> results)
        {
            LogManager.Instance.LogInfo("ReachabilityManager::executeTests");
            // Clears an earlier interrupt so this run can proceed.
            this.isInterrupted = false;

            executeTests(results, false, new ReachabilityCompletedEvent(false));
        }

        /// <summary>
        /// Stops at the first layer that fails: a network failure is returned as is; otherwise, the
        /// application server result built from the login error.
        /// </summary>
        public Result executeTestsAfterFailedLogin(IEvmevoRepositoryError err)
        {
            Result r;

            r = NetworkReachability.Instance.Reachability();
            if (!r.isSuccess)
            {
                return r;
            }
            else
            {
                return RestReachability.Instance.ReachabilityWithRepositoryError(err);
            }
        }

        /// <summary>
        /// Relay test alone: the native check of the configured relay URL decides the result.
        /// </summary>
        public bool executeTestRelay()
        {
            if (!NativeHelper.InternetCheckConnection(ConfigManager.AppSettings.relay_url, 1, 0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True as soon as one push host answers. A failing host followed by a working one gives
        /// true, only failing hosts give false, and an empty host list gives true because
        /// juggReachable starts as true.
        /// </summary>
        public bool executeTestJuggPush()
        {
            bool juggReachable = true;

            ReachabilityConfig config = UserManager.Instance.ReachabilityConfig;

            if (config == null)
            {
                LogManager.Instance.LogWarning("ReachabilityManager - ReachabilityConfig is null.");
                return false;
            }

            foreach (String host in config.PushReachability)
            {
                JuggernautResult r;
                r = JuggernautReachability.Instance.ReachabilityForUrl(host);
                juggReachable = r.isSuccess;
                if (juggReachable)
                {
                    break;
                }
            }

            return juggReachable;
        }

        /// <summary>
        /// The websocket result is never added here: success ends the audio tests early and skips
        /// the relay hosts, while failure falls through to them. Each relay host is added only when
        /// it fails.
        /// </summary>
        private void executeTestsAudioReportErrorsOnly(ReachabilityConfig config, ObservableCollection<Result> results, ReachabilityCompletedEvent e)
        {
            if (config.AudioWebsocketUrl != null)
            {
                // The feature flag picks the API and its transport enum: the local singleton check
                // or the audio session manager's own check.
                Result r = FeatureManager.Instance.GetIsSingletonAudioClientEnabled() ?
                    ReachabilityForHost(config.AudioWebsocketUrl, xtl_transport_mode_t.XTL_TRANSPORT_WEBSOCKET_SSL) :
                    AudioSessionManager.Instance.ReachabilityForHost(config.AudioWebsocketUrl, AudioClient.XtlTransportMode.XTL_TRANSPORT_WEBSOCKET_SSL);

                if (isInterrupted)
                {
                    Interupt(e, results);
                    return;
                }

                if (r.isSuccess)
                {
                    return;
                }
            }

            
            foreach (AudioReachabilityConfig relayHost in config.AudioReachabilityConfig)
            {
                if (isInterrupted)
                {
                    Interupt(e, results);
                    return;
                }

                // relayHost.Mode is cast to whichever transport enum the chosen API takes.
                Result r = FeatureManager.Instance.GetIsSingletonAudioClientEnabled() ?
                    ReachabilityForHost(relayHost.Host, (xtl_transport_mode_t)relayHost.Mode) :
                    AudioSessionManager.Instance.ReachabilityForHost(relayHost.Host, (AudioClient.XtlTransportMode)relayHost.Mode);

                if (!r.isSuccess)
                {
                    UIRunner.Instance.Invoke(() => results.Add(r));
                }
            }

            LogManager.Instance.LogInfo("ReachabilityManager::executeTestsAudioReportErrorsOnly - done");
        }

        /// <summary>
        /// Adds every audio result, passing or failing: first the websocket test if a URL is set,
        /// then each relay host.
        /// </summary>
        private void executeTestsAudioComplete(ReachabilityConfig config, ObservableCollection<Result> results, ReachabilityCompletedEvent e)
        {
            if (config.AudioWebsocketUrl != null)
            {
                Result r = FeatureManager.Instance.GetIsSingletonAudioClientEnabled() ? 
                    ReachabilityForHost(config.AudioWebsocketUrl, xtl_transport_mode_t.XTL_TRANSPORT_WEBSOCKET_SSL) :
                    AudioSessionManager.Instance.ReachabilityForHost(config.AudioWebsocketUrl, AudioClient.XtlTransportMode.XTL_TRANSPORT_WEBSOCKET_SSL);

                if (isInterrupted)
                {
                    Interupt(e, results);
                    return;
                }

                UIRunner.Instance.Invoke(() => results.Add(r));
            }

            foreach (AudioReachabilityConfig relayHost in config.AudioReachabilityConfig)
            {
                if (isInterrupted)
                {
                    Interupt(e, results);
                    return;
                }

                Result r = FeatureManager.Instance.GetIsSingletonAudioClientEnabled() ?
                    ReachabilityForHost(relayHost.Host, (xtl_transport_mode_t)relayHost.Mode) :
                    AudioSessionManager.Instance.ReachabilityForHost(relayHost.Host, (AudioClient.XtlTransportMode)relayHost.Mode);

                UIRunner.Instance.Invoke(() => results.Add(r));
            }

            LogManager.Instance.LogInfo("ReachabilityManager::executeTestsAudioComplete - done");
        }
        
        /// <summary>
        /// Only sets the flag; the worker notices it at its next check, so a test already running
        /// finishes first.
        /// </summary>
        public void interruptTests()
        {
            this.isInterrupted = true;
        }
    }
}
