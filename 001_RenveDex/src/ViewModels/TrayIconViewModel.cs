/*
 * Reacts to system idle and lock events by moving the signed-in user's device between idle, locked
 * and available, and exposes the commands behind the tray icon menu. Both event handlers are
 * registered in the constructor with this view model as owner. Opening the main window depends on
 * IsAnonymous: a signed-in user gets a ShowMainWindowEvent, while an anonymous user only gets an
 * already open meeting or sign-in window brought forward. Sign-out, quit, help and about either
 * send application events or open windows through the shared manager singletons.
 */
using System.Drawing;
using System.Windows.Input;
using RenveDex.Controls;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    public class TrayIconViewModel : BaseViewModel
    {
        /// <summary>
        /// The tray icon image defaults to an embedded resource, and the setter raises change
        /// notification so a bound tray control picks up a replacement.
        /// </summary>
        private Icon icon = Resources.worktalk_icon;
        private string toolTip = Resources.Title;
        private bool _isAnonymous;

        public Icon Icon
        {
            get { return icon; }
            set
            {
                icon = value;
                RaisePropertyChanged(() => Icon);
            }
        }

        /// <summary>
        /// There is no setter, so the tooltip stays the resource title for the object's whole life.
        /// </summary>
        public string ToolTip
        {
            get { return toolTip; }
        }

        /// <summary>
        /// Chooses between the two paths in TriggerShowMainWindow.
        /// </summary>
        public bool IsAnonymous
        {
            get { return _isAnonymous; }
            set { SetValueAndRaiseEvent(ref _isAnonymous, value, () => IsAnonymous); }
        }

        public TrayIconViewModel()
        {
            // Registered with this instance as owner, so both handlers keep firing for as long as
            // the event manager holds the registration.
            EventManager.Instance.Register<SystemIdleEvent>(this, HandleSystemIdleEvent);
            EventManager.Instance.Register<SystemLockedEvent>(this, HandleLockedEvent);
        }

        /// <summary>
        /// A lock puts the device in the locked state and an unlock makes it available. When
        /// GetDevice returns null, the event is only logged.
        /// </summary>
        private void HandleLockedEvent(SystemLockedEvent arg)
        {
            LogManager.Instance.LogInfo("System was locked: ", arg.Locked);
            var windowsDevice = UserManager.Instance.GetDevice();

            if (windowsDevice != null)
            {
                if (arg.Locked)
                {
                    windowsDevice.SetLocked();
                }
                else
                {
                    windowsDevice.SetAvailable();
                }
            }
        }

        /// <summary>
        /// Each read builds a new command, and CanExecute always returns true, so the menu item is
        /// never disabled.
        /// </summary>
        public ICommand ShowMainWindow
        {
            get { return new DelegateCommand(TriggerShowMainWindow, CanExecute); }
        }

        /// <summary>
        /// In anonymous mode nothing is created here. Only windows already tracked by the window
        /// manager can be shown.
        /// </summary>
        private void TriggerShowMainWindow()
        {
            if (IsAnonymous)
            {
                // An open call notification popup takes precedence, so clicking the tray does
                // nothing while a call is being offered.
                var theWindow = WindowManager.Instance.FindNotificationWindow(win => win?.DataContext is ICallNotificationViewModel);
                if (theWindow != null)
                {
                    LogManager.Instance.LogInfo("TrayIconVM: found AnswerCallPopup, ignore");
                    return;
                }

                // The join-by-pin window is checked before the sign-in window. If neither is
                // active, the click has no effect.
                if (WindowManager.Instance.ActiveWindows.ContainsKey(typeof(JoinByPinViewModel)))
                {
                    LogManager.Instance.LogInfo("TrayIconVM: show meeting window");
                    WindowManager.Instance.ShowWindow(typeof(JoinByPinViewModel));
                }
                else if (WindowManager.Instance.ActiveWindows.ContainsKey(typeof(IdentityLoginViewModel)))
                {
                    LogManager.Instance.LogInfo("TrayIconVM: show signin window");
                    WindowManager.Instance.ShowWindow(typeof(IdentityLoginViewModel));
                }
            }
            else
            {
                LogManager.Instance.LogInfo("TrayIconVM: Firing ShowMainWindowEvent");
                EventManager.Instance.Send(new ShowMainWindowEvent());
            }
        }

        /// <summary>
        /// Idle passes the reported idle seconds to the device, and returning from idle sets it
        /// available again.
        /// </summary>
        private void HandleSystemIdleEvent(SystemIdleEvent arg)
        {
            LogManager.Instance.LogInfo("SystemIdleEventHandled: ", arg.Idle);
            var windowsDevice = UserManager.Instance.GetDevice();

            // got it when sign out
            if (windowsDevice != null)
            {
                if (arg.Idle)
                {
                    windowsDevice.SetIdle(arg.Seconds);
                }
                else
                {
                    windowsDevice.SetAvailable();
                }
            }
        }

        public ICommand QuitClicked
        {
            get { return new DelegateCommand(TriggerShutDownAppEvent, CanExecute); }
        }

        private bool CanExecute()
        {
            return true;
        }

        public ICommand Signout
        {
            get { return new DelegateCommand(TriggerLogoutAppEvent, CanExecute); }
        }

        /// <summary>
        /// On a conference room computer, signing out first requires a password, asked for in a
        /// modal PasswordRequired window of the SignOut type. Elsewhere, logout goes straight to
        /// the helper.
        /// </summary>
        private void TriggerLogoutAppEvent()
        {
            if (ConfigManager.AppSettings.IsConferenceRoomComputer)
            {
                var passwordRequiredVM = new PasswordRequiredViewModel(PasswordRequiredTypeEnum.SignOut);
                WindowManager.Instance.ShowModalWindow(typeof (PasswordRequiredViewModel), viewModel: passwordRequiredVM);
            }
            else
            {
                // The helper receives a callback that sends whatever logout event it builds.
                // Whether and when it is sent is decided inside TryLogout.
                LogoutHelper.TryLogout(logoutAppEvent => EventManager.Instance.Send(logoutAppEvent));
            }
        }

        private void TriggerShutDownAppEvent()
        {
            LogManager.Instance.LogInfo("Firing ShutDownEvent");
            EventManager.Instance.Send(new ShutdownAppEvent());
        }

        public ICommand LaunchHelpCommand
        {
            get { return new DelegateCommand(LaunchHelpWindow, CanExecute); }
        }

        private void LaunchHelpWindow()
        {
            // Opens the configured help URL through the helper, which is given the log message for
            // a failed launch.
            ProcessStartHelper.StartProcess(ConfigManager.AppSettings.HelpUrl, "Failed to launch evmevo help url...");
        }

        public ICommand LaunchAboutCommand
        {
            get { return new DelegateCommand(LaunchAboutWindow, CanExecute); }
        }

        /// <summary>
        /// In hybrid mode the about screen is shown by evaluating a script that is passed the app
        /// version. Otherwise a native modal About window opens.
        /// </summary>
        private void LaunchAboutWindow()
        {
            if (UserManager.Instance.IsHybridMode)
            {
                JSInjectionHelper.EvaluateShowAboutAppScript(SystemHelper.AppVersion);
            }
            else
            {
                WindowManager.Instance.ShowModalWindow(typeof(AboutViewModel));
            }
        }
    }
}
