using System;
using RenveDex.Events;
using RenveDex.Managers;
using RenveDex.Properties;
using RenveDex.ViewModels;

namespace RenveDex.Helpers
{
    /// <summary>
    /// Sign-out prompts. The choice the user makes becomes a LogoutAppEvent that
    /// WindowManager carries out.
    /// </summary>
    public static class LogoutHelper
    {
        /// <summary>
        /// Asks whether to sign out of this device or of all devices; the answer goes to logout.
        /// </summary>
        public static void TryLogout(Action<LogoutAppEvent> logout)
        {
            var viewModel = new SignOutViewModel
            {
                Title = Resources.MenuSignOut,
                Icon = DialogHelper.QuestionIcon,
                Header = "Sign out of this computer only, or of every device you are signed in on?",   // LOC
                Callback = logout
            };
            // Without a registered sign-out window the user still signs out, of this device.
            if (WindowManager.Instance.ShowModalWindow(typeof(SignOutViewModel), true, viewModel) == null)
            {
                logout(new LogoutAppEvent { IsLogoutAllDevices = false });
            }
        }

        public static void ShowLogoutFail()
        {
            DialogHelper.Instance.ShowDialogEx(null, Resources.MenuSignOut, "Unable to sign out",   // LOC
                "The sign-out request did not reach the server. Check your network connection and try again.",   // LOC
                new[] { "OK" }, DialogHelper.ErrorIcon, null);   // LOC
        }

        public static void ShowLogoutFailRetry(Action retry)
        {
            DialogHelper.Instance.ShowDialogEx(null, Resources.MenuSignOut, "Unable to sign out",   // LOC
                "The sign-out request did not reach the server.",   // LOC
                new[] { "Retry", "Cancel" }, DialogHelper.ErrorIcon,   // LOC
                ret =>
                {
                    if (ret == 0)
                    {
                        retry();
                    }
                }, null, 0);
        }

        public static void ShowForcedLogoutWarning()
        {
            DialogHelper.Instance.ShowDialogEx(null, Resources.MenuSignOut, "You have been signed out",   // LOC
                "Your session has ended. Sign in again to continue.",   // LOC
                new[] { "OK" }, DialogHelper.WarningIcon, null);   // LOC
        }
    }
}
