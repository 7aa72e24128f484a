/*
 * Declares the WPF window and notification contract, along with the metric event type enum.
 * Windows are addressed by view-model Type: Register pairs a view type with a view-model type, and
 * the Show, Hide, Minimize, full screen, Close and active-check methods take a view-model type as
 * their key. RegisteredWindows and ActiveWindows are dictionaries keyed by Type, so each key maps
 * to at most one entry. Notifications, banners, popups, dialogs, the taskbar icon and app shutdown
 * also go through this contract.
 */
using System;
using System.Windows;
using RenveDex.Controls;
using RenveDex.ViewModels;
using RenveDex.Events;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RenveDex.Models;

namespace RenveDex.Managers
{
    /// <summary>
    /// Only APPACTIVE and APPCRASH have explicit values; each later member takes the previous value
    /// plus one, so MEMORYDIAGNOSTICS is 3 and DESKTOPAUDIOSINGLETON is 44. Inserting or reordering
    /// a member shifts every value after it, so numbers saved or sent under the old order would map
    /// to different members.
    /// </summary>
    public enum MetricManagerEventTypeEnum
    {
        APPACTIVE = 1,
        APPCRASH = 2,
        MEMORYDIAGNOSTICS,
        LOGINSUCCESS,
        LOGINERROR,
        LOGOUTSUCCESS,
        LOGOUTERROR,
        FORCEDLOGOUT,
        APIRESPONSE,
        HIGHCPUONCALL,
        HIGHCPUNOTONCALL,
        HIGHCPUONCALLV2,
        HIGHCPUNOTONCALLV2,
        CPUCORESUSED,
        CPUCORESUSEDBYAPP,
        GETPUSHENDPOINTSUCCESS,
        GETPUSHENDPOINTFAILURE,
        PUSHCONNECTSUCCESS,
        PUSHDISCONNECT,
        PUSHRECONNECT,
        WEBSOCKETUPGRADEFAILURE,
        PUSHENDPOINTRESOLVERINITFAILURE,
        PLUGINATTEMPTINSTALL,
        PLUGININSTALLATION,
        CRASHUPLOAD,
        SCHEDULEMEETINGFROMAPP,
        SCHEDULEMEETINGFROMAPPERROR,
        HYBRIDWEBVIEWRELOADREQUESTED,
        EXPRESSBRIDGEERRORTOKENREFRESH,
        APPUPGRADESHUTDOWN,
        HYBRIDMEETINGCHATLOADREQUESTED,
        HYBRIDMEETINGCHATLOADSUCCESS,
        HYBRIDMEETINGCHATLOADFAILURE,
        EXPRESSWEBVIEWPROCESSTERMINATED,
        EXPRESSWEBVIEWCREATED,
        EXPRESSWEBVIEWDIDFAILTOLOADEXPRESS,
        EXPRESSWEBVIEWDIDSHOWHOMEVIEW,
        EXPRESSWEBVIEWDIDLOADEXPRESS,
        EXPRESSWEBVIEWDIDSTARTLOADEXPRESS,
        UPGRADEINSTALLATION,
        APPEXCEPTION,
        DESKTOPCLIENTCRASH,
        DESKTOPAUDIOLEGACY,
        DESKTOPAUDIOSINGLETON
    }

    public interface IWindowManager
    {
        void Register(Type viewType, Type vmType);

        void CreateWindow(Type vmType, BaseViewModel viewModel = null);

        /// <summary>
        /// flagShowWindowInCaptures, flagIsValidShareWindow and needOwnerWindow default to true,
        /// top and right to 0, and pos to HorizontalPosition.Default, so a call that passes only
        /// vmType uses those values.
        /// </summary>
        BaseViewModel ShowWindow(Type vmType, BaseViewModel viewModel = null, Type ownerType = null
            , double top = 0, 
			HorizontalPosition pos = HorizontalPosition.Default,
            double right = 0,
            bool flagShowWindowInCaptures = true,
            bool flagIsValidShareWindow = true,
            bool needOwnerWindow = true);

		/// <summary>
		/// Takes the same optional parameters as ShowWindow, plus isModal (default true) and
		/// useBeginInvoke (default false). Because isModal comes second, positional arguments shift
		/// compared with ShowWindow.
		/// </summary>
		BaseViewModel ShowModalWindow(Type vmType, bool isModal = true, BaseViewModel viewModel = null, Type ownerType = null
			, double top = 0, 
			HorizontalPosition pos = HorizontalPosition.Default,
            double right = 0,
            bool flagShowWindowInCaptures = true,
            bool flagIsValidShareWindow = true,
            bool needOwnerWindow = true,
            bool useBeginInvoke = false);

		void HideWindow(Type vmType);

        void MinimizeWindow(Type vmType);

        void EnterFullScreenMode(Type vmType);

        void CloseWindow(Type vmType, bool isWindowClosing = false);

        void CloseAllWindows(bool closeIdentityLoginView = true);

        /// <summary>
        /// timeout defaults to -1 and modal to false; a Window reaches the caller only through
        /// action, and a string only through err.
        /// </summary>
        void ShowNotificationWindow(Type windowType, Action<Window> action, Action<string> err, int timeout = -1, bool modal = false, Type vmType = null);

        void CloseNotificationWindow(Window window, Action<bool> success = null);

        Window FindNotificationWindow(Predicate<Window> pred);

        void CloseNotification(Popup popup);

        Window FindActiveWindow(Type type);

        void LaunchNewMutedBanner(string title, string message, bool showUnMute = true, bool inEventMode = false);

        /// <summary>
        /// timeout is nullable here, unlike the int with a default of -1 that
        /// ShowNotificationWindow takes.
        /// </summary>
        void LaunchNotification(UserControl control, int? timeout, bool needFlashWindow = true);

        void LaunchNewTextNotification(AbstractMessage receivedMessage);
        void LaunchRoomMessageNotification(ChatRoomMessage message, bool playNewMessageSound = false);

		void CloseMutedBanner();

        void LaunchNewRosterNotification(Meeting meeting, string message);

        bool GetIsWindowActiveForViewModel(Type viewModelType);

        void ExecuteIfWindowIsActiveForViewModel(Type viewModelType, Action onSuccess);

        void CreatePopup(IncomingCallEvent ice);

        Window GetProperOwnerWindow(Type ownerType, bool needOwnerWindow = true);

        IDictionary<Type, Type> RegisteredWindows { get; }

        IDictionary<Type, Window> ActiveWindows { get; }

        AppWindowViewModel GetAppWindowViewModel();

        RosterViewModel GetRosterViewModel();

        JoinByPinViewModel GetJoinByPinViewModel();

        LoginWindowViewModel GetLoginWindowViewModel();

        bool IsAppShuttingDown { get; }

        void CreateTaskBarIcon(bool isAnonymous = true);

        void CloseTaskbarIcon();

        /// <summary>
        /// buttonWidth defaults to Double.NaN, which WPF reads as automatic size when it is set on
        /// a Width property; defaultButtonIndex is null unless given.
        /// </summary>
        void ShowNotificationDialog(BaseViewModel ownerVm, string title, string header,
            string maintext, string[] buttons, System.Windows.Media.ImageSource icon,
            Action<int> callback, Action<NotificationDialog> dialogCallback = null, int? defaultButtonIndex = null, double buttonWidth = Double.NaN, bool topmost = false);

        bool DisableNotification { get; set; }

        /// <summary>
        /// skipUpgrade defaults to false and disposeMetricsManager to true.
        /// </summary>
        void ShutdownApp(bool skipUpgrade = false, bool disposeMetricsManager = true);
        void ShowMainWindowIfInvisible();
    }
}
