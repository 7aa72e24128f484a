/*
 * Drives the main window's self-upgrade flow: a countdown banner, the download with progress, the
 * install and user deferral, plus the Outlook plugin version prompts and disposal of the window's
 * timers. EnsureUpgradeBannerAndCountdown decides on the UI thread whether an upgrade banner is
 * shown and starts a one-second countdown timer that calls DoUpgrade when it reaches zero.
 * DoUpgrade downloads through the upgrade manager, writes the percentage into UpgradeProcess, and
 * checks again for an ongoing meeting before installing. UpgradeProcess and ShowUpgradeBanner are
 * shared state: a non-null UpgradeProcess marks an upgrade under way, and every skip or failure
 * path resets both.
 */
using RenveDex.Controls;
using RenveDex.Chat;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Application main window's view model (which is also the data context).
    /// </summary>
    public partial class AppWindowViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Perform automatic upgrading.
        /// </summary>
        public void DoUpgrade(bool force = false, bool autoStart = true)
        {
            // A non-null UpgradeProcess means an upgrade has already started, so this call does
            // nothing.
            if (UpgradeProcess != null)
            {
                return;
            }
            // Every check and state change is queued through UIRunner.BeginInvoke, so DoUpgrade
            // returns before the download begins.
            UIRunner.Instance.BeginInvoke(() =>
            {
                // force bypasses the meeting check. When the upgrade is deferred, progress and
                // banner are both cleared, so a later countdown or manual check can start it
                // again.
                if (!force && IsMeetingOngoing)
                {
                    LogManager.Instance.LogInfo(
                        "DoUpgrade() - There is an ongoing meeting, defer the download.");
                    UpgradeProcess = null;
                    ShowUpgradeBanner = false;
                    return;
                }

                var manager = EvmevoUpgradeManager.Instance;

                // Zero marks the download as started for the guard above and gives the progress
                // display its starting value.
                UpgradeProcess = 0;
                LogManager.Instance.LogInfo(
                    String.Format("DoUpgrade() - Start downloading the upgrade."));
                ShowUpgradeBanner = true;
                // Three callbacks follow: download progress as a percentage, completion with the
                // downloaded file name, and an error callback with a canceled flag and the
                // exception.
                manager.DownloadFile(
                    (percent) =>
                    {
                        UpgradeProcess =  percent;
                    },
                    (filename) =>
                    {
                        LogManager.Instance.LogInfo(
                            String.Format("DoUpgrade() - Successfully downloaded the upgrade. File name: {0}", filename));
                        JwtTokenDecoder.LogDecodedToken(LogManager.Instance, CredentialsManager.Instance.GetCredentials());
                        // Completion switches back to the UI thread and repeats the meeting check,
                        // since a meeting may have begun while the file was downloading.
                        UIRunner.Instance.BeginInvoke(() =>
                        {
                            if (!force && IsMeetingOngoing)
                            {
                                LogManager.Instance.LogInfo(
                                    "DoUpgrade() - There is an ongoing meeting, defer the installation of the upgrade.");
                                UpgradeProcess = null;
                                ShowUpgradeBanner = false;
                                return;
                            }
                            // On success UpgradeProcess stays at 100, not null, so further
                            // DoUpgrade calls are ignored while the installer runs.
                            UpgradeProcess = 100;
                            try
                            {
                                manager.InstallUpgrade(filename, autoStart);
                            }
                            catch (Exception)
                            {
                                // Only a fixed message is logged, not the exception. Resetting
                                // both values lets a later check try the upgrade again.
                                LogManager.Instance.LogInfo(
                                    "DoUpgrade() - Failed to install the upgrade...");
                                UpgradeProcess = null;
                                ShowUpgradeBanner = false;
                            }
                        });
                    },
                    (canceled, ex) =>
                    {
                        //There is an error, the upgrade has disappeared.
                        UpgradeProcess = null;
                        // This error path resets state directly, without dispatching to the UI
                        // thread as the completion path does.
                        ShowUpgradeBanner = false;
                        LogManager.Instance.LogError(String.Format("DoUpgrade() - Error occured while contacting server for auto update. Error {0}", ex.Message));
                    }, TimeSpan.FromSeconds(60));
            });
        }

        /// <summary>
        /// What counts as a meeting depends on the mode. Outside hybrid mode it is any joinable
        /// meeting. In hybrid mode it is only a subscribed meeting channel, either on the roster
        /// view model or on an open notification window whose data context is an
        /// IncomingCallViewModel. Joinable meetings are not consulted in hybrid mode.
        /// </summary>
        public bool IsMeetingOngoing
        {
            get
            {
                if (!UserManager.Instance.IsHybridMode)
                {
                    List<Meeting> meetings = JoinableMeetings;
                    // A null or empty list counts as no meeting.
                    if (meetings != null && meetings.Any())
                    {
                        return true;
                    }
                }
                else
                {
                    var rosterViewModel = RosterViewModel;
                    if(rosterViewModel != null && rosterViewModel.IsMeetingChannelSubscribed)
                    {
                        LogManager.Instance.LogInfo("Meeting channel is subscribed by rvm, ignore ReloadExpressEvent");
                        return true;
                    }
                    else if (WindowManager.Instance.FindNotificationWindow(
                        win => 
                        { 
                            if(win == null)
                            {
                                return false;
                            }

                            // Windows whose data context is not an IncomingCallViewModel cast to
                            // null and are not matched.
                            IncomingCallViewModel icvm = win.DataContext as IncomingCallViewModel;
                            return (icvm != null && icvm.IsMeetingChannelSubscribed); 
                        }) != null) 
                    {
                        LogManager.Instance.LogInfo("Meeting channel is subscribed by icvm, ignore ReloadExpressEvent");
                        return true;
                    }
                }

                return false;
            }
        }


        /// <summary>
        /// Ensure upgrade banner and count down.
        /// </summary>
        public void EnsureUpgradeBannerAndCountdown(bool startCountdown, bool isAutoCheck = true, bool skipMeetingCheck = false, int countdown = 15)
        {
            // startCountdown is true when an upgrade is required. isAutoCheck is false for a
            // user-requested check. skipMeetingCheck is also passed on to DoUpgrade as force.
            // countdown is in seconds.
            UIRunner.Instance.BeginInvoke(() =>
            {
                // && binds tighter than ||, so this returns when a banner is already showing, or
                // when meetings are checked and one is ongoing. Because of the first condition,
                // the up-to-date and plugin banners below are also skipped while the upgrade
                // banner is visible.
                if (ShowUpgradeBanner || !skipMeetingCheck && IsMeetingOngoing)
                {
                    LogManager.Instance.LogInfo(
                        "EnsureUpgradeBannerAndCountdown() - Upgrading or there is an ongoing meeting, skip this check.");
                    return;
                }
                if (startCountdown)
                {
                    LogManager.Instance.LogInfo("EnsureUpgradeBannerAndCountdown() - Start counting down = ", countdown);
                    ShowUpgradeBanner = true;

                    // Reset defered status
                    UpgradeMetricsHelper.SetIsUpgradeDefered(false);

                    CountDownTime = countdown;
                    // Reset the timer
                    if (countDownTimer != null)
                    {
                        // Disposing any earlier timer ensures only one countdown decrements
                        // CountDownTime.
                        countDownTimer.Dispose();
                        countDownTimer = null;
                        LogManager.Instance.LogInfo("EnsureUpgradeBannerAndCountdown() - countDownTimer object already exists, and hence setting it to null");
                    }

                    // System.Threading.Timer first fires after 1000 ms and then every 1000 ms on a
                    // thread-pool thread, not the UI thread.
                    countDownTimer = new Timer((state) =>
                    {
                        // A null CountDownTime compares false here and equals nothing below. The
                        // tick then hides the banner and stops the timer without upgrading.
                        if (CountDownTime > 0)
                        {
                            CountDownTime = CountDownTime - 1;
                            LogManager.Instance.LogInfo("EnsureUpgradeBannerAndCountdown() - The countdown timer is = ", CountDownTime);
                        }
                        else
                        {
                            // This branch runs only when a tick starts at zero or null, as with a
                            // countdown of 0 passed in. With 0 the banner is hidden here and then
                            // shown again by DoUpgrade through the check below.
                            LogManager.Instance.LogInfo("EnsureUpgradeBannerAndCountdown() - The countdown timer has reached zero...", CountDownTime);
                            ShowUpgradeBanner = false;
                            if (countDownTimer != null)
                            {
                                countDownTimer.Dispose();
                                countDownTimer = null;
                            }
                        }

                        // This check runs on the same tick as the decrement, so reaching zero
                        // upgrades at once instead of waiting a further second.
                        if (CountDownTime == 0)
                        {
                            // The countdown timer has reached zero, auto invoke upgrade.
                            LogManager.Instance.LogInfo("EnsureUpgradeBannerAndCountdown() - Countdown timer has timed out. Preparing for upgrade...");
                            if (countDownTimer != null)
                            {
                                countDownTimer.Dispose();
                                countDownTimer = null;
                            }

                            LogManager.Instance.LogInfo("EnsureUpgradeBannerAndCountdown() - Timeout, automatically start downloading the upgrade...");
                            // skipMeetingCheck becomes force, so a user-requested check ignores
                            // meetings for both the download and the install. autoStart keeps its
                            // default of true.
                            DoUpgrade(skipMeetingCheck);
                        }
                    }, null, 1000, 1000);
                }
                else
                {
                    LogManager.Instance.LogInfo("App is up to date");
                    // A manual check always ends with either the up-to-date banner or a plugin
                    // install, so the user gets feedback.
                    if (!isAutoCheck) // The "Check for Upgrade" button is clicked by user
                    {
                        if (!SystemHelper.Instance.IsPluginInstalled())
                        {
                            ShowUpToDateBanner = true;
                            LogManager.Instance.LogInfo("Outlook plugin is not installed.");
                        }
                        else if (!SystemHelper.Instance.IsPluginUpToDate())
                        {
                            LogManager.Instance.LogInfo("Outlook plugin is not the same version as app. Start Outlook plugin update process");
                            SystemHelper.Instance.InstallOutlookPlugin(true);
                        }
                        else
                        {
                            ShowUpToDateBanner = true;
                            LogManager.Instance.LogInfo("Outlook plugin is up to date.");
                        }
                    }
                    else // The check of updates is done automatically.
                    {
                        // An automatic plugin banner appears only if the user has not chosen to
                        // skip it and an installed plugin differs from the app version.
                        // SkipPluginUpgrade sets that skip flag.
                        if (skipMeetingCheck)
                        {
                            ShowUpToDateBanner = true;
                        }
                        else if (!UserManager.Instance.GetSkipPluginUpdateCheck() && SystemHelper.Instance.IsPluginInstalled() && !SystemHelper.Instance.IsPluginUpToDate())
                        {
                            LogManager.Instance.LogInfo("Outlook plugin is not the same version as app. Show upgrade plugin banner.");
                            ShowUpgradePluginBanner = true;
                        }
                    }

                    // No countdown runs in this branch, so CountDownTime is cleared to null.
                    CountDownTime = null;
                }
            });
        }

        /// <summary>
        /// Defer upgrading.
        /// </summary>
        private void DeferUpgrading()
        {
            // Deferral acts only while the upgrade banner is visible; otherwise the command does
            // nothing.
            if (ShowUpgradeBanner)
            {
                if (countDownTimer != null)
                {
                    countDownTimer.Dispose();
                    countDownTimer = null;
                }

                IsUpgradeDefered = true;

                // If upgrade is defered by the user, we save this as a metric to be send back to the server with the next metrics send request.
                UpgradeMetricsHelper.SetIsUpgradeDefered(true);

                // Restart the timer for check upgrade
                if (checkUpgradeTimer != null)
                {
                    // 30*60*1000 is 1,800,000 ms, so the next check fires once in 30 minutes. A
                    // period of -1 disables repeating. Nothing is rescheduled if the timer does
                    // not exist.
                    checkUpgradeTimer.Change(30*60*1000, -1);
                }
                ShowUpgradeBanner = false;
            }
        }

        /// <summary>
        /// Check for updated.
        /// </summary>
        private void CheckForUpdated()
        {
            // The check runs on a background thread, which does not keep the process alive. The
            // callback passes isAutoCheck false and skipMeetingCheck true, so a required upgrade
            // gets the 15-second countdown even during a meeting.
            new Thread(() =>
            {
                ShowUpToDateBanner = false;
                EvmevoUpgradeManager.Instance.CheckIsUpdateRequiredAsync((isRequired) =>
                    {
                        EnsureUpgradeBannerAndCountdown(isRequired, false, true);
                    });
            })
            {IsBackground = true}.Start();
        }

        /// <summary>
        /// Upgrade the Outlook plugin.
        /// </summary>
        private void UpgradePlugin()
        {
            // Hiding the banner first means repeated clicks do not start the plugin install again.
            if (ShowUpgradePluginBanner)
            {
                ShowUpgradePluginBanner = false;
                SystemHelper.Instance.InstallOutlookPlugin(true);
            }
        }

        /// <summary>
        /// Skip plugin upgrade
        /// </summary>
        private void SkipPluginUpgrade()
        {
            if (ShowUpgradePluginBanner)
            {
                // The persisted flag suppresses the automatic plugin banner in later checks. A
                // manual check still offers the plugin update.
                UserManager.Instance.SaveSkipPluginUpdateCheck(true);
                ShowUpgradePluginBanner = false;
            }
        }

        /// <summary>
        /// Get the open release note command.
        /// </summary>
        public ICommand OpenReleaseNoteCommand
        {
            get
            {
                // Each read of this property creates a new DelegateCommand instance.
                return new DelegateCommand(() =>
                {
                    ProcessStartHelper.StartProcess(ConfigManager.AppSettings.ReleaseNoteUrl,
                        "Error opening release notes");
                });
            }
        }

        /// <summary>
        /// Get the notice latter command.
        /// </summary>
        public ICommand DeferUpgradingCommand
        {
            get
            {
                // The message is logged when the property is read, which may be when a binding
                // fetches the command, not when the user clicks.
                LogManager.Instance.LogInfo("Manually defer the upgrade...");
                return new DelegateCommand(DeferUpgrading);
            }
        }

        /// <summary>
        /// Get the check for updates command.
        /// </summary>
        public ICommand CheckForUpdatedCommand
        {
            get
            {
                LogManager.Instance.LogInfo("Manually check the upgrade...");
                return new DelegateCommand(CheckForUpdated);
            }
        }

        /// <summary>
        /// Get the upgrade plugin command.
        /// </summary>
        public ICommand UpgradePluginCommand
        {
            get
            {
                LogManager.Instance.LogInfo("Manually upgrade plugin...");
                return new DelegateCommand(UpgradePlugin);
            }
        }

        /// <summary>
        /// Get the skip upgrading plugin command.
        /// </summary>
        public ICommand SkipUpgradePluginCommand
        {
            get
            {
                LogManager.Instance.LogInfo("Manually skip the plugin upgrade...");
                return new DelegateCommand(SkipPluginUpgrade);
            }
        }

        /// <summary>
        /// Dispose the application window view model.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Resources are released here, so the finalizer is suppressed, following the standard
            // dispose pattern.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Do dispose the application windows view model.
        /// </summary>
        /// <param name="disposing">Should manually disposes all resources owned by the class (not including the base class.)</param>
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is released here.
            if (disposing)
            {
                if (RosterViewModel != null)
                {
                    // RosterViewModel is disposed but not set to null, so later reads still return
                    // the disposed instance.
                    RosterViewModel.Dispose();
                }

                // Stop all the timer
                if (connectingCountDownTimer != null)
                {
                    connectingCountDownTimer.Dispose();
                    connectingCountDownTimer = null;
                }

                if (checkUpgradeTimer != null)
                {
                    checkUpgradeTimer.Dispose();
                    checkUpgradeTimer = null;
                }
                if (countDownTimer != null)
                {
                    countDownTimer.Dispose();
                    countDownTimer = null;
                }

                // Event unregistration comes last, after every timer is stopped, so a timer
                // callback cannot fire into a half-disposed view model.
                EventManager.Instance.UnregisterAll(this);
            }
        }
    }
}
