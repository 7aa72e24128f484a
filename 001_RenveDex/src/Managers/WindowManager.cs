/*
 * Coordinates the application's WPF windows and tray notifications. Each view-model type is mapped
 * to a view type, and at most one live window per view-model type is kept in a concurrent
 * dictionary; most window work is marshalled to the UI thread through UIRunner. The constructor
 * subscribes to application events, and the handlers drive the login, logout, shutdown,
 * incoming-call, chat and reachability flows by opening, hiding or closing those windows and
 * popups. Short-lived notification windows are tracked in a separate locked list so call popups
 * can be found by meeting and closed, while tray balloons go through a single TaskbarIcon that is
 * created lazily and reused. A static flag under a lock lets only one logout run at a time, and
 * both logout and shutdown end by closing the tracked windows before handing off to other
 * managers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using RenveDex.Controls;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers.Reachability;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Notifications;
using RenveDex.Properties;
using RenveDex.ViewModels;
using Hardcodet.Wpf.TaskbarNotification;

namespace RenveDex.Managers
{
    /// <summary>
    /// Implements IWindowManager so callers can be given a replacement through SetMock; with a
    /// private constructor, the real instance is only built by the Instance getter.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        #region private instance fields
        private static readonly Object _lockLogout = new Object();                  // Lock object
        /// <summary>
        /// Set by HandleLogoutEvent under the lock and cleared when a logout succeeds or fails, or
        /// when starting it throws; IsLoggingOut reads it without the lock.
        /// </summary>
        private static bool _isLoggingOut = false;                                  // Flag to indicate logout is already in progress
        /// <summary>
        /// Created lazily by CreateTaskBarIcon and then reused. LaunchNotification,
        /// CloseTaskbarIcon and HandleUnreadCountEvent check it for null; CloseNotification uses it
        /// directly.
        /// </summary>
        private TaskbarIcon tbIcon = null;                                          // Tray Icon
        /// <summary>
        /// Set at the start of ShutdownApp and not cleared anywhere in this class.
        /// </summary>
        private bool isAppShuttingDown = false;

        /// <summary>
        /// Backing field for Instance. SetMock may put any IWindowManager here, and ResetMock
        /// clears it so the next access builds a fresh WindowManager.
        /// </summary>
        private static IWindowManager _instance;
        /// <summary>
        /// Maps a view-model type to the Window type that ShowModalWindow and CreateWindow
        /// instantiate; Register overwrites an existing mapping for the same view model.
        /// </summary>
        ConcurrentDictionary<Type, Type> registeredWindows = new ConcurrentDictionary<Type, Type>();           // By the ViewModel
        /// <summary>
        /// Holds at most one live window per view-model type. GetOrAdd in ShowModalWindow and
        /// CreateWindow reuses an existing entry, and CloseWindow or a finished modal dialog
        /// removes it, so the next show builds a new window.
        /// </summary>
        ConcurrentDictionary<Type, Window> activeWindows = new ConcurrentDictionary<Type, Window>();            // By the ViewModel
        /// <summary>
        /// Only notification windows whose creator passed an action to ShowNotificationWindow are
        /// kept here. It is a plain List, so every access locks on the list itself, and
        /// FindNotificationWindow searches only these windows.
        /// </summary>
        List<Window> activeNotificationWindows = new List<Window>();
        /// <summary>
        /// One join-by-pin view model kept across anonymous logins, so later logins re-register its
        /// events instead of creating another. ShutdownApp uses it to leave the call before
        /// quitting.
        /// </summary>
        JoinByPinViewModel joinByPinVM = null;
        /// <summary>
        /// Number of retries after the first failed logout-all-devices attempt, which gives up to
        /// four attempts per round.
        /// </summary>
        const int numOfLogoutRetry = 3;
        #endregion

        #region public accessors
        /// <summary>
        /// Backing field for DisableNotification; only LaunchNewTextNotification and
        /// LaunchRoomMessageNotification check it.
        /// </summary>
        bool _disableNotification = false;
        /// <summary>
        /// Popup of the muted banner currently on screen, or null. LaunchNewMutedBanner shows
        /// nothing while it is set, and either the popup's Closed handler or CloseMutedBanner
        /// clears it.
        /// </summary>
        Popup showingBanner = null;

        /// <summary>
        /// Becomes true once ShutdownApp has been called and stays true.
        /// </summary>
        public bool IsAppShuttingDown 
        { 
            get
            {
                return isAppShuttingDown;
            }
        }

        public IDictionary<Type, Type> RegisteredWindows
        {
            get
            {
                return registeredWindows;
            }
        }

        /// <summary>
        /// Returns the live ConcurrentDictionary typed as IDictionary, not a copy, so writes
        /// through it change what this manager tracks. GetProperOwnerWindow reads windows through
        /// Instance.ActiveWindows.
        /// </summary>
        public IDictionary<Type, Window> ActiveWindows 
        { 
            get
            {
                return activeWindows;
            }
        }
        #endregion

		/// <summary>
		/// Creates the singleton on first access, so the constructor's event registration happens
		/// the first time any code touches Instance.
		/// </summary>
		public static IWindowManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new WindowManager();
				}
				return _instance;
			}
		}

        /// <summary>
        /// Replaces the object returned by Instance. Code that goes through Instance, including
        /// GetProperOwnerWindow and the notification-window lookups in this class, then talks to
        /// the replacement.
        /// </summary>
        public static void SetMock(IWindowManager mock)
        {
            _instance = mock;
        }

        /// <summary>
        /// Clears the instance; the next access to Instance builds a new WindowManager, which
        /// registers for the events again.
        /// </summary>
        public static void ResetMock()
        {
            _instance = null;
        }

        #region private constructor
        /// <summary>
        /// Private, so instances come only from Instance; the event handlers are subscribed as soon
        /// as the singleton is built.
        /// </summary>
        private WindowManager()
        {
            // Register the events
            LogManager.Instance.LogInfo("Registering to Events");
            RegisterToEvents();
        }
        #endregion

        #region public instance methods
        /// <summary>
        /// Each viewmodel gets a window/view, although there are some windows/views that 
        /// aren't attached to a viewmodel, such as a Dialog box.  Consider that a special case
        /// because that window class goes away when its task is complete, such as OK/Cancel a
        /// dialog box.
        /// </summary>
        /// <param name="viewType"></param>
        /// <param name="vmType"></param>
        public void Register(Type viewType, Type vmType)
        {
            // Spank the old value if anything is there already
            registeredWindows.AddOrUpdate(vmType, viewType, (key, oldValue) => viewType);
        }

        /// <summary>
        /// Returns true only when a window is tracked for the type and, checked on the UI thread
        /// through a blocking Invoke, that window is both focused and not minimized. An untracked
        /// type gives false.
        /// </summary>
        public bool GetIsWindowActiveForViewModel(Type viewModelType)
        {
            Window win;
            bool result = false;
            if (activeWindows.TryGetValue(viewModelType, out win))
            {
                UIRunner.Instance.Invoke(() =>
                {
                    result = win.IsActive && win.WindowState != WindowState.Minimized;
                });
            }

            return result;
        }

        /// <summary>
        /// Null arguments or an untracked type do nothing. The active-and-not-minimized check runs
        /// later on the UI thread through BeginInvoke, so onSuccess depends on the window's state
        /// at that moment and runs on the UI thread after this method has returned.
        /// </summary>
        public void ExecuteIfWindowIsActiveForViewModel(Type viewModelType, Action onSuccess)
        {
            Window win;
            if (viewModelType == null || onSuccess == null)
            {
                return;
            }

            if (activeWindows.TryGetValue(viewModelType, out win))
            {
                Action executeOnSuccess = () =>
                    {
                        if (win.IsActive && win.WindowState != WindowState.Minimized)
                        {
                            onSuccess();
                        }
                    };
                UIRunner.Instance.BeginInvoke(executeOnSuccess);
            }
        }

        /// <summary>
        /// Non-modal form of ShowModalWindow with useBeginInvoke fixed to false, so the window has
        /// been shown before this returns.
        /// </summary>
        public BaseViewModel ShowWindow(Type vmType, BaseViewModel viewModel = null, Type ownerType = null, double top = 0,
            HorizontalPosition pos = HorizontalPosition.Default, double right = 0,
            bool flagShowWindowInCaptures = true, bool flagIsValidShareWindow = true, bool needOwnerWindow = true)
        {
            return ShowModalWindow(vmType, false, viewModel, ownerType, top,
                       pos, right, flagShowWindowInCaptures, flagIsValidShareWindow, needOwnerWindow, false);
        }

        /// <summary>
        /// Looks up the view type registered for vmType; an unknown type is logged and gives null.
        /// On the UI thread it then reuses or builds the window and shows it; for modal use it
        /// blocks until the window closes. With Invoke, the return value is the view model the
        /// factory assigned, or the viewModel argument when an existing window was reused. With
        /// useBeginInvoke the method returns before the delegate runs, so it returns the viewModel
        /// argument unchanged.
        /// </summary>
        public BaseViewModel ShowModalWindow(Type vmType, bool isModal = true, BaseViewModel viewModel = null, Type ownerType = null, double top = 0, 
            HorizontalPosition pos = HorizontalPosition.Default, double right = 0,
            bool flagShowWindowInCaptures = true, bool flagIsValidShareWindow = true, bool needOwnerWindow = true, bool useBeginInvoke = false)
        {
            Type viewType;
            if (!registeredWindows.TryGetValue(vmType, out viewType))
            {
                LogManager.Instance.LogError("WindowManager::ShowModalWindow:: Could not find window for VM: ", vmType.Name);
                return null;                                                            // Don't blow up, but don't show the window.
            }

            LogManager.Instance.LogInfo("WindowManager::ShowModalWindow:: Displaying the view ", viewType.Name);
            Action showWindow = () =>
                {
                    // The factory runs only when no window is tracked for vmType. The owner,
                    // position and viewModel arguments therefore apply only to a newly built
                    // window; a reused window keeps its earlier placement and DataContext.
                    Window win = activeWindows.GetOrAdd(vmType, key =>
                    {
                        Window result = Activator.CreateInstance(viewType) as Window;
                        // GetProperOwnerWindow can return null, which leaves the new window
                        // without an owner.
                        result.Owner = GetProperOwnerWindow(ownerType, needOwnerWindow);
                        int topPos = 0;
                        // need to determine the top-left to display the window on.
            		    if (pos != HorizontalPosition.Default)
            		    {
            		        // Horizontal placement is measured inside the work area. Example with
            		        // WorkArea X 0, Width 1920 and a window 400 wide: Center gives Left
            		        // 760; Right with right 20 gives 0 + (1920 - 400 - 20) = 1500. Default
            		        // leaves Left as the view defines it.
            		        if (pos == HorizontalPosition.Center)
            		        {
            		            result.Left = SystemParameters.WorkArea.X + (SystemParameters.WorkArea.Width - result.Width) / 2;
            		        }
            		        else if (pos == HorizontalPosition.Right)
            		        {
            		            result.Left = SystemParameters.WorkArea.X + (SystemParameters.WorkArea.Width - result.Width - right);
            		        }
            		        // For any non-default position, the top offset is counted from the
            		        // work area's top. With Default, Top is just the top argument.
            		        topPos = (int)SystemParameters.WorkArea.Top;
            		    }
                        result.Top = topPos + top;

                        // A supplied view model replaces whatever DataContext the view set up
                        // itself.
                        if (viewModel != null) 
                        { 
                            result.DataContext = viewModel; 
                        }
                        else if (result.DataContext == null)     // Don't recreate the viewModel so we can retain its state
                        {
                            // Can throw Missing Method Exception
                            try
                            {
                                // Needs a public parameterless constructor on vmType. Without one,
                                // the failure is logged and the window is shown with no
                                // DataContext.
                                result.DataContext = Activator.CreateInstance(vmType);
                            }
                            catch (MissingMethodException ex)
                            {
                                LogManager.Instance.LogWarning("Creating a viewmodel instance failed. " + ex.Message);
                            }
                        }
                        // Copies the view model to the outer variable so the synchronous Invoke
                        // path can return it; the value is null when the DataContext is not a
                        // BaseViewModel.
                        viewModel = result.DataContext as BaseViewModel;
                        return result;
                    });

                    try
                    {
                        // Very rarely, will break trying to access previously deleted window
                        if (win != null)
                        {
                            // Makes a hidden or collapsed window visible again before it is shown,
                            // for example one prepared by CreateWindow or hidden by HideWindow.
                            win.Visibility = Visibility.Visible;

                            // check whether the window has been minimized, so we need to restore it
                            if (win.WindowState == WindowState.Minimized)
                            {
                                // Restores the window through the native ShowWindow call with
                                // SW_RESTORE on its handle.
                                NativeHelper.ShowWindow(new WindowInteropHelper(win).Handle, NativeHelper.SW_RESTORE);
                            }
                            // hide the share icon during screenshare when the window comes into focus
                            if (flagShowWindowInCaptures == true)
                            {
                                NativeHelper.SetShowWindowInCapturesFlag(win);
                            }

                            // let helper determine whether the app has permission to share it
                            if (flagIsValidShareWindow == true)
                            {
                                NativeHelper.SetIsValidShareWindowFlag(win);
                            }

                            // CreateWindow turns ShowInTaskbar off for prepared windows, so it is
                            // switched back on for every show.
                            win.ShowInTaskbar = true;
                            if (!isModal)
                            {
                                win.Show();
                                win.Activate();
                            }
                            else
                            {
                                // ShowDialog blocks this UI-thread delegate until the dialog
                                // closes, and with Invoke it blocks the caller's thread as well.
                                // The cleanup below then runs once per modal show.
                                win.ShowDialog();

                                // Cleanup because we are done with the viewmodel
                                IDisposable disposable = viewModel as IDisposable;
                                if (disposable != null)
                                {
                                    disposable.Dispose();
                                }
                                win.Owner = null;
                                // Removing the entry means the next request for this view model
                                // builds a new window instead of reusing the closed one.
                                activeWindows.TryRemove(vmType, out win);
                            }
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        LogManager.Instance.LogError(string.Format("InvalidOperationException setting visibility or calling {0} for {1}", (isModal ? "ShowDialog()" : "Show()"), vmType));
                    }
                    catch (NullReferenceException)
                    {
                        LogManager.Instance.LogError(string.Format("NullReferenceException when displaying the Window - Is Modal :  {0} - VM: {1}", isModal, vmType));
                    }
                };
            // Invoke makes the caller wait, and for modal windows wait until the dialog closes;
            // BeginInvoke queues the work and returns at once.
            if (useBeginInvoke)
            {
                UIRunner.Instance.BeginInvoke(DispatcherPriority.Normal, showWindow);
            }
            else
            {
                UIRunner.Instance.Invoke(DispatcherPriority.Normal, showWindow);
            }

            return viewModel;
        }

        /// <summary>
        /// Create the window and invisible, in background so that when someone wants to use it can just bring it up.
        /// </summary>
        /// <param name="vmType"></param>
        public void CreateWindow(Type vmType, BaseViewModel viewModel = null)
        {
            Type viewType;
            if (!registeredWindows.TryGetValue(vmType, out viewType))
            {
                LogManager.Instance.LogError(string.Format("Could not find window for VM {0}",vmType));
                return;                                                  // Don't blow up, but don't show the window.
            }

            LogManager.Instance.LogInfo("WindowManager::CreateWindow:: Displaying the view: ", viewType.Name);
            Action createWindow = () =>
            {
                // Builds and tracks the window without showing it. When viewModel is null and the
                // view has no DataContext, a view model is created; unlike in ShowModalWindow, a
                // missing constructor here is not caught.
                Window win = activeWindows.GetOrAdd(vmType, key =>
                {
                    Window result = Activator.CreateInstance(viewType) as Window;

                    if (viewModel != null)
                    {
                        result.DataContext = viewModel;
                    }
                    else if (result.DataContext == null)     // we don't recreate the viewmodel so we can retain its state
                    {
                        result.DataContext = Activator.CreateInstance(vmType);
                    }
                    return result;
                });

                // Very rarely, will break trying to access previously deleted window
                if (win.IsLoaded)
                {
                    // A window freshly built by the factory has not been loaded yet, so only a
                    // window that has been shown before reaches this branch. It is collapsed, kept
                    // off the taskbar and then activated while hidden.
                    win.Visibility = Visibility.Collapsed;
                    win.ShowInTaskbar = false;
                    win.Activate();
                }
            };
            UIRunner.Instance.Invoke(DispatcherPriority.Normal, createWindow);
        }

        /// <summary>
        /// Builds a new window of windowType on the UI thread on every call, with no reuse. It
        /// optionally tracks the window, arms an auto-close timer, picks an owner and shows it. err
        /// is called only when the created object is not a Window.
        /// </summary>
        public void ShowNotificationWindow(Type windowType, Action<Window> action, Action<String> err, int timeout = 0,
            bool modal = false, Type parentVMType = null)
        {
            LogManager.Instance.LogInfo("WindowManager::ShowNotificationWindow:: Displaying the view: ", windowType.Name);
            UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
            {
                Window win = Activator.CreateInstance(windowType) as Window;
                if (win == null)
                {
                    if (err != null)
                    {
                        err("Could not create notification window of type" + windowType.ToString());
                    }
                }
                else
                {
                    // Only windows created with an action go into activeNotificationWindows, so
                    // FindNotificationWindow and the meeting-based lookups can see only those. The
                    // action runs on a new thread that starts before the window is shown, so it
                    // has to marshal any UI access back through UIRunner, as the callers in this
                    // class do.
                    if (action != null)
                    {
                        lock (activeNotificationWindows)
                        {
                            activeNotificationWindows.Add(win);
                        }
                        Thread t = new Thread(() => action(win));
                        t.Start();
                    }

                    // A positive timeout arms a one-shot System.Threading.Timer that closes the
                    // window after that many milliseconds. Callers in this class pass -1, which as
                    // a due time means the timer never fires, so those popups stay until something
                    // else closes them. A timeout of 0 skips the timer entirely.
                    if (timeout != 0)
                    {
                        Timer timer = null;
                        // The timer callback runs on a thread-pool thread, and
                        // CloseNotificationWindow marshals the close to the UI thread. A period of
                        // -1 disables repeats, and the callback disposes the timer after its
                        // single run.
                        timer = new Timer((object obj) =>
                        {
                            CloseNotificationWindow(obj as Window, null);
                            timer.Dispose(); // only need to fire once
                        }, win, timeout, -1); // fire once
                    }

                    // The owner comes from parentVMType or, failing that, from a visible tracked
                    // window. Without an owner the window is centred on the screen rather than on
                    // its owner.
                    win.Owner = GetProperOwnerWindow(parentVMType);

                    if (win.Owner == null)
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }

                    // ShowDialog blocks inside this Invoke until the window closes, so for modal
                    // popups the taskbar flash that follows happens only afterwards.
                    if (modal)
                    {
                        win.ShowDialog();
                    }
                    else
                    {
                        win.Show();
                    }

                    // Flash the taskbar so the user won't miss the notification.
                    FlashTaskbar(win, 3);
                }
            });
        }
        /// <summary>
        /// Find the window if it exists
        /// </summary>
        /// <param name="vmType"></param>
        /// <returns></returns>
        public Window FindActiveWindow(Type type)
        {
            Window result;
            if (activeWindows.TryGetValue(type, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// find notification window
        /// </summary>
        /// <returns></returns>
        public Window FindNotificationWindow(Predicate<Window> pred)
        {
            // The predicate runs under the lock on the calling thread, so predicates that read
            // window properties must be called from the UI thread, as the callers here are.
            // Returns the first match in insertion order, or null.
            lock (activeNotificationWindows)
            {
                return activeNotificationWindows.Find(pred);
            }
        }

        /// <summary>
        /// A null window is ignored. The close runs synchronously on the UI thread; the
        /// InvalidOperationException from an already-closed window is swallowed, and the window is
        /// still removed from the list. If success is given, it is then called with true on a new
        /// thread.
        /// </summary>
        public void CloseNotificationWindow(Window window, Action<bool> success = null)
        {
            if (window != null)
            {
                LogManager.Instance.LogInfo("WindowManager::CloseNotificationWindow:: Closing the notification view: ", window.GetType().Name);
                UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                {
                    try
                    {
                        window.Close();
                    }
                    catch (InvalidOperationException)
                    {
                        // sometimes the active window has already been closed (occassionly)
                    }
                    lock (activeNotificationWindows)
                    {
                        activeNotificationWindows.Remove(window);
                    }

                    if (success != null)
                    {
                        Thread t = new Thread(() => success(true));
                        t.Start();
                    }
                });
            }
        }

        public void CloseNotification(Popup popup)
        {
            // Closes a tray balloon popup through the TaskbarIcon, which must already exist.
            tbIcon.CloseBalloon(popup);
        }

        /// <summary>
        /// Hide the active window, if it exists
        /// </summary>
        public void HideWindow(Type vmType)
        {
            // Hides the window without closing it: it stays in activeWindows with its view model,
            // so a later ShowWindow makes the same window visible again.
            Window window;
            if (activeWindows.TryGetValue(vmType, out window))
            {
                LogManager.Instance.LogInfo("Hiding View ", window.GetType().Name);
                UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                {
                    window.Hide();
                });
            }
        }

        public void MinimizeWindow(Type vmType)
        {
            // Only tracked windows are minimized; ShowModalWindow restores a minimized window when
            // it is shown again.
            Window window;
            if (activeWindows.TryGetValue(vmType, out window))
            {
                LogManager.Instance.LogInfo("Minimizing View ", window.GetType().Name);
                UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                {
                    window.WindowState = WindowState.Minimized;
                });
            }
        }

        public void EnterFullScreenMode(Type vmType)
        {
            // Maximizes the window, switches off its window chrome and removes the settings,
            // sign-out and close items from its File menu. The window must be a MetroWindow and
            // must define mnuFile; the items removed are looked up by name.
            Window window;
            if (activeWindows.TryGetValue(vmType, out window))
            {
                LogManager.Instance.LogInfo("Entering Full Screen Mode View ", window.GetType().Name);
                UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                {
                    window.WindowState = WindowState.Maximized;
                    ((MahApps.Metro.Controls.MetroWindow)window).UseNoneWindowStyle = true;
                    var mnuFile = window.FindName("mnuFile") as MenuItem;
                    var mnuSeparator4 = window.FindName("mnuSeparator4") as Separator;
                    var mnuSettings = window.FindName("mnuSettings") as MenuItem;
                    var mnuSignOut = window.FindName("mnuSignOut") as MenuItem;
                    var mnuClose = window.FindName("mnuClose") as MenuItem;
                    mnuFile.Items.Remove(mnuSeparator4);
                    mnuFile.Items.Remove(mnuSettings);
                    mnuFile.Items.Remove(mnuSignOut);
                    mnuFile.Items.Remove(mnuClose);
                });
            }
        }

        /// <summary>
        /// Removes the tracking entry first, so a second call, or a recursive call for an owned
        /// window, finds nothing and only logs a warning. An untracked type returns at once.
        /// </summary>
        public void CloseWindow(Type vmType, bool isWindowClosing = false)
        {
            Window win;
            if (!activeWindows.TryRemove(vmType, out win))
            {
                LogManager.Instance.LogWarning("WindowManager::CloseWindow:: No active view associated with ", vmType.Name);
                return;
            }
            LogManager.Instance.LogInfo("WindowManager::CloseWindow:: Closing the view ", win.GetType().Name);

            UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>               // Make the UI runner do it for us because close might not run in the right thread
            {
                if (win != null)
                {
                    try
                    {
                        // Clears the attached Interactivity behaviors and triggers from the window
                        // before it is closed.
                        Interaction.GetBehaviors(win).Clear();
                        Interaction.GetTriggers(win).Clear();
                        // close all the notification windows owned by this window
                        foreach (Window ownedWin in win.OwnedWindows)
                        {
                            // Owned windows are handled first. A NotificationDialog is closed
                            // directly; after that, any owned window with a DataContext goes
                            // through CloseWindow for that DataContext's type, which only logs a
                            // warning if the type is not tracked. Owned windows without a
                            // DataContext are closed directly.
                            NotificationDialog notifWin = ownedWin as NotificationDialog;
                            if (notifWin != null)
                            {
                                notifWin.Close();
                            }
                            Window existingWindow = ownedWin;   
                            if (existingWindow != null)
                            {
                                if (existingWindow.DataContext != null)
                                {
                                    CloseWindow(existingWindow.DataContext.GetType());
                                }
                                else
                                {
                                    existingWindow.Close();
                                }
                            }
                        }
                        // Now close the view
                        if (!isWindowClosing)
                        {
                            // When isWindowClosing is true, the window is not closed here, only
                            // cleaned up. The flag is meant for windows that are already in the
                            // middle of closing.
                            win.Close();
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        LogManager.Instance.LogError(String.Format("InvalidOperationException thrown while closing window={0}, error={1}", win.GetType().Name, ex.Message));
                    }

                    // If the view has a viewmodel that uses events, clean up
                    BaseViewModel vm = win.DataContext as BaseViewModel;
                    if (vm != null)
                    {
                        // View-model cleanup runs even if closing threw: the view model's event
                        // subscriptions are removed, it is disposed if it implements IDisposable,
                        // and the DataContext is cleared.
                        vm.UnregisterEvents();
                    }

                    // If the viewmodel needs to be disposed, clean up
                    if (win.DataContext is IDisposable)
                    {
                        ((IDisposable)win.DataContext).Dispose();
                    }

                    // Forget the viewmodel.  Next time user asks for the viewmodel, create a new one.
                    win.DataContext = null;
                }
            });
        }

        /// <summary>
        /// Picks an owner in this order: the tracked window for ownerType, then the first tracked
        /// window that is Topmost and visible, then the first visible tracked window. If
        /// needOwnerWindow is false, it returns null. Lookups go through Instance, so a mock's
        /// ActiveWindows is used when one is set.
        /// </summary>
        public Window GetProperOwnerWindow(Type ownerType, bool needOwnerWindow = true)
        {
            Window owner = null;
            if (!needOwnerWindow)
            {
                return owner;
            }
            if (ownerType != null)
            {
                Instance.ActiveWindows.TryGetValue(ownerType, out owner);
            }

            if (owner == null)
            {
                // "First" follows the dictionary's enumeration order, which ConcurrentDictionary
                // does not tie to insertion order.
                owner = Instance.ActiveWindows.Values.FirstOrDefault(win => win.Topmost && win.IsVisible);
            }

            if (owner == null)
            {
                owner = Instance.ActiveWindows.Values.FirstOrDefault(win => win.IsVisible);
            }

            if (owner != null)
            {
                WindowInteropHelper windowInteropHelper = null;
                try
                {
                    windowInteropHelper = new WindowInteropHelper(owner);
                    // EnsureHandle creates the native handle if it does not exist yet. A zero
                    // handle, or an InvalidOperationException from a window that has already
                    // closed, makes the method return null instead of that window.
                    if (windowInteropHelper.EnsureHandle() == IntPtr.Zero)
                    {
                        owner = null;
                    }
                }
                catch (InvalidOperationException)
                {
                    owner = null;
                    LogManager.Instance.LogError("InvalidOperationException calling EnsureHandle() after a Window has closed.");
                }
            }

            return owner;
        }

        /// <summary>
        /// Closes each tracked window through CloseWindow, in reverse of the dictionary's
        /// enumeration order. ToArray takes a snapshot first because CloseWindow removes entries
        /// while the loop runs. With closeIdentityLoginView false, the login window is left open,
        /// as the logout cleanup requires.
        /// </summary>
        public void CloseAllWindows(bool closeIdentityLoginView = true)
        {
            foreach (Type t in activeWindows.Keys.Reverse().ToArray())
            {
                if (!closeIdentityLoginView && t == typeof(IdentityLoginViewModel))
                {
                    LogManager.Instance.LogInfo("WindowManager::CloseAllWindows Not closing the view ", t.Name);
                    continue;
                }

                CloseWindow(t);
            }
        }

        private void SendForcedLogoutMetric()
        {
            LogManager.Instance.LogInfo("Sending Forced logout metric...");
            MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.ForcedLogout, null, null);
        }

        #endregion public instance methods

        #region event handlers

        /// <summary>
        /// Each event type maps to one handler. EventManager decides which thread a handler runs
        /// on, and most handlers below wrap their window access in UIRunner calls.
        /// </summary>
        private void RegisterToEvents()
        {
            EventManager.Instance.Register<LoginCompletedEvent>(this, (arg) => HandleLoginCompletedEvent(arg));
            EventManager.Instance.Register<AnonymousLoginEvent>(this, (arg) => HandleAnonymousLogin(arg));
            EventManager.Instance.Register<IncomingCallEvent>(this, (arg) => HandleIncomingCallEvent(arg));
            EventManager.Instance.Register<StopCallNotificationEvent>(this, (arg) => HandleStopCallNotificationEvent(arg));
            EventManager.Instance.Register<AnswerCallEvent>(this, (arg) => HandleAnswerCallEvent(arg));
            EventManager.Instance.Register<OutgoingCallEvent>(this, (arg) => HandleOutgoingCallEvent(arg));
            EventManager.Instance.Register<IncomingChatEvent>(this, (arg) => HandleIncomingTextEvent(arg));
            EventManager.Instance.Register<MessageReceiptEvent>(this, (arg) => HandleMessageReceiptEvent(arg));
            EventManager.Instance.Register<IncomingMentionEvent>(this, (arg) => HandleIncomingMentionEvent(arg));
            EventManager.Instance.Register<ShutdownAppEvent>(this, (arg) => HandleShutdown());
            EventManager.Instance.Register<ShowMainWindowEvent>(this, (arg) => ShowWindow(typeof(AppWindowViewModel)));
            EventManager.Instance.Register<LogoutAppEvent>(this, (arg) => HandleLogoutEvent(arg));
            EventManager.Instance.Register<DialogMessage>(this, (arg) => HandleDialogEvent(arg));
            // DeclinedCallEvent and RunningLateEvent go straight to the meeting's call object; the
            // cast in those helpers requires Meeting.Call to be a Call.
            EventManager.Instance.Register<DeclinedCallEvent>(this, (arg) => SendDeclineToServer(arg.Meeting.Call));
            EventManager.Instance.Register<RunningLateEvent>(this, (arg) => SendRunningLateToServer(arg.RunningLateSeconds, arg.Meeting.Call));
            EventManager.Instance.Register<ReachabilityCompletedEvent>(this, (arg) => HandleReachabilityCompletedEvent(arg));
            EventManager.Instance.Register<AppDataReceivedEvent>(this, (arg) => HandleAppDataReceivedEvent(arg));
            EventManager.Instance.Register<UnreadCountEvent>(this, (arg) => HandleUnreadCountEvent(arg.TotalUnreadCount));
            EventManager.Instance.Register<ForceShudownEvent>(this, (arg) => HandleForceShutdown());
            EventManager.Instance.Register<ProxyAuthErrorEvent>(this, (arg) => HandleProxyAuthError());
        }

        private void HandleProxyAuthError()
        {
            // Every request failing with 407 sends this; the credentials window opens only when it
            // is not open already.
            if (FindActiveWindow(typeof(ProxySettingsViewModel)) == null)
            {
                ShowWindow(typeof(ProxySettingsViewModel));
            }
        }

        private void HandleAppDataReceivedEvent(AppDataReceivedEvent arg)
        {
            LogManager.Instance.LogInfo("Received App Data event. Doing nothing now.");
        }

        private void HandleAnonymousLogin(AnonymousLoginEvent arg)
        {
            // One view model is reused across anonymous logins. On a second login its events are
            // unregistered and then registered again, so its handlers are not attached twice.
            if (joinByPinVM == null)
            {
                joinByPinVM = new JoinByPinViewModel();
            }
            else
            {
                joinByPinVM.UnregisterEvents();
                joinByPinVM.RegisterEvents();
            }
            joinByPinVM.NeedQuitAppAfterLeaveCall = arg.NeedQuitAppAfterLeaveCall;

            // The tray icon is set up in anonymous mode, so a later tray click opens the login or
            // join-by-pin window rather than the main window.
            CreateTaskBarIcon();

            UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                {
                    // With OnExplicitShutdown, the application keeps running when the login window
                    // closes next and no window is left open.
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                });

            CloseWindow(typeof(IdentityLoginViewModel));

            // CloseWindow closes IdentityLoginView, so show the answer call window
            // only when CloseWindow is complete
            CreateAnswerCallPopup(new AnswerCallEvent
                                             {
                                                 Meeting = UserManager.Instance.GetAnonymousSession().Meeting,
                                                 Title = Resources.WindowManager_HandleAnonymousLogin_Meeting
                                             });

            // The anonymous join window is closed last, after the answer popup has been queued.
            CloseWindow(typeof(AnonymousJoinMeetingViewModel));
        }

        private void HandleIncomingMentionEvent(IncomingMentionEvent arg)
        {
            Window win;

            // Nothing happens when there is no mention or when no main window is tracked.
            if (arg.ReceivedMention == null)
            {
                return;
            }
            bool needShowNotification = false;

            ChatRoomMention mention = arg.ReceivedMention;
            bool isActive = false;

            // If you are in the room, but the window is not visible, then you should see the notification.
            if (activeWindows.TryGetValue(typeof(AppWindowViewModel), out win))
            {
                UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                {
                    AppWindowViewModel viewModel = win.DataContext as AppWindowViewModel;
                    isActive = win.IsActive && win.WindowState != WindowState.Minimized;
                    // An unfocused or minimized main window always gets a notification and the
                    // new-message sound. A focused one gets a notification only when no room is
                    // open or the mention is for a different room. Example: a focused window
                    // showing room A with a mention for room B shows the notification; a mention
                    // for room A does not.
                    needShowNotification = isActive 
                        ? viewModel == null ||
						  viewModel.CurrentRoomViewModel == null ||
						  viewModel.CurrentRoomViewModel.ChatRoom == null || 
						  mention.RoomID != viewModel.CurrentRoomViewModel.ChatRoom.Id
                        : true;

                    if (!isActive)
                    {
                        AudioManager.Instance.Play(Audio.NewMessage);
                    }
                });

                // The notification is queued on the UI thread after the check above, with
                // playNewMessageSound set to true.
                if (needShowNotification)
                {
                    // sometimes even the conversation window got closed event
                    // still will get a new message
                    UIRunner.Instance.BeginInvoke(() => LaunchRoomMessageNotification(arg.ReceivedMessage, true));
                }
            }
        }

        private void SendRunningLateToServerFromXaml(object obj)
        {
            // Reports a fixed 300 seconds, five minutes, of lateness.
            SendRunningLateToServer(300, obj);
        }

        /// <summary>
        /// obj must be a Call; the cast throws otherwise.
        /// </summary>
        private void SendRunningLateToServer(int runningLateSeconds, object obj)
        {
            ((Call)obj).SendRunningLate(runningLateSeconds);
        }

        private void SendDeclineToServer(object obj)
        {
            ((Call)obj).SendDeclineToServer();
        }

        private void HandleDialogEvent(DialogMessage msg)
        {
            // MessageBox.Show is modal, so this Invoke, and with it the thread that raised the
            // DialogMessage, waits until the user answers. The result is then passed to the
            // message's callback.
            UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
            {
                MessageBoxResult result = MessageBox.Show(msg.Content, msg.Caption, msg.Button);
                msg.ProcessCallback(result);
            });
        }

        /// <summary>
        /// isAnonymous selects the tray click behaviour handled in OnClickTaskBarIcon and is copied
        /// to the tray view model. An existing icon is only rebound and made visible again. The
        /// first call builds the icon with the application icon, the tooltip and the context menu
        /// taken from the application resources.
        /// </summary>
        public void CreateTaskBarIcon(bool isAnonymous = true)
        {
            LogManager.Instance.LogInfo("Create task bar icon");
            if (tbIcon != null)
            {
                UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                {
                    tbIcon.LeftClickCommand = new DelegateCommandWithParam<bool>(OnClickTaskBarIcon, null);
                    tbIcon.LeftClickCommandParameter = isAnonymous;

                    tbIcon.DoubleClickCommand = new DelegateCommandWithParam<bool>(OnClickTaskBarIcon, null);
                    tbIcon.DoubleClickCommandParameter = isAnonymous;
                    
                    tbIcon.Visibility = Visibility.Visible;

                    var tbIconVm = tbIcon.DataContext as TrayIconViewModel;
                    // Debug.Assert checks only in debug builds; the null test below keeps release
                    // builds from throwing.
                    Debug.Assert(tbIconVm != null);
                    if (tbIconVm != null)
                    {
                        tbIconVm.IsAnonymous = isAnonymous;
                    }
                });
            }
            else
            {
                UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                {
                    TrayIconViewModel vm = new TrayIconViewModel
                    {
                        IsAnonymous = isAnonymous
                    };

                    tbIcon = new TaskbarIcon
                    {
                        LeftClickCommand = new DelegateCommandWithParam<bool>(OnClickTaskBarIcon, null),
                        LeftClickCommandParameter = isAnonymous
                    };
                    tbIcon.DoubleClickCommand = new DelegateCommandWithParam<bool>(OnClickTaskBarIcon, null);
                    tbIcon.DoubleClickCommandParameter = isAnonymous;

                    tbIcon.Icon = Resources.worktalk_icon;
                    tbIcon.DataContext = vm;

                    SetToolTipText(tbIcon);

                    // Reads the menu from the ResourceDictionary stored under ContextMenuResource;
                    // the as-cast leaves it null if that entry is not a ContextMenu.
                    ContextMenu contextMenu = ((ResourceDictionary)Application.Current.Resources["ContextMenuResource"])["contextmenu"] as ContextMenu;
                    tbIcon.ContextMenu = contextMenu;
                });
            }
        }

        private void SetToolTipText(TaskbarIcon tbIcon)
        {
            // Production and the enum's default value get the plain tooltip. Any other environment
            // appends a {0} placeholder and formats the text through EnvironmentHelper.Format.
            switch (ConfigManager.GetEnvironment())
            {
                case ConfigManager.Environment.Production:
                case default(ConfigManager.Environment):
                    tbIcon.ToolTipText = Resources.WindowManager_CreateTaskBarIcon_Evmevo_nospace;
                    break;
                default:
                    tbIcon.ToolTipText = EnvironmentHelper.Format(Resources.WindowManager_CreateTaskBarIcon_Evmevo_ + "{0}");
                    break;
            }
        }

        private void OnClickTaskBarIcon(bool isAnonymous)
        {
            // This prevents a deadlock when the UIRunnder is already busy doing something
            // and it blocks waiting for the click event to finish. We need to run it asynchronously. 
            UIRunner.Instance.BeginInvoke(() =>
            {
                // Anonymous mode: while a call notification popup is open, the click is ignored.
                // Otherwise the login window is shown if it is tracked, and the join-by-pin window
                // if not. Signed-in mode shows the main window.
                if (isAnonymous)
                {
                    // if exists answer call popup, close it first
                    var ansCallPopup = Instance.FindNotificationWindow((win) =>
                    {
                        return win != null && win.DataContext is ICallNotificationViewModel;
                    });
                    if (ansCallPopup != null)
                    {
                        LogManager.Instance.LogInfo("Window Manager: found AnswerCallPopup, ignore");
                        return;
                    }
                    if (ActiveWindows.ContainsKey(typeof(IdentityLoginViewModel)))
                    {
                        LogManager.Instance.LogInfo("Window Manager: show signin window");
                        ShowWindow(typeof(IdentityLoginViewModel));
                    }
                    else
                    {
                        LogManager.Instance.LogInfo("Window Manager: show meeting window");
                        ShowWindow(typeof(JoinByPinViewModel));
                    }
                }
                else
                {
                    LogManager.Instance.LogInfo("Window Manager: Firing ShowMainWindowEvent");
                    ShowWindow(typeof(AppWindowViewModel));
                }
            });
        }

        private void HandleMessageReceiptEvent(MessageReceiptEvent arg)
        {
            // Only logs the receipt and forwards it to TextConversationManager.
            LogManager.Instance.LogInfo("WindowManager::HandleMessageReceiptEvent - Message read received... ", arg.ReceivedMessage.Id);
            TextConversationManager.Instance.HandleMessageReceiptEvent(arg);
        }

        private void HandleIncomingTextEvent(IncomingChatEvent arg)
        {
            // In hybrid mode the push is not handed to TextConversationManager here.
            if (!UserManager.Instance.IsHybridMode)
            {
                TextConversationManager.Instance.HandleMessagePush(arg);
            }

            // Only new, noisy messages from someone else go further; all others stop here, after
            // the push above.
            if (arg.IsNew && arg.IsNoisy && !arg.ReceivedMessage.IsOwnMessage)    // If a message was received
            {
                Window win;

                // That's ok, sometimes the main window hasn't been created yet. We shannot process the event.
                if (activeWindows.TryGetValue(typeof(AppWindowViewModel), out win))
                {
                    bool isActive = false;
                    // Reads the focus state on the UI thread. An unfocused or minimized main
                    // window gets the notification and the new-message sound.
                    UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                    {
                        isActive = win.IsActive && win.WindowState != WindowState.Minimized;
                    });

                    if (!isActive)              // If we are not active then show notification and play new message sound
                    {
                        LaunchNewTextNotification(arg.ReceivedMessage);
                        UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                        {
                            AudioManager.Instance.Play(Audio.NewMessage);
                        });
                    }
                    else if (!UserManager.Instance.IsHybridMode)
                    {
                        AppWindowViewModel viewModel = null;
                        UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                        {
                            viewModel = (AppWindowViewModel)win.DataContext;
                        });

                        // Non-hybrid mode with a focused window: notify unless the message belongs
                        // to the open conversation or the open favorite conversation. Example:
                        // while conversation X is open, a message for Y shows a notification and a
                        // message for X does not.
                        if ((viewModel.CurrentConversationViewModel == null || !arg.ReceivedMessage.ConversationId.Equals(viewModel.CurrentConversationViewModel.Conversation.Id))
                            && (viewModel.CurrentFavoriteConversationViewModel == null || !arg.ReceivedMessage.ConversationId.Equals(viewModel.CurrentFavoriteConversationViewModel.Conversation.Id)))
                        {
                            LaunchNewTextNotification(arg.ReceivedMessage);    // Show notification if the conversation they want isn't active
                        }
                    }
                    else
                    {
                        // Hybrid mode with a focused window always notifies; this branch does not
                        // check conversation state.
                        LaunchNewTextNotification(arg.ReceivedMessage);   
                    }
                }
            }
        }

        private void HandleOutgoingCallEvent(OutgoingCallEvent arg)
        {
            // on a conference call, outgoing is the same as accepting

            EventManager.Instance.Send(new EndCallEvent());

            
            // An EndCallEvent is sent first. Multi-person or scheduled meetings skip the dialing
            // popup: they either join at once as answered when AlwaysUseMicAndSpeakers is set, or
            // raise AnswerCallEvent so HandleAnswerCallEvent shows the answer popup. One-to-one
            // calls get the outgoing call popup, queued on the UI thread.
            if (arg.Meeting.IsMultipersonOrScheduled)
            {
                if (ConfigManager.AppSettings.AlwaysUseMicAndSpeakers)
                {
                    EventManager.Instance.Send(new JoinedCallEvent
                    {
                        Meeting = arg.Meeting,
                        Answered = true
                    });
                }
                else
                {
                    EventManager.Instance.Send(new AnswerCallEvent
                    {
                        Meeting = arg.Meeting,
                        Title = arg.Meeting.IsAdhocMeeting ? Resources.WindowManager_HandleOutgoingCallEvent_Group_Call : Resources.WindowManager_HandleAnonymousLogin_Meeting
                    });
                }
            }
            else
            {
                UIRunner.Instance.BeginInvoke(DispatcherPriority.Normal, () =>
                {
                    CreateOutgoingCallPopup(arg);
                });
            }
        }

       public static bool IsLoggingOut()
        {
            return _isLoggingOut;
        }

        /// <summary>
        /// Clears the flag without taking _lockLogout; ResetIsLoggingOutWithLock is the locked form
        /// used by the logout callbacks.
        /// </summary>
        public static void ResetIsLoggingOut()
        {
            _isLoggingOut = false;
        }

        public static void ResetIsLoggingOutWithLock()
        {
            lock (_lockLogout)
            {
                _isLoggingOut = false;
            }

            LogManager.Instance.LogInfo("Reset logging out flag to false");
        }

        private void HandleLogoutEvent(RenveDex.Events.LogoutAppEvent arg)
        {

            bool isLoggingOut = false;
            // Test-and-set under the lock: only the first LogoutAppEvent goes ahead while a logout
            // is running, and later ones see the flag and return.
            lock (_lockLogout)
            {
                isLoggingOut = _isLoggingOut;
                if (!_isLoggingOut)
                {
                    _isLoggingOut = true;
                }
            }

            if (isLoggingOut)
            {
                LogManager.Instance.LogInfo("HandleLogoutEvent: logging out in progress, don't handle LogoutAppEvent");
                return;
            }

            try
            {
                // Diagnostics only; any exception is ignored so it cannot stop the logout.
                Managers.Juggernaut.JuggernautManager.Instance.DebugPrintStats();
            }
            catch { }

            try
            {
                LogManager.Instance.LogInfo("HandleLogoutEvent: handling LogoutAppEvent");
                // A normal logout gets no retries, and a logout of all devices gets
                // numOfLogoutRetry. The flag is cleared in the success and failure callbacks of
                // _logout.
                int numOfRetry = arg.IsLogoutAllDevices ? numOfLogoutRetry : 0;
                Logout(arg, numOfRetry, false);
            }
            catch (Exception e)
            {
                // Only exceptions thrown synchronously while the logout starts land here. The flag
                // is released, and the stored password and session are cleared locally.
                lock (_lockLogout)
                {
                    _isLoggingOut = false;
                }

                LogManager.Instance.LogInfo("HandleLogoutEvent: exception = ", e.Message);

                CredentialsManager.Instance.ClearPassword();
                CredentialsManager.Instance.ClearSession();
            }
        }

        /// <summary>
        /// Passes the logout to UserManager with a success callback and a failure callback. On
        /// success it normally runs CleanupAfterLogout and releases the logout flag. When
        /// isUpdateRequired is true and the main view model has a deferred upgrade, it runs the
        /// upgrade instead and returns before either step.
        /// </summary>
        private void _logout(LogoutAppEvent arg, int numOfRetry, bool stopRetry, AppWindowViewModel avm, bool isUpdateRequired = false)
        {

            UserManager.Instance.Logout(arg.IsLogoutAllDevices, () =>                        // Success Block
            {
                if (avm != null && avm.IsUpgradeDefered && isUpdateRequired)
                {
                    avm.DoUpgrade(true, true);
                    return;
                }

                CleanupAfterLogout(arg.IsForced);
                ResetIsLoggingOutWithLock();

            }, (IEvmevoRepositoryError err) =>                               // Failure Block
            {
                LogManager.Instance.LogInfo("WindowManager: logout failed, retry=", numOfRetry, ", stopRetry=", stopRetry.ToString());  // numOfRetry can be 0

                // The flag is released before any retry. Retries call Logout directly, so they do
                // not go through the test in HandleLogoutEvent.
                ResetIsLoggingOutWithLock();

                // A forced logout neither retries nor shows an error: the session is cleared
                // locally and the normal cleanup runs.
                if (arg.IsForced)
                {
                    UserManager.Instance.ClearSessionAndCleanup();
                    CleanupAfterLogout(arg.IsForced);
                    return;
                }

                if (!arg.IsLogoutAllDevices)
                {
                    LogoutHelper.ShowLogoutFail();
                    return;
                }

                // To be compatible with current backend implementation, here are how retry works
                // retry 3 = normal logout, 
                // retry 2 = logout all devices, 
                // retry 1 = normal logout
                // retry 0 = logout all devices

                if (numOfRetry > 0)
                {
                    // Retry trace for a logout of all devices: the first attempt has 3, and each
                    // failure calls again with 2, 1 and then 0, so four attempts in all. When the
                    // attempt with 0 fails in the first round, the user is offered a retry that
                    // starts a new round of four with stopRetry true. If that round fails too, the
                    // plain failure dialog is shown.
                    Logout(arg, --numOfRetry, stopRetry);
                    return;
                }

                if (!stopRetry)
                {
                    LogoutHelper.ShowLogoutFailRetry(() =>
                    {
                        Logout(arg, numOfLogoutRetry, true);
                    });
                }
                else
                {
                    LogoutHelper.ShowLogoutFail();
                }


            });

        }

        private void Logout(LogoutAppEvent arg, int numOfRetry, bool stopRetry)
        {

            // The main view model is taken again for each attempt, so the success callback can
            // check its deferred-upgrade state.
            AppWindowViewModel avm = GetAppWindowViewModel();

            _logout(arg, numOfRetry, stopRetry, avm);
        }

        /// <summary>
        /// Runs after a successful or forced logout. Windows are closed except the login view, the
        /// shutdown mode is switched back so closing the last window ends the app, the tray is
        /// reset to anonymous mode, and the login window is shown last. A forced logout then adds a
        /// metric and a warning.
        /// </summary>
        private void CleanupAfterLogout(bool isForced)
        {
            LogManager.Instance.LogInfo("Start CleanupAfterLogout");
            SystemHelper.Instance.Release();                                                       // Clean up the Mouse Mover timer
            ReachabilityManager.Instance.interruptTests();
            // Only empties the tracking list; the notification windows in it are not closed here.
            lock (activeNotificationWindows)
            {
                activeNotificationWindows.Clear();
            }
            CloseAllWindows(false);

            ChatRoomManager.Instance.Cleanup();                                                     // Clean up any chat room related data

            UIRunner.Instance.Invoke(DispatcherPriority.Normal, () => AudioManager.Instance.Stop()); // Audio Manager stop
            UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
            {
                EventManager.Instance.Send(new CloseAllTrayNotificationsEvent());

                // The shutdown mode is left alone once the process has begun shutting down.
                if (!Environment.HasShutdownStarted)
                {
                    Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose;
                }
            });

            OnboardingTasksManager.Instance.Reset();
            SystemHelper.Instance.ClearJumpList();

            // isAnonymous defaults to true, so after logout the tray acts in anonymous mode.
            CreateTaskBarIcon();

            ConfigManager.AppSettings.CustomDialIn = String.Empty;
            
            EventManager.Instance.Send(new LogoutCompletedEvent());
            
            LogManager.Instance.LogInfo("Finish CleanupAfterLogout");

            ShowWindow(typeof(IdentityLoginViewModel));
            LogManager.Instance.LogInfo("Showed IdentityLoginView");

            if (isForced)
            {
                SendForcedLogoutMetric();
                LogoutHelper.ShowForcedLogoutWarning();
            }
        }

        private void HandleForceShutdown()
        {
            ShutdownApp();
        }

        /// <summary>
        /// On a conference room computer, quitting needs a password entered in a modal window.
        /// Otherwise a signed-in user must confirm in a dialog where button 0 quits and the
        /// default, button 1, cancels. Without a session the app quits at once.
        /// </summary>
        private void HandleShutdown()
        {
            if (ConfigManager.AppSettings.IsConferenceRoomComputer)
            {
                var vm = new PasswordRequiredViewModel(PasswordRequiredTypeEnum.Quit);
                Instance.ShowModalWindow(typeof(PasswordRequiredViewModel), true, vm);
            }
            else
            {
                if (UserManager.Instance.Session != null)
                {
                    string[] buttons = { Resources.WindowManager_HandleShutdown_Quit_Evmevo, Resources.WindowManager_HandleShutdown_Cancel };

                    DialogHelper.Instance.ShowDialogEx(null, Resources.WindowManager_HandleShutdown_Quit_Evmevo, Resources.WindowManager_HandleShutdown_Are_you_sure_you_want_to_quit_Evmevo_, Resources.WindowManager_HandleShutdown_You_won_t_be_able_to_participate_in_meetings__or_send_and_receive_calls_and_messages_if_you_do_, buttons, DialogHelper.WarningIcon, (result) =>
                    {
                        if (result == 0)
                        {
                            ShutdownApp();
                        }
                    }, defaultButtonIndex: 1);
                }
                else
                {
                    ShutdownApp();
                }
            }
        }

        /// <summary>
        /// Marks shutdown first, so other code can see it while an upgrade or a call leave is still
        /// pending. An anonymous session leaves the call by pin with NeedQuitAppAfterLeaveCall set
        /// and goes no further here; if no join-by-pin view model exists, nothing else happens. A
        /// signed-in session with a deferred upgrade checks asynchronously, and a required update
        /// starts the upgrade instead of the cleanup. skipUpgrade bypasses that check.
        /// </summary>
        public void ShutdownApp(bool skipUpgrade = false, bool disposeMetricsManager = true)
        {
            isAppShuttingDown = true;
            if (disposeMetricsManager)
            {
                MetricsManager.Instance.Dispose();
            }
            if (UserManager.Instance.GetAnonymousSession() != null)
            {
                if (joinByPinVM != null)
                {
                    joinByPinVM.NeedQuitAppAfterLeaveCall = true;
                    EventManager.Instance.Send(new LeaveCallByPinEvent());
                }
            }
            else
            {
                AppWindowViewModel vm = GetAppWindowViewModel();

                if (vm != null && vm.IsUpgradeDefered && !skipUpgrade)
                {
                    EvmevoUpgradeManager.Instance.CheckIsUpdateRequiredAsync((isRequired) => {
                        if (isRequired && vm != null)
                        {
                            vm.DoUpgrade(true, false);
                        }
                        else
                        {
                            CleanupBeforeShutdown();
                        }
                    });
                    return;
                }
                CleanupBeforeShutdown();
            }
        }

        private void CleanupBeforeShutdown()
        {
            // Saves the main window's message draft before the window is closed: the setting is
            // reset to empty, then written with the JSON collected from the view model.
            AppWindowViewModel vm = GetAppWindowViewModel();
            if (vm != null)
            {
                ConfigManager.AppSettings.MessageDraft = string.Empty;
                MessageDraftManager.SaveMessageDraft(MessageDraftManager.GetMessageDraftAsJson(vm));
            }

            SystemHelper.Instance.Release();
            ReachabilityManager.Instance.interruptTests();
            lock (activeNotificationWindows)
            {
                activeNotificationWindows.Clear();
            }
            // Unlike the logout cleanup, this closes the login window too.
            CloseAllWindows();
            if (UserManager.Instance.IsHybridMode)
            {
                // The embedded browser is shut down only in hybrid mode.
                JSCEFHelper.ShutDownCef();
            }
            SystemHelper.Instance.ClearJumpList();
            
            if (Application.Current != null)
            {
                // ShutdownApp() calls Close(). If the Application has already started closing, it will case an exception.
                ShutdownHelper.ShutdownApp();
            }
        }

        /// <summary>
        /// Filters the incoming call. A null meeting, or the meeting already in progress, is
        /// ignored. While presenting with notifications suppressed, only the call-waiting tone
        /// plays. Otherwise a popup is built, for noisy meetings only.
        /// </summary>
        private void HandleIncomingCallEvent(IncomingCallEvent arg)
        {
            if (arg.Meeting == null)
            {
                return;
            }

            AppWindowViewModel appVm = GetAppWindowViewModel();
            if (appVm != null && appVm.CurrentMeeting != null)
            {
                if (appVm.CurrentMeeting.Id == arg.Meeting.Id)
                {
                    return;
                }
            }

            RosterViewModel rvm = GetRosterViewModel();

            if (ConfigManager.AppSettings.IsSuppressNotifications && rvm != null && rvm.IsPresenting)   // If I'm in a conference, just play the new message tone
            {
                UIRunner.Instance.BeginInvoke(() =>     // Added this because it was locking up non-UI threads
                {
                    AudioManager.Instance.Play(Audio.CallWaiting);
                });
                return;
            }
                   
            if (arg.Meeting.IsNoisy)                                          // Is this call able to be answered
            {
                UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>       // This must be on the UI thread
                {
                    // CreatePopup queues its own work with BeginInvoke, so the popup is built
                    // after this lock has been released.
                    lock (activeWindows)                                        // only allow one thread at a time to build a popup window.
                    {
                        CreatePopup(arg);
                    }
                });
            }
        }

        private void HandleStopCallNotificationEvent(StopCallNotificationEvent arg)
        {
            UIRunner.Instance.BeginInvoke(() =>     // Added this because it was locking up non-UI threads
            {
                // Finds the call popup whose meeting Id equals the event's CallID and closes it;
                // nothing happens when no such popup is tracked.
                var win = Instance.FindNotificationWindow((w) =>
                {
                    if (w == null)
                    {
                        return false;
                    }
                    var callNotificationVm = w.DataContext as ICallNotificationViewModel;

                    return (callNotificationVm != null &&
                        (callNotificationVm.Meeting != null && callNotificationVm.Meeting.Id == arg.CallID));
                });

                if (win != null)
                {
                    CloseNotificationWindow(win, null);
                }
            });
        }

        private void HandleAnswerCallEvent(AnswerCallEvent arg)
        {
            // Runs on the UI thread under the same lock as HandleIncomingCallEvent;
            // CreateAnswerCallPopup also queues its work with BeginInvoke.
            UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
            {
                lock (activeWindows)
                {
                    CreateAnswerCallPopup(arg);
                }
            });
        }

        private void HandleLoginCompletedEvent(LoginCompletedEvent arg)
        {
            LogManager.Instance.LogInfo("Handling Logincompleted event");

            // signin succeeded
            UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
            {
                // OnExplicitShutdown keeps the app running while the login window closes before
                // the main window opens.
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            });
            ReachabilityManager.Instance.executeTestsSilently(null);
            ConfigManager.AppSettings.VerifyEmail = false;
            ConfigManager.Save();

            // The tray switches to signed-in mode before the session check, so it is set up even
            // when the main window is not shown.
            CreateTaskBarIcon(false);
            if (UserManager.Instance.IdentitySession == null)
            {
                LogManager.Instance.LogError("Session somehow has been deleted. Don't show main window");
                return;
            }

            // The order here is: close the login window, show the main window, then set up the
            // system hooks and the jump list.
            CloseWindow(typeof(IdentityLoginViewModel));

            // ShowWindow uses Invoke, so vm is the main view model. It is used later as the owner
            // of the contacts-added dialog.
            BaseViewModel vm = ShowWindow(typeof(AppWindowViewModel));
            //Start System events creation ..Mouse move handling, Setting AppState etc..
            SystemHelper.Instance.Init();
            SystemHelper.Instance.InitJumpList();
            
            // Set "start at login" for first login only.
            StartAtLoginHelper.SetStartAtLoginForFirstTime();
            
            Profile currentProfile = UserManager.Instance.GetUser();
            if (currentProfile != null)
            {
                // Update vanity
                VanityName a = new VanityName() { ProfileId = currentProfile.Id };
                // The vanity name and the dial-ins load asynchronously, and their callbacks update
                // the cached profile after this method has returned.
                EvmevoRepository<VanityName>.Instance.Get(a, null, (vanity) =>
                {
                    currentProfile.VanityName = vanity;
                    EventManager.Instance.Send(new ProfileUpdateEvent());
                },
                (err) =>
                {
                    LogManager.Instance.LogError("Error getting vanity name..." + err.Message);
                    err.ShowGeneralError(false);
                });

                // Load up dial ins
                EvmevoRepository<ScheduleMeetingInfo>.Instance.Get(new ScheduleMeetingInfo() { Profile = UserManager.Instance.GetUser() }, null, (scheduleMeetingInfo) =>
                {
                    // A missing response or an empty dial-in list leaves the default dial-ins
                    // unset.
                    if (scheduleMeetingInfo == null || scheduleMeetingInfo.DialIns == null || scheduleMeetingInfo.DialIns.Count == 0)
                    {
                        LogManager.Instance.LogError("Current user has no dialIns");
                        return;
                    }

                    currentProfile.DefaultTollDialIn = MeetingPinHelper.GetDefaultTollDialIn(scheduleMeetingInfo.DialIns);
                    currentProfile.DefaultTollFreeDialIn = MeetingPinHelper.GetDefaultTollFreeDialIn(scheduleMeetingInfo.DialIns);
                },
                (err) => 
                {
                    LogManager.Instance.LogError("Error loading dialins......" + err.Message);
                });
            }

            // For a new sign-up, each invited person is sent as a ContactSelectedEvent on the UI
            // thread. The contact list is then loaded, presence is updated and the contacts are
            // cached, and a dialog reports how many contacts were loaded.
            if (arg.IsNewlySignedUp)
            {
                if (arg.PeopleInvited != null)
                {
                    UIRunner.Instance.BeginInvoke(() => {
                        foreach(var profile in arg.PeopleInvited) {
                            // send ContactSelected Event to add them as contacts already on signup
                            // if the email address is already registered 
                            EventManager.Instance.Send(new ContactSelectedEvent(profile));    // Notify the UI
                        }

                    });
                }
                EvmevoRepository<Contact>.Instance.Load(null, null, (contacts) =>
                {
                    foreach (Contact contact in contacts)
                    {
                        PresenceManager.Instance.UpdateProfilePresence(contact.Profile);
                    }
                    UserManager.Instance.SaveUserContacts(contacts);
                    DialogHelper.Instance.ShowDialogEx(vm, Resources.WindowManager_HandleLoginCompletedEvent_Contacts_Added, contacts.Count + Resources.WindowManager_HandleLoginCompletedEvent__people_have_been_added_to_your_Evmevo_contacts_, null, new String[] { Resources.WindowManager_HandleLoginCompletedEvent_OK }, DialogHelper.DummyIcon);
                },
                (err) =>
                {
                    LogManager.Instance.LogError("Error loading contacts...." + err.Message);
                });
            }
        }

        private void HandleReachabilityCompletedEvent(ReachabilityCompletedEvent arg)
        {
            // Silent runs, such as the one started at login, only report failures: each failed
            // service name goes on its own line in a dialog whose button 0 opens network
            // diagnostics. Non-silent runs update an open diagnostics window with the results and
            // with whether the run was interrupted.
            if (arg.IsSilent)
            {
                if (arg.results != null && arg.results.Count() > 0)
                {
                    string names = string.Empty;
                    foreach (var result in arg.results)
                    {
                        // Example: failed services A and B give "A\r\nB\r\n", followed by the
                        // trailing resource text.
                        names += result.Service + "\r\n";
                    }
                    names += Resources.WindowManager_HandleReachabilityCompletedEvent_;
                    DialogHelper.Instance.ShowDialogEx(null, Resources.WindowManager_HandleAnonymousLogin_Unable_to_Connect, "Chime was unable to connect to the Chime server:", names, new string[] { Resources.WindowManager_HandleReachabilityCompletedEvent_Network_Diagnostics, Resources.WindowManager_HandleReachabilityCompletedEvent_Close }, DialogHelper.ErrorIcon, (ret) =>
                    {
                        if (ret == 0)
                        {
                            NetworkDiagnosticHelper.ShowNetworkDiagnosticDialog();
                        }

                    }, defaultButtonIndex: 0);
                    return;
                }
            }
            else
            {
                Window win;
                if (Instance.ActiveWindows.TryGetValue(typeof(NetworkDiagnosticViewModel), out win) && win != null)
                {
                    UIRunner.Instance.Invoke(() =>
                    {
                        NetworkDiagnosticViewModel vm = win.DataContext as NetworkDiagnosticViewModel;
                        if (arg.Interupted)
                        {
                            vm.RunningStatisText = Resources.WindowManager_HandleReachabilityCompletedEvent_Incomplete__diagnostics_was_interupted;
                        }
                        else
                        {
                            vm.RunningStatisText = Resources.WindowManager_HandleReachabilityCompletedEvent_Complete;
                        }
                        vm.Results = arg.results;
                        vm.Diagnosing = false;
                    });
                }
            }
            return;
        }

        /// <summary>
        /// Acts only when the main window is tracked but not visible; it is then brought back
        /// minimized and without focus.
        /// </summary>
        public void ShowMainWindowIfInvisible()
        {
            Window window;
            if (activeWindows.TryGetValue(typeof(AppWindowViewModel), out window) && !window.IsVisible)
            {
                UIRunner.Instance.BeginInvoke(() =>
                {
                    ShowWindowIfInvisible(window);
                });
            }
        }

        /// <summary>
        /// Shows control as a tray balloon for timeout milliseconds (null keeps it until it is
        /// closed) and links the popup to the control's view model. Nothing is shown while
        /// presenting with notifications suppressed. When needFlashWindow is set and the main
        /// window exists, it is brought back minimized if hidden and its taskbar button flashes
        /// three times.
        /// </summary>
        public void LaunchNotification(UserControl control, int? timeout, bool needFlashWindow = true)
        {
            Window window;

            LogManager.Instance.LogInfo("LaunchNotification:: try to launch notification, needFlashWindow = ", needFlashWindow.ToString());

            RosterViewModel rvm = GetRosterViewModel();
            if (ConfigManager.AppSettings.IsSuppressNotifications && rvm != null && rvm.IsPresenting)
            {
                LogManager.Instance.LogInfo(String.Format("LaunchNotification::suppress notification = {0}, IsPresenting = {1}", ConfigManager.AppSettings.IsSuppressNotifications, rvm.IsPresenting));
                return;
            }

            // to prevent getting AppWindowViewModel when identity login view is shown
            if (needFlashWindow && activeWindows.TryGetValue(typeof(AppWindowViewModel), out window))
            {
                UIRunner.Instance.BeginInvoke(() =>
                {
                    ShowWindowIfInvisible(window);
                    FlashTaskbar(window, 3);
                    LogManager.Instance.LogInfo("LaunchNotification:: flashed task bar");
                });
            }

            if (tbIcon != null)
            {
                Popup pop = null;
                try
                {
                    // A Win32Exception from the balloon leaves pop null, so the view model gets no
                    // AssociatedPopup; LaunchNewMutedBanner depends on that property.
                    pop = tbIcon.ShowCustomBalloon(control, PopupAnimation.Fade, timeout);
                    LogManager.Instance.LogInfo("LaunchNotification:: ShowCustomBalloon");
                }
                catch (Win32Exception ex)
                {
                    // Log error and attempt to continue. If this fails, calling method receives NULL.
                    LogManager.Instance.LogError("LaunchNotification::ShowCustomBalloon failed with an underlying Win32 exception. " + ex.Message);
                }

                if (pop != null)
                {
                    BaseNotificationViewModel vm = null;
                    // The DataContext is read on the UI thread because the control was created
                    // there.
                    UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                    {
                        vm = control.DataContext as BaseNotificationViewModel;
                    });
                    if (vm != null)
                    {
                        vm.AssociatedPopup = pop;
                    }
                }
                else
                {
                    LogManager.Instance.LogError("LaunchNotification:: failed, popup is null");
                }
            }
            else
            {
                LogManager.Instance.LogError("LaunchNotification:: failed, tbIcon is null");
            }
        }

        /// <summary>
        /// Shows a hidden window minimized and without activation, so it appears on the taskbar
        /// without taking focus. A maximized window is set to minimized before Show so it does not
        /// appear maximized first. ShowActivated is restored afterwards, on failure as well.
        /// </summary>
        private void ShowWindowIfInvisible(Window window)
        {
            if (!window.IsVisible)
            {
                LogManager.Instance.LogInfo("Bring back and minimize main window");
                try
                {
                    window.ShowActivated = false;
                    if (window.WindowState == WindowState.Maximized)
                    {
                        window.WindowState = WindowState.Minimized;
                    }
                    window.Show();
                    window.WindowState = WindowState.Minimized;
                    window.ShowActivated = true;
                }
                catch (InvalidOperationException ex)
                {
                    LogManager.Instance.LogError("Failed to bring back and minimize main window, err=", ex.Message);
                    window.ShowActivated = true;
                }
            }
        }

        public bool DisableNotification
        {
            set
            {
                _disableNotification = value;
                LogManager.Instance.LogInfo("WindowManager: set DisableNotification = ", value.ToString());
            }
            get
            {
                return _disableNotification;
            }
        }

        /// <summary>
        /// Skipped while DisableNotification is set. The view model is created and registered on
        /// the calling thread; only the control is built on the UI thread, and it is then passed to
        /// LaunchNotification with the configured timeout.
        /// </summary>
        public void LaunchNewTextNotification(AbstractMessage receivedMessage)
        {
            if (DisableNotification)
            {
                LogManager.Instance.LogInfo("Disabled notification, dont't launch message notification... Message ID: ", receivedMessage.Id);
                return;
            }
            
            LogManager.Instance.LogInfo("Launching message notification... Message ID: ", receivedMessage.Id);
            NewTextNotification control = null;
            NewTextNotificationViewModel vm = new NewTextNotificationViewModel(receivedMessage);
            vm.RegisterEvent();

            UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
            {
                control = new NewTextNotification();
                control.DataContext = vm;
            });

            LaunchNotification(control, ConfigManager.AppSettings.NotificationTimeout);
        }

        /// <summary>
        /// Same flow for chat-room messages; the optional new-message sound plays on the UI thread
        /// while the control is built.
        /// </summary>
        public void LaunchRoomMessageNotification(ChatRoomMessage message, bool playNewMessageSound = false)
        {
            if (DisableNotification)
            {
                LogManager.Instance.LogInfo("Disabled notification, dont't launch message notification... room message ID: ", message.Id);
                return;
            }
            
            NewTextNotification control = null;
            NewTextNotificationViewModel vm = new NewTextNotificationViewModel(message);
            vm.RegisterEvent();

            UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
            {
                    control = new NewTextNotification();
                    control.DataContext = vm;
                    if (playNewMessageSound)
                    {
                        AudioManager.Instance.Play(Audio.NewMessage);
                    }
            });

            LaunchNotification(control, ConfigManager.AppSettings.NotificationTimeout);
        }

        /// <summary>
        /// Shows one banner at a time, with no timeout and no window flash. Its popup is remembered
        /// so CloseMutedBanner can close it, and the Closed handler clears the field however the
        /// popup closes. If the balloon failed to show, nothing is remembered and the next call
        /// tries again.
        /// </summary>
        public void LaunchNewMutedBanner(string title, string message, bool showUnMute = true, bool inEventMode = false)
        {
            if (showingBanner != null)
            {
                return;
            }

            MutedBanner control = null;
            MutedBannerViewModel vm = new MutedBannerViewModel(title, message, showUnMute, inEventMode);
            vm.RegisterEvent();
            UIRunner.Instance.Invoke(() =>
            {
                control = new MutedBanner();
                control.DataContext = vm;
            });

            LaunchNotification(control, null, needFlashWindow: false);
            showingBanner = vm.AssociatedPopup;
            if (showingBanner != null)
            {
                showingBanner.Closed += (o, e) =>
                {
                    showingBanner = null;
                };
            }
        }

        /// <summary>
        /// Roster notifications use the configured timeout, do not flash the main window and do not
        /// check DisableNotification.
        /// </summary>
        public void LaunchNewRosterNotification(Meeting meeting, String message)
        {
            RosterNotification control = null;
            RosterNotificationViewModel vm = new RosterNotificationViewModel(meeting, message);
            vm.RegisterEvent();
            UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
            {
                control = new RosterNotification();
                control.DataContext = vm;
            });
            LaunchNotification(control, ConfigManager.AppSettings.NotificationTimeout, needFlashWindow: false);
        }

        public void CloseMutedBanner()
        {
            // Closes the remembered banner through the tray icon and clears the field at once.
            if (showingBanner != null)
            {
                CloseNotification(showingBanner);

                showingBanner = null;
            }
        }

        /// <summary>
        /// Runs queued on the UI thread. It first closes an open roster-type dialog notification,
        /// then either brings forward an existing call popup for the same meeting or creates a new
        /// IncomingCallPopup owned by the main window. Either way it ends by passing the meeting to
        /// MeetingHelper.JoinMeeting with the main view model, whose second callback runs an
        /// upgrade check.
        /// </summary>
        public void CreatePopup(IncomingCallEvent ice)
        {
            LogManager.Instance.LogInfo("CreatePopup:: received IncomingCallEvent");

            UIRunner.Instance.BeginInvoke(() =>
            {
                Window win = Instance.FindNotificationWindow((w) =>
                {
                    if (w == null)
                    {
                        return false;
                    }
                    var notifDialogCtx = w.DataContext as EvmevoCustomDialogContext;

                    return (notifDialogCtx != null &&
                        (notifDialogCtx.BaseViewModelType == typeof(RosterViewModel)));
                });
                // we assume RosterView is the only multiple-person-meeting notification popup right now
                if (win != null)
                {
                    LogManager.Instance.LogInfo("CreatePopup:: we have a notification window open, close notification window ", win.Title);

                    try
                    {
                        CloseNotificationWindow(win, null);  // close the other notification window
                    }
                    catch (InvalidOperationException)
                    {
                        LogManager.Instance.LogError("InvalidOperationException calling Close() for an existing notification popup.");
                    }

                }

                // At most one call popup is kept per meeting Id, so a repeated incoming event only
                // shows and activates the existing one again.
                win = Instance.FindNotificationWindow((w) =>
                {
                    if (w == null)
                    {
                        return false;
                    }
                    var callNotificationVm = w.DataContext as ICallNotificationViewModel;

                    return (callNotificationVm != null &&
                        (callNotificationVm.Meeting != null && callNotificationVm.Meeting.Id == ice.Meeting.Id));
                });
                if (win != null)
                {
                    LogManager.Instance.LogInfo("CreatePopup:: we have a notification window open, activate it.");

                    try
                    {
                        win.Show();
                        win.Activate();
                    }
                    catch (InvalidOperationException)
                    {
                        LogManager.Instance.LogError("InvalidOperationException calling Show() for an existing notification popup.");
                    }
                }
                else
                {
                    LogManager.Instance.LogInfo("CreatePopup:: no existing notification window, creating one. PlayAudio = ", ice.PlayAudio);
                    bool IsGroup = ice.Meeting.IsMultipersonOrScheduled;
                    // Passes -1 as the timeout, so no auto-close timer fires, and the main window
                    // as the preferred owner. The callback runs on a new thread and marshals back
                    // to the UI thread.
                    ShowNotificationWindow(typeof(IncomingCallPopup), (window) =>
                    {
                        UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                        {
                            IncomingCallViewModel vm = window.DataContext as IncomingCallViewModel;
                            vm.NeedPlayAudio = ice.PlayAudio;
                            // The popup timer is set for every meeting that is not ad hoc and for
                            // group ad hoc calls; only one-to-one ad hoc calls go without it.
                            if (!ice.Meeting.IsAdhocMeeting || (IsGroup && ice.Meeting.IsAdhocMeeting))
                            {
                                vm.SetTimer();
                            }
                            if (ice.PlayAudio)
                            {
                                vm.PlayAudio();
                            }
                            String title = string.Empty;
                            // Title: ad hoc calls use the group-call text or "Call"; every other
                            // meeting uses the meeting text.
                            if (ice.Meeting.IsAdhocMeeting)
                            {
                                title = IsGroup ? Resources.WindowManager_HandleOutgoingCallEvent_Group_Call : "Call";
                            }
                            else
                            {
                                title = Resources.WindowManager_HandleAnonymousLogin_Meeting;
                            }
                            PopulateViewModel(title, window, ice, vm);
                        });
                    }, null, -1, false, typeof(AppWindowViewModel));
                }

                AppWindowViewModel appViewModel = GetAppWindowViewModel();
                if (appViewModel != null)
                {
                    MeetingHelper.JoinMeeting(appViewModel, ice.Meeting, (meeting) =>
                    {
                        LogManager.Instance.LogInfo("CreatePopup:: upgrade is not needed");
                    },
                    () =>
                    {
                        LogManager.Instance.LogInfo("CreatePopup:: do upgrade check");
                        EvmevoUpgradeManager.Instance.CheckIsUpdateRequiredAsync((isRequired) =>
                        {
                            if (isRequired)
                            {
                                // When an update is required, the main view model shows the
                                // upgrade banner and countdown.
                                appViewModel.EnsureUpgradeBannerAndCountdown(isRequired, true, true, 1);
                            }
                            else
                            {
                                LogManager.Instance.LogInfo("CreatePopup:: upgrade is not needed");
                            }
                        }); 
                    },
                    null);

                }

            });
        }

        /// <summary>
        /// For one-to-one ad hoc calls with attendees, the organizer shown is the first attendee
        /// other than the current user, with the meeting summary as the fallback; other meetings
        /// show the summary. The alert body names the inviter for multi-person or scheduled
        /// meetings and otherwise shows the other attendee's email.
        /// </summary>
        private void PopulateViewModel(String title, Window window, IncomingCallEvent ice, IncomingCallViewModel vm)
        {
            vm.Title = title;
            vm.Window = window;

            if (ice.Meeting.IsAdhocMeeting && !ice.Meeting.IsMultipersonOrScheduled && ice.Meeting.Attendees != null)
            {
                Profile otherGuy = ice.Meeting.Attendees.FirstOrDefault(x => !x.Equals(UserManager.Instance.GetUser()));
                if (otherGuy != null)
                {
                    vm.Organizer = otherGuy.FullName;
                    if (!vm.IsGroupMeeting)
                    {
                        vm.AlertTitle = Properties.Resources.IncomingCall_CallFrom + vm.Organizer;
                    }
                }
                else
                {
                    vm.Organizer = ice.Meeting.Summary;
                }
            }
            else
            {
                vm.Organizer = ice.Meeting.Summary;
            }
            vm.AlertBody = ice.Meeting.IsMultipersonOrScheduled
                    ? Properties.Resources.IncomingCallViewModel_Meeting_Invited_by_ + ice.Meeting.Organizer.FullName
                    : ice.Meeting.Attendees != null ? ice.Meeting.Attendees.FirstOrDefault(x => !x.Equals(UserManager.Instance.GetUser())).Email : null;

            // We can have multiple, so  have to wait for everything on this popup window
            vm.Meeting = ice.Meeting;
        }

        private void CreateOutgoingCallPopup(Object param)
        {
            // Same owner and timeout handling as the incoming popup: a timeout of -1 and the main
            // window as the preferred owner.
            ShowNotificationWindow(typeof(OutgoingCallPopup), (window) =>
            {
                OutgoingCallEvent oce = (OutgoingCallEvent)param;
                // OutgoingCallEvent.Meeting.Attendees WILL ONLY HAVE ONE Attendee. 
                // (i.e. when I call someone I can get their email)
                // This is because anonymous user cannot start a meeting, 
                // Only the organizer can start a meeting, and the organizer wont initiate a call to himself
                Profile recipient = oce.Meeting.Attendees.FirstOrDefault(profile => !profile.Equals(oce.Meeting.Organizer));
                // The popup is shown even when no recipient is found; its view model is filled
                // only when an attendee other than the organizer exists.
                if (recipient != null)
                {
                    UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                    {
                        OutgoingCallViewModel vm = window.DataContext as OutgoingCallViewModel;
                        vm.Window = window;
                        vm.Meeting = oce.Meeting;
                        vm.Organizer = recipient.FullName;
                        vm.AlertBody = recipient.Email;
                    });
                }
            }, null, -1, false, typeof(AppWindowViewModel));
        }

        /// <summary>
        /// Closes any popup already open for the same meeting before creating the answer popup, so
        /// one remains per meeting. Without a current user profile, the join-by-pin window is the
        /// preferred owner; otherwise the roster window is.
        /// </summary>
        private void CreateAnswerCallPopup(Object param)
        {
            UIRunner.Instance.BeginInvoke(() =>
            {
                //find out if AnswerCallPopup exists, if so close it first
                Window win = Instance.FindNotificationWindow((w) =>
                {
                    if (w == null)
                    {
                        return false;
                    }
                    var callNotificationVm = w.DataContext as ICallNotificationViewModel;

                    return (callNotificationVm != null &&
                        (callNotificationVm.Meeting != null && callNotificationVm.Meeting.Id == (param as AnswerCallEvent).Meeting.Id));
                });
                if (win != null)
                {
                    LogManager.Instance.LogInfo("WindowManager::CreateAnswerPopup:: Closing the notification view: ", win.GetType().Name);

                    try
                    {
                        CloseNotificationWindow(win, null);
                    }
                    catch (InvalidOperationException)
                    {
                        LogManager.Instance.LogError("InvalidOperationException calling Close() for an existing notification popup.");
                    }
                }
                ShowNotificationWindow(typeof(AnswerCallPopup), (window) =>
                {
                    AnswerCallEvent ace = (AnswerCallEvent)param;
                    UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                    {
                        IncomingCallViewModel vm = window.DataContext as IncomingCallViewModel;
                        vm.IsChooseAudioDialog = true;
                        vm.Window = window;
                        vm.Title = Resources.WindowManager_CreateAnswerCallPopup_Answer_ + ace.Title;
                        vm.Meeting = ace.Meeting;
                        // Organizer text: ad hoc group calls and meetings that are not ad hoc show
                        // the summary, and a one-to-one ad hoc call shows the organizer's name.
                        vm.Organizer = ace.Meeting.IsAdhocMeeting
                            ? (ace.Meeting.IsMultipersonOrScheduled ? ace.Meeting.Summary : ace.Meeting.Organizer.FullName)
                            : ace.Meeting.Summary;
                    });
                }, null, -1, false,
                UserManager.Instance.GetUser() == null ? typeof(JoinByPinViewModel) : typeof(RosterViewModel));
            });
        }

        /// <summary>
        /// Flashes through FlashWindowEx. A null window falls back to the process's main window
        /// handle, and cbSize must hold the struct size for the call to accept the struct.
        /// </summary>
        private void FlashTaskbar(Window win, int flashCount)
        {
            NativeHelper.FLASHWINFO fWInfo = new NativeHelper.FLASHWINFO();

            fWInfo.hwnd = win != null ? new WindowInteropHelper(win).Handle : Process.GetCurrentProcess().MainWindowHandle;
            fWInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(fWInfo));

            // With NeedBlinkApplicationIcon, the caption and taskbar button flash until the window
            // comes to the foreground (FLASHW_TIMERNOFG with an unbounded count). Otherwise they
            // flash flashCount times, three for the notifications here. A dwTimeout of 0 uses the
            // default cursor blink rate.
            if (ConfigManager.AppSettings.NeedBlinkApplicationIcon)
            {
                fWInfo.dwFlags = NativeHelper.FLASHW_ALL | NativeHelper.FLASHW_TIMERNOFG;
                fWInfo.uCount = UInt32.MaxValue;
            }
            else
            {
                fWInfo.dwFlags = NativeHelper.FLASHW_ALL | NativeHelper.FLASHW_CAPTION;
                fWInfo.uCount = (uint)flashCount;
            }
            fWInfo.dwTimeout = 0;

            NativeHelper.FlashWindowEx(ref fWInfo);
        }

        /// <summary>
        /// Returns the main window's view model, read on the UI thread. Returns null when the main
        /// window is not tracked or its DataContext is of another type.
        /// </summary>
        public AppWindowViewModel GetAppWindowViewModel()
        {
            Window win;
            if (activeWindows.TryGetValue(typeof(AppWindowViewModel), out win))
            {
                AppWindowViewModel vm = null;
                UIRunner.Instance.Invoke(() =>
                {
                    vm = win.DataContext as AppWindowViewModel;
                });
                return vm;
            }
            return null;
        }

        public RosterViewModel GetRosterViewModel()
        {
            Window win;
            RosterViewModel vm = null;

            // In anonymous sessions the roster is the one held by the join-by-pin window's view
            // model.
            if (UserManager.Instance.GetAnonymousSession() == null)
            {
                // Signed-in sessions use the roster window's own view model.
                if (activeWindows.TryGetValue(typeof (RosterViewModel), out win))
                {
                    UIRunner.Instance.Invoke(() =>
                        {
                            vm = win.DataContext as RosterViewModel;
                        });
                }
            }
            else
            {
                if (activeWindows.TryGetValue(typeof(JoinByPinViewModel), out win))
                {
                    UIRunner.Instance.Invoke(() =>
                    {
                        vm = (win.DataContext as JoinByPinViewModel)?.RosterViewModel;
                    });
                }
            }

            return vm;
        }

        public JoinByPinViewModel GetJoinByPinViewModel()
        {
            Window win;

            // Same UI-thread read as GetAppWindowViewModel, applied to the join-by-pin window.
            if (activeWindows.TryGetValue(typeof(JoinByPinViewModel), out win))
            {
                JoinByPinViewModel vm = null;
                UIRunner.Instance.Invoke(() =>
                    {
                        vm = win.DataContext as JoinByPinViewModel;
                    });
                return vm;
            }

            return null;
        }

        public LoginWindowViewModel GetLoginWindowViewModel()
        {
            Window win;

            if (activeWindows.TryGetValue(typeof(LoginWindowViewModel), out win))
            {
                LoginWindowViewModel vm = null;
                UIRunner.Instance.Invoke(() =>
                {
                    vm = win.DataContext as LoginWindowViewModel;
                });
                return vm;
            }

            return null;
        }

        /// <summary>
        /// Only collapses the icon. The same TaskbarIcon is kept, and CreateTaskBarIcon makes it
        /// visible again.
        /// </summary>
        public void CloseTaskbarIcon()
        {
            if (tbIcon != null)
            {
                UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                {
                    tbIcon.Visibility = Visibility.Collapsed;
                });
            }
        }

        /// <summary>
        /// Rebuilds the tooltip from scratch on each event, then appends the count when it is
        /// non-zero and switches to the icon with content. Example: 3 unread formats the
        /// notification text with 3 and a trailing s, 1 adds no s, and 0 keeps the plain icon and
        /// tooltip.
        /// </summary>
        public void HandleUnreadCountEvent(int totalUnreadCount)
        {
            if (tbIcon != null)
            {
                tbIcon.Icon = Resources.worktalk_icon;
                SetToolTipText(tbIcon);
                if (totalUnreadCount != 0)
                {
                    tbIcon.ToolTipText += string.Format(Resources.WindowManager_HandleUnreadCountEvent_____0__notification + (totalUnreadCount > 1 ? "s" : string.Empty), totalUnreadCount);
                    tbIcon.Icon = Resources.WorkTalkWithContentIcon;
                }
            }
        }

        /// <summary>
        /// Uses the same activeWindows lock as the call popups. CreatePopupDialog queues the actual
        /// work with BeginInvoke, so the dialog is built after this lock is released.
        /// </summary>
        public void ShowNotificationDialog(BaseViewModel ownerVm, string title, string header, string maintext, string[] buttons, ImageSource icon, Action<int> callback, Action<NotificationDialog> dialogCallback = null, int? defaultButtonIndex = null, double buttonWidth = Double.NaN, bool topmost = false)
        {
            UIRunner.Instance.Invoke(DispatcherPriority.Normal, () => {
                lock (activeWindows)                                        // only allow one thread at a time to build a popup window.
                {
                    CreatePopupDialog(ownerVm, title, header, maintext, buttons, icon, callback, dialogCallback, defaultButtonIndex, buttonWidth, topmost);
                }
            });
        }

        /// <summary>
        /// Builds a NotificationDialog through ShowNotificationWindow with no timer. It is owned by
        /// the window tracked for ownerVm's type, or by a fallback owner, and DialogHelper fills it
        /// with a close action that closes it through CloseNotificationWindow.
        /// </summary>
        private void CreatePopupDialog(BaseViewModel ownerVm, string title, string header, string maintext, string[] buttons, ImageSource icon, Action<int> callback, Action<NotificationDialog> dialogCallback = null, int? defaultButtonIndex = null, double buttonWidth = Double.NaN, bool topmost = false)
        {
            UIRunner.Instance.BeginInvoke(() =>     // Added this because it was locking up non-UI threads
            {
                // since ownerVm is the vmType, we need to find the actual owner in " GetProperOwnerWindow(ownerType = ownerVm.GetType());"
                ShowNotificationWindow(typeof(NotificationDialog), (window) =>
                {
                    UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
                    {
                        NotificationDialog win = window as NotificationDialog;
                        if (win == null) { return; }
                        DialogHelper.Instance.PopulateDialog(win, ownerVm, title, header, maintext, buttons, icon, callback, () => CloseNotificationWindow(window, null), dialogCallback, defaultButtonIndex, buttonWidth, topmost);
                    });
                }, null, -1, false, ownerVm == null ? null : ownerVm.GetType());
            });
        }
    }
    #endregion public methods
}
