/*
 * Checks for, downloads and launches application upgrades through a NetSparkle Sparkle instance. A
 * feature query decides whether the user is on the early-adopter ring, which picks the appcast
 * URL, and the Sparkle instance is rebuilt to match. The constructor starts that query without
 * waiting, so _sparkle stays null until the query completes. CheckUpdateAndGetAppcastVersion
 * stores the latest appcast item in _latestVersion; DownloadFile refreshes it, fetches the
 * installer into the temp folder and verifies it; InstallUpgrade launches the installer and shuts
 * the app down. Dispose releases the current Sparkle instance.
 */
using System;
using System.Net;
using System.Windows;
using AppLimit.NetSparkle;
using RenveDex.Helpers;
using RenveDex.ViewModels;
using System.Diagnostics;
using System.Windows.Threading;
using RenveDex.Controls;
using RenveDex.Properties;
using System.Collections.Generic;

namespace RenveDex.Managers
{
    /// <summary>
    /// Help to check, download, install app upgrade. 
    /// </summary>
    public class EvmevoUpgradeManager : IDisposable
    {
        #region Singleton
        /// <summary>
        /// Created lazily on the first read of Instance, and creating it starts the asynchronous
        /// Sparkle setup.
        /// </summary>
        private static EvmevoUpgradeManager _instance;

        public static EvmevoUpgradeManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EvmevoUpgradeManager();
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Returns before the feature query finishes, so an update check made right after
        /// construction sees a null _sparkle and reports no update.
        /// </summary>
        private EvmevoUpgradeManager()
        {
            this.EnsureSparkleUpdatedAsync();
        }

        #region Member
        /// <summary>
        /// Replaced rather than reused whenever the ring changes, and null until the first feature
        /// query returns.
        /// </summary>
        private Sparkle _sparkle;
        /// <summary>
        /// Written by CheckUpdateAndGetAppcastVersion and read by DownloadFile and its completion
        /// handler, so a download uses whatever the most recent check found.
        /// </summary>
        private NetSparkleAppCastItem _latestVersion;
        private const string DesktopEarlyAdoptersRingKey = "DesktopEarlyAdoptersRing";

        /// <summary>
        /// The last ring confirmed by a successful feature query; it starts as false.
        /// </summary>
        private bool _isClientAnEarlyAdopter;
        #endregion

        /// <summary>
        /// Reports through completed whether the feature query succeeded. Sparkle is refreshed on
        /// both outcomes, so later checks have an instance to use.
        /// </summary>
        private void EnsureSparkleUpdatedAsync(Action<bool> completed = null)
        {
            this.QueryEarlyAdoptersFeatureAsync(onSuccess: () =>
            {
                bool isEarlyAdopter = FeatureManager.Instance.GetIsEarlyAdopterUser();

                // Update only if user has switched rings
                if (_isClientAnEarlyAdopter != isEarlyAdopter || _sparkle == null)
                {
                    this._isClientAnEarlyAdopter = isEarlyAdopter; // Only update early adopters feature when successful
                    LogManager.Instance.LogInfo("EnsureSparkleUpdatedAsync:: Early adopter mode updated to ", this._isClientAnEarlyAdopter);
                    this.ResetSparkleInstance(_isClientAnEarlyAdopter);
                }
                else
                {
                    LogManager.Instance.LogInfo("EnsureSparkleUpdatedAsync:: No change in the early adopters feature settings; skip re-initiazing Sparkle...");
                }

                if (completed != null)
                {
                    completed(true);
                }
            }, onFailure: () => 
            {
                // On failure the instance is rebuilt from whatever FeatureManager reports now, but
                // _isClientAnEarlyAdopter is not updated. The next successful query therefore
                // compares against the last confirmed ring and may rebuild again.
                this.ResetSparkleInstance(FeatureManager.Instance.GetIsEarlyAdopterUser());

                if (completed != null)
                {
                    completed(false);
                }
            });
        }

        /// <summary>
        /// Updates Sparkle instance to point to either the Early Adopters or Live/Pilot upgrade URL depending on the value given
        /// </summary>
        /// <param name="useEarlyAdoptersURL"></param>
        private void ResetSparkleInstance(bool useEarlyAdoptersURL)
        {
            /// Note that disposing the <see cref="Sparkle"/> instance will not interfere with downloading an upgrade: It only needs to
            /// be disposed once during the application shutdown phase as it only schedules indefinitely repeating checks for upgrades.
            string url = useEarlyAdoptersURL ? ConfigManager.AppSettings.SparkleUrlEarlyAdopters : ConfigManager.AppSettings.SparkleUrl;
            // The previous instance is disposed before the replacement is created, so only one
            // instance is active at a time.
            if (this._sparkle != null)
            {
                this._sparkle.Dispose();
            }
            // The proxy is resolved for the chosen appcast URL, and the environment name from
            // ConfigManager is passed alongside it.
            this._sparkle = new Sparkle(url, ConfigManager.GetEnvironment().ToString())
            {
                ShowDiagnosticWindow = true,
                EnableServiceMode = true,
                EnableSilentMode = true,
                Proxy = (WebProxy)ProxyHelper.GetWebProxy(new Uri(url))
            };
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; completion is seen only through
        /// onSuccess or onFailure, which run after AssessEnabledFeaturesAsync finishes.
        /// </summary>
        private async void QueryEarlyAdoptersFeatureAsync(Action onSuccess, Action onFailure)
        {
            bool success = await FeatureManager.Instance.AssessEnabledFeaturesAsync(); // This checks the early adopter specific upgrade URL
            if (success)
            {
                LogManager.Instance.LogInfo("QueryEarlyAdoptersFeatureAsync:: Early adopter feature was retrieved");
                if (onSuccess != null) onSuccess();
            }
            else
            {
                LogManager.Instance.LogError("QueryEarlyAdoptersFeatureAsync:: Failed to retrieve features");
                if (onFailure != null) onFailure();
            }
        }

        /// <summary>
        /// Ensure Sparkle is initialized in case it's called from Login. Componse <see cref="CheckIsUpdateRequired"/> into such path.
        /// </summary>
        /// <param name="completed"></param>
        public void CheckIsUpdateRequiredAsync(Action<bool> completed)
        {
            // Each call re-runs the feature query, and may rebuild Sparkle, before checking. A
            // failed query yields false without any check, and a null completed skips the check.
            this.EnsureSparkleUpdatedAsync(checkSucceeded =>
            {
                if (completed != null)
                {
                    bool isUpdateRequired = false;
                    if (!checkSucceeded)
                    {
                        LogManager.Instance.LogWarning("CheckIsUpdateRequiredAsync:: Sparkle update check failed; skip upgrade check.");
                    }
                    else
                    {
                        isUpdateRequired = CheckIsUpdateRequired();
                    }

                    completed(isUpdateRequired);
                }
            });
        }

        private bool CheckIsUpdateRequired()
        {
            // The version string is discarded because only the flag matters here, but the call
            // still refreshes _latestVersion.
            string appcastVersion = string.Empty;
            return this.CheckUpdateAndGetAppcastVersion(out appcastVersion);
        }

        /// <summary>
        /// Check if update is required and if it is fill in the appcast's version information
        /// </summary>
        public bool CheckUpdateAndGetAppcastVersion(out string appcastVersion)
        {
            // The gates run in order. Auto-upgrade turned off, no Sparkle instance yet, or no
            // application config each return false and leave appcastVersion empty.
            appcastVersion = string.Empty;
            bool isAutoUpgradeEnabled = FeatureManager.Instance.GetIsDesktopAutoUpgradeEnabled();
            if (!isAutoUpgradeEnabled)
            {
                LogManager.Instance.LogWarning("CheckIsUpdateRequired:: DesktopAutoUpgradeEnabled = false, skip upgrading.");
                return false;
            }

            if (_sparkle == null)
            {
                return false;
            }
            var configuration = _sparkle.GetApplicationConfig();
            if(configuration == null)
            {
                LogManager.Instance.LogWarning("CheckIsUpdateRequired:: Failed to get sparkle application config, skip upgrading.");
                return false;
            }
            // Also fills _latestVersion through the out parameter. If that comes back null, the
            // required flag is still returned unchanged but appcastVersion stays empty.
            bool isRequired = _sparkle.IsUpdateRequired(configuration, out _latestVersion);

            if (_latestVersion == null)
            {
                LogManager.Instance.LogError("CheckIsUpdateRequired:: Failed to get the appcast version, skip upgrading.");
            }
            else
            {
                appcastVersion = _latestVersion.Version;
                LogManager.Instance.LogInfo($"CheckIsUpdateRequired:: Local installed version is {configuration.InstalledVersion}, appcast version to install is {_latestVersion.Version}, update required is {isRequired}");
            }

            return isRequired;
        }

        public bool CheckIsPluginUpdateRequired()
        {
            // True when SystemHelper reports that the plugin is not up to date.
            return !SystemHelper.Instance.IsPluginUpToDate();
        }

        /// <summary>
        /// Calls process with progress percentages, then success with the temp file path or error
        /// with a flag and exception. The default zero timeout means no time limit.
        /// </summary>
        public void DownloadFile(Action<int> process, Action<string> success, Action<bool, Exception> error, TimeSpan timeout = new TimeSpan())
        {
            // Re-runs the update check so _latestVersion reflects the current appcast; when no
            // update is required, error(false, ...) is called and nothing is downloaded.
            if (!CheckIsUpdateRequired())
            {
                error(false, new InvalidOperationException("No latest version found"));
                return;
            }

            try
            {
                // The file name is the last '/' segment of the download link; for example, a link
                // ending in "/files/setup.exe" is saved as setup.exe in the user's temp folder.
                var links = _latestVersion.DownloadLink.Split('/');
                var filename = links[links.Length - 1];
                var tempName = System.Environment.ExpandEnvironmentVariables(@"%temp%\" + filename);

                var client = new WebClient();
                client.Proxy = ProxyHelper.GetWebProxy(new Uri(_latestVersion.DownloadLink));
                // A non-zero timeout starts a stopwatch; the default TimeSpan leaves sw null, so
                // the time limit is never checked.
                Stopwatch sw = timeout != new TimeSpan() ? Stopwatch.StartNew() : null;
                client.DownloadProgressChanged += (o, e) =>
                {
                    // The limit is checked only when a progress event arrives, so a stalled
                    // download is not cancelled until the next event after the timeout has passed.
                    if (sw != null && sw.Elapsed > timeout)
                    {
                        client.CancelAsync();
                        return;
                    }
                    process(e.ProgressPercentage);
                };
                client.DownloadFileCompleted += (o, e) =>
                {
                    // A finished, error-free download counts as success only after CheckDSA
                    // accepts the file against _latestVersion; a rejected file gives error(true,
                    // ...).
                    if (!e.Cancelled && null == e.Error)
                    {
                        if (NetSparkleCheckAndInstall.CheckDSA(_sparkle, _latestVersion, tempName))
                        {
                            success(tempName);
                        }
                        else
                        {
                            error(true, new ApplicationException("CheckDSA failed"));
                        }
                    }
                    else
                    {
                        // A cancellation, including one from the timeout above, passes true with
                        // the completion's error; other failures pass false and the error.
                        error(e.Cancelled, e.Error);
                    }
                    // Disposed after the callbacks run, on every completion path.
                    client.Dispose();
                };
                client.DownloadFileAsync(new Uri(_latestVersion.DownloadLink), tempName);
            }
            catch (Exception ex)
            {
                // Failures while preparing the download, such as a missing or malformed link, go
                // to error with false.
                error(false, ex);
            }
        }

        // Install and start the raw upgrade MSI file.
        public void InstallUpgrade(string fileName, bool autoStart = true)
        {
            LogManager.Instance.LogInfo("Start installing the upgrade...");

            // Reset skip flag so that next app start can check again for plugin updates
            UserManager.Instance.ResetSkipPluginUpdateCheck();

            // Starting the installer, shutting down and sending the metric are queued through
            // UIRunner.BeginInvoke, so InstallUpgrade returns before they run.
            UIRunner.Instance.BeginInvoke(() =>
            {
                try
                {
                    // Start MSI and exit app.

                    LogManager.Instance.LogInfo("Start installer process and trying to shut down app");

                    Stopwatch stopWatch = Stopwatch.StartNew();
                    // autoStart false only adds the /nas switch. Both forms pass the same
                    // desktop-icon and silent arguments, and the window is hidden.
                    System.Diagnostics.Process.Start(new ProcessStartInfo()
                    {
                        FileName = fileName,
                        Arguments = (autoStart ? @"/MERGETASKS=""!desktopicon"" /silent" : @"/nas /MERGETASKS=""!desktopicon"" /silent"),
                        WindowStyle = ProcessWindowStyle.Hidden,
                        UseShellExecute = false
                    });

                    WindowManager.Instance.ShutdownApp();
                    stopWatch.Stop();

                    LogManager.Instance.LogInfo("Shut down the app successfully");

                    // shutdown_latency covers starting the installer plus ShutdownApp, in
                    // milliseconds.
                    var shutDownLatency = stopWatch.Elapsed.TotalMilliseconds;
                    var metricList = new List<KeyValuePair<string, double>>() { new KeyValuePair<string, double>("shutdown_latency", shutDownLatency) };

                    LogManager.Instance.LogInfo("Sending upgrade shut down metric");

                    MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.AppUpgradeShutDown, null, metricList);
                    // MetricsManager is disposed right after the last metric is sent because the
                    // app is shutting down.
                    MetricsManager.Instance.Dispose();
                }
                catch (Exception exception)
                {
                    LogManager.Instance.LogError("Failed to install the upgrade..." + exception.Message);
                    DialogHelper.Instance.ShowDialogEx(null, Resources.EvmevoUpgradeManager_InstallUpgrade_Install_Upgrade_Error,
                            Resources.EvmevoUpgradeManager_InstallUpgrade_Failed_to_Install_the_Upgrade,
                            Resources.EvmevoUpgradeManager_InstallUpgrade_Evmevo_has_been_blocked_by_group_policy__For_more_information__contact_your_system_administrator_,
                            new string[] { Resources.EvmevoUpgradeManager_InstallUpgrade_OK }, DialogHelper.ErrorIcon);
                    // In order to not have a lingering process, just exit it.
                    Environment.Exit(0);
                }
            });
        }

        #region IDisposable

        /// <summary>
        /// Disposes the current Sparkle instance but leaves the field set.
        /// </summary>
        public void Dispose()
        {
            if (this._sparkle != null)
            {
                this._sparkle.Dispose();
            }
        }

        #endregion
    }
}
