/*
 * Starts the client as one instance per user: a per-user mutex decides whether this process runs,
 * or hands its command-line arguments over a per-user named pipe to the process already running
 * and then quits. The running instance hosts that pipe and sends crash reports left by earlier
 * runs. It then checks prerequisites and connectivity, registers view and view-model pairs, starts
 * the onboarding tasks and the tray icon, and tries a saved login. The login result decides
 * between handling the arguments and showing the login window. Unhandled exceptions from the
 * dispatcher, the app domain and unobserved tasks all end in one routine, which logs them and
 * writes a minidump and a JSON report for the next start to send. The started and exited flags tie
 * startup to RunExitDuties, which runs the teardown at most once and skips the parts that startup
 * never reached.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using RenveDex.ApplicationManagement.WINAPI;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Managers.Reachability;
using RenveDex.OnboardingTasks;
using Strings = RenveDex.Properties.Resources;
using RenveDex.Screen;
using RenveDex.ViewModels;
using RenveDex.Views;
using EventManager = RenveDex.Managers.EventManager;

namespace RenveDex
{
    /// <summary>
    /// The client's start: one instance per user, the crash hooks, the checks, the window registry and the
    /// first window; at exit, the duties that the window manager's shutdown leaves.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The user name makes the pipe per user, so instances run by different users on one
        /// machine never reach each other; HostIpc and ForwardArguments must build this same
        /// address.
        /// </summary>
        private static readonly string IpcAddress = "net.pipe://localhost/RenveDex/" + Environment.UserName;
        private Mutex instanceMutex;
        private ServiceHost ipcHost;
        /// <summary>
        /// Set only once ScreenClient has been initialised; RunExitDuties reads it to skip tearing
        /// down things that an early shutdown never created.
        /// </summary>
        private bool started;
        /// <summary>
        /// Guards RunExitDuties, which both the dispatcher's ShutdownStarted and OnExit can call.
        /// </summary>
        private bool exited;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            IUIRunner runner = UIRunner.Instance;
            // Handled = true keeps the dispatcher running after a UI-thread exception, so the user
            // gets the crash dialog instead of the process ending at once.
            DispatcherUnhandledException += (s, a) => { a.Handled = true; LogAndSendException(a.Exception); };
            AppDomain.CurrentDomain.UnhandledException += (s, a) => LogAndSendException(a.ExceptionObject as Exception);
            // SetObserved stops the runtime from escalating the unobserved task exception any
            // further.
            TaskScheduler.UnobservedTaskException += (s, a) => { a.SetObserved(); LogAndSendException(a.Exception); };
            // Hooked before any Shutdown call below, so even the early exits dispose the mutex and
            // abort the pipe host.
            Dispatcher.ShutdownStarted += (s, a) => RunExitDuties();

            // initiallyOwned only takes effect when the mutex is newly created; firstInstance is
            // false when another process of the same user already holds this name.
            instanceMutex = new Mutex(true, "RenveDex.SingleInstance." + Environment.UserName, out bool firstInstance);
            if (!firstInstance)
            {
                // Arguments are forwarded even when the array is empty, so every second launch
                // calls HandleArguments in the running instance.
                ForwardArguments(e.Args);
                Shutdown();
                return;
            }
            // Hosted before the checks below, so a later launch can connect to this instance even
            // while it waits on one of their message boxes.
            HostIpc();
            // Runs before the checks, so reports from an earlier crash are tried even when this
            // start stops at a check.
            SendSavedCrashReports();

            // Connectivity is only checked once the prerequisites pass. started is still false at
            // this point, so the exit teardown skips ScreenClient, the tray icon and the settings.
            if (!CheckPrerequisites() || !CheckConnectivity())
            {
                Shutdown();
                return;
            }

            ScreenClient.Init();
            // Set right after ScreenClient.Init, so if any later step throws, the exit teardown
            // still terminates it.
            started = true;
            UIHelper.Initialize();
            // Must come before any ShowWindow, including the one in the login-failure callback;
            // ShowWindow is called with a view-model type, and only this registration pairs that
            // type with its view.
            RegisterWindows(WindowManager.Instance);
            OnboardingTasksManager.Instance.Init();
            OnboardingTasksManager.Instance.Add(new GetEvmevoMobileTask());
            OnboardingTasksManager.Instance.Add(new SuggestedContactsTask());
            WindowManager.Instance.CreateTaskBarIcon(true);
            LogHelper.RemoveOutOfDateLogs();

            // One IPCHelper serves both login outcomes; the failure path reads CarriedLink from it
            // after HandleArguments has run.
            var ipc = new IPCHelper();
            // On success the login event is sent first and the startup arguments are handled after
            // it; with no arguments, only the event is sent.
            LoginHelper.TryLogin(() =>
            {
                EventManager.Instance.Send(new LoginCompletedEvent());
                if (e.Args.Length > 0)
                {
                    ipc.HandleArguments(e.Args);
                }
            }, err => UIRunner.Instance.BeginInvoke(() =>
            {
                if (e.Args.Length > 0)
                {
                    // Set before HandleArguments, so that this handling of the arguments already
                    // sees the flag.
                    ipc.QuitAfterGuestCall = true;
                    ipc.HandleArguments(e.Args);
                    // When the arguments carried a link, the login window is not shown; with no
                    // arguments, or without a link, it is.
                    if (ipc.CarriedLink)
                    {
                        return;
                    }
                }
                LogManager.Instance.LogInfo(Strings.App_OnStartup_Saved_Credentials_are_not_good__Login_in_could_not_be_completed___Showing_Login_screen_);
                WindowManager.Instance.ShowWindow(typeof(IdentityLoginViewModel));
            }));
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Also reached through ShutdownStarted; because of the exited flag, whichever call
            // comes second does nothing.
            RunExitDuties();
            base.OnExit(e);
        }

        /// <summary>
        /// Runs once, from Exit or from the dispatcher's shutdown: ShutdownHelper shuts the dispatcher down
        /// before the queued shutdown that raises Exit can run.
        /// </summary>
        private void RunExitDuties()
        {
            if (exited)
            {
                return;
            }
            // Set before the teardown, so a throw inside it cannot make the other caller run it
            // again.
            exited = true;
            if (started)
            {
                ScreenClient.Terminate();
                WindowManager.Instance.CloseTaskbarIcon();
                ChimeClientManager.Instance.Dispose();
                ConfigManager.AppSettings.Save();
            }
            if (ipcHost != null)
            {
                // Abort takes the pipe host down at once, without the graceful wait for calls in
                // progress that Close would do.
                ipcHost.Abort();
            }
            // The null check covers a teardown that starts before the mutex has been created.
            instanceMutex?.Dispose();
        }

        /// <summary>
        /// Pairs each view type with its view model; every window opened by view-model type
        /// elsewhere must appear in this list.
        /// </summary>
        private static void RegisterWindows(IWindowManager windows)
        {
            windows.Register(typeof(AppWindow), typeof(AppWindowViewModel));
            windows.Register(typeof(ProxySettings), typeof(ProxySettingsViewModel));
            windows.Register(typeof(AboutView), typeof(AboutViewModel));
            windows.Register(typeof(AnonymousJoinMeetingView), typeof(AnonymousJoinMeetingViewModel));
            windows.Register(typeof(CallFeedbackView), typeof(CallFeedbackViewModel));
            windows.Register(typeof(ContactCustomerCareView), typeof(ContactCustomerCareViewModel));
            windows.Register(typeof(ContactSelectView), typeof(ContactSelectViewModel));
            windows.Register(typeof(ContactsSelectorView), typeof(ContactsSelectorViewModel));
            windows.Register(typeof(ContactsView), typeof(ContactsViewModel));
            windows.Register(typeof(CreateRoomView), typeof(CreateRoomViewModel));
            windows.Register(typeof(DiagnosticLogsView), typeof(DiagnosticLogsViewModel));
            windows.Register(typeof(EditMembersView), typeof(EditMembersViewModel));
            windows.Register(typeof(EditRoomView), typeof(EditRoomViewModel));
            windows.Register(typeof(EditWebhookView), typeof(EditWebhookViewModel));
            windows.Register(typeof(EnableMeetAtEvmevoComView), typeof(EnableMeetAtEvmevoComViewModel));
            windows.Register(typeof(FeedbackView), typeof(FeedbackViewModel));
            windows.Register(typeof(GetEvmevoMobileView), typeof(GetEvmevoMobileViewModel));
            windows.Register(typeof(IdentityLoginView), typeof(IdentityLoginViewModel));
            windows.Register(typeof(InviteView), typeof(InviteViewModel));
            windows.Register(typeof(JoinByPinView), typeof(JoinByPinViewModel));
            windows.Register(typeof(JoinMeetingView), typeof(JoinMeetingViewModel));
            windows.Register(typeof(ManageWebhooksView), typeof(ManageWebhooksViewModel));
            windows.Register(typeof(NetworkDiagnosticView), typeof(NetworkDiagnosticViewModel));
            windows.Register(typeof(PasswordRequiredView), typeof(PasswordRequiredViewModel));
            windows.Register(typeof(PresenterControlsView), typeof(PresenterControlsViewModel));
            windows.Register(typeof(RoomMuteNotificationsView), typeof(RoomMuteNotificationsViewModel));
            windows.Register(typeof(RoomsPickerView), typeof(RoomsPickerViewModel));
            windows.Register(typeof(RosterView), typeof(RosterViewModel));
            windows.Register(typeof(SaveAttachmentView), typeof(SaveAttachmentViewModel));
            windows.Register(typeof(Views.ScreenClientView), typeof(ScreenClientViewModel));
            windows.Register(typeof(ScheduleDialogView), typeof(ScheduleDialogViewModel));
            windows.Register(typeof(SendCallTonesView), typeof(SendCallTonesViewModel));
            windows.Register(typeof(SettingsView), typeof(SettingsViewModel));
            windows.Register(typeof(SignInWithPingIdentityView), typeof(SignInWithPingIdentityViewModel));
            windows.Register(typeof(SignOutView), typeof(SignOutViewModel));
            windows.Register(typeof(StartNewMeetingView), typeof(StartNewMeetingViewModel));
            windows.Register(typeof(SuggestedContactsView), typeof(SuggestedContactsViewModel));
            windows.Register(typeof(UpdatePersonalizedLinkView), typeof(UpdatePersonalizedLinkViewModel));
            windows.Register(typeof(VideoClientView), typeof(VideoClientViewModel));
            windows.Register(typeof(WindowsImageViewerView), typeof(WindowsImageViewerViewModel));
        }

        private void HostIpc()
        {
            try
            {
                ipcHost = new ServiceHost(typeof(IPCHelper), new Uri(IpcAddress));
                // The empty relative address places the endpoint at IpcAddress itself, which is
                // where ForwardArguments connects.
                ipcHost.AddServiceEndpoint(typeof(IIPCHelper), new NetNamedPipeBinding(), "");
                ipcHost.Open();
            }
            catch (Exception ex)
            {
                // A failure is only logged; this instance keeps running, but later launches of
                // this user cannot forward their arguments to it and log that instead.
                LogManager.Instance.LogError("App: could not host the instance channel: " + ex.Message);
            }
        }

        private static void ForwardArguments(string[] args)
        {
            try
            {
                // Uses the same binding and address as HostIpc. If the call fails, the arguments
                // are lost, because OnStartup shuts this process down either way.
                var factory = new ChannelFactory<IIPCHelper>(new NetNamedPipeBinding(), new EndpointAddress(IpcAddress));
                factory.CreateChannel().HandleArguments(args);
                factory.Close();
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError("App: could not reach the running instance: " + ex.Message);
            }
        }

        private static bool CheckPrerequisites()
        {
            // The version and release outputs are not used; only the boolean result decides.
            if (SystemHelper.Instance.IsNet45PlusInstalled(out string version, out int? release))
            {
                return true;
            }
            MessageBox.Show(Strings.App_OnStartup_NET_4_5_Or_Later_Not_Installed, Strings.App_OnStartup_Prerequisite_Check);
            return false;
        }

        private static bool CheckConnectivity()
        {
            // Each Yes repeats the reachability test, and any other answer ends startup through
            // the false return, so startup blocks here until the network is reachable or the user
            // gives up.
            while (!NetworkReachability.Instance.Reachability().isSuccess)
            {
                var answer = MessageBox.Show(
                    Strings.App_OnStartup_There_is_no_Internet_connection_at_this_time__Would_you_like_to_try_to_connect_again_,
                    Strings.App_OnStartup_No_Internet_Connection, MessageBoxButton.YesNo);
                if (answer != MessageBoxResult.Yes)
                {
                    return false;
                }
            }
            return true;
        }

        private static void LogAndSendException(Exception ex)
        {
            // The AppDomain handler passes ExceptionObject through an as-cast, so a thrown object
            // that is not an Exception arrives as null and is skipped.
            if (ex == null)
            {
                return;
            }
            LogManager.Instance.LogError("Unhandled exception: " + HockeyAppHelper.StackTraceToString(ex));
            try
            {
                Directory.CreateDirectory(DumpFilesHelper.GetDumpFolder());
                // The dump and the report share one base name, a UTC timestamp to the second;
                // SendSavedCrashReports later picks up only the .json file.
                string name = Path.Combine(DumpFilesHelper.GetDumpFolder(), DateTime.UtcNow.ToString("yyyyMMddHHmmss"));
                using (var dump = new FileStream(name + ".dmp", FileMode.Create))
                {
                    Process self = Process.GetCurrentProcess();
                    // Writes a normal minidump of this process into the file opened above.
                    Dbghelp.MiniDumpWriteDump(self.Handle, self.Id, dump.SafeFileHandle.DangerousGetHandle(),
                        Dbghelp.MINIDUMP_TYPE.MiniDumpNormal, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }
                HockeyAppHelper.SaveToFile(ex, ex.Message, name + ".json");
                new AppExceptionMetricHelper().SendMetrics("ExceptionName", ex.GetType().Name);
            }
            catch (Exception saveError)
            {
                // A failed save is only logged; the dialog below is still shown.
                LogManager.Instance.LogError("Could not save the crash report: " + saveError.Message);
            }
            // Shown for every reported exception, including those the dispatcher handler marked
            // handled, after which the application keeps running.
            MessageBox.Show(Strings.App_LogAndSendException_Please_uninstall_and_reinstall_Evmevo__If_that_does_not_solve_your_problem__please_contact_Evmevo_Support,
                Strings.App_LogAndSendException_Ok);
        }

        /// <summary>
        /// Crash reports saved by an earlier run are sent, then archived beside their dumps.
        /// </summary>
        private static void SendSavedCrashReports()
        {
            try
            {
                // Both folders are created first, so neither GetFiles nor Move fails on a missing
                // folder.
                Directory.CreateDirectory(DumpFilesHelper.GetDumpFolder());
                Directory.CreateDirectory(DumpFilesHelper.GetDumpArchiveFolder());
                foreach (string report in Directory.GetFiles(DumpFilesHelper.GetDumpFolder(), "*.json"))
                {
                    try
                    {
                        HockeyAppHelper.SendFileToHockey(report);
                    }
                    catch (Exception ex)
                    {
                        // A report that fails to send is still moved to the archive below, so each
                        // report is tried only once.
                        LogManager.Instance.LogError(Strings.App_LogAndSendException_Bad_file + " " + ex.Message);
                    }
                    // If Move throws, for instance because the archive already holds a file of
                    // that name, the outer catch ends the loop and the remaining reports wait for
                    // a later start.
                    File.Move(report, Path.Combine(DumpFilesHelper.GetDumpArchiveFolder(), Path.GetFileName(report)));
                }
                DumpFilesHelper.RemoveOlderDumps();
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError("Could not send saved crash reports: " + ex.Message);
            }
        }
    }
}
