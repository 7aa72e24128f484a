/*
 * Controls whether the application starts at Windows login through a value under the current
 * user's Run key. The value is named after the folder holding the assembly and stores the assembly
 * path, and it counts as enabled only when it matches the current location exactly. Disabling
 * writes an empty string instead of deleting the value; SetStartAtLoginForFirstTime relies on this
 * to tell a deliberate off from a value never written. Write failures are logged and shown in an
 * error dialog.
 */
using System;
using System.IO;
using System.Management;
using System.Reflection;
using RenveDex.Controls;
using RenveDex.Managers;
using Microsoft.Win32;
using RenveDex.Properties;
using RenveDex.ViewModels;

namespace RenveDex.Helpers
{
    public class StartAtLoginHelper
    {
        private static string keyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Only the folder name is used, so two installations in folders with the same name share
        /// one Run value.
        /// </summary>
        private static string appId = Directory.GetParent(Assembly.GetExecutingAssembly().Location).Name;

        public static bool GetStartAtLogin()
        {
            RegistryKey key = null;
            try
            {
                // The key is opened for writing even though this method only reads it; a
                // SecurityException is logged and, like a missing key, gives false.
                key = Registry.CurrentUser.OpenSubKey(keyName, true);
            }
            catch (System.Security.SecurityException ex)
            {
                LogManager.Instance.LogError("Cannot open Registry for writing");
            }

            if (key == null)
            {
                return false;
            }

            var value = key.GetValue(appId, null);
            // Equals compares ordinally and is case-sensitive, so a value differing only in case,
            // or pointing at another copy, counts as not enabled.
            if (value != null && value.ToString().Equals(Assembly.GetExecutingAssembly().Location))
            {
                return true;
            }

            return false;
        }

        public static void UpdateStartAtLogin(bool flag)
        {
            RegistryKey key = null;
            try
            {
                key = Registry.CurrentUser.OpenSubKey(keyName, true);
            }
            catch (System.Security.SecurityException ex)
            {
                LogManager.Instance.LogError("Cannot open Registry for writing");
                // Unlike GetStartAtLogin, a denied open returns at once; a missing key makes the
                // update do nothing, without any message.
                return;
            }
            if (key != null)
            {
                try
                {
                    if (flag)
                    {
                        key.SetValue(appId, Assembly.GetExecutingAssembly().Location);
                    }
                    else
                    {
                        // Writing an empty string keeps the value present, so GetStartAtLogin
                        // reports false and the first-time setup leaves the value alone.
                        key.SetValue(appId, string.Empty);
                    }
                }
                catch (Exception ex)
                {
                    HandleSetRegistryKeyException(ex.Message);
                }
            }
        }

        public static void SetStartAtLoginForFirstTime()
        {
            RegistryKey key = null;
            try
            {
                key = Registry.CurrentUser.OpenSubKey(keyName, true);
            }
            catch (System.Security.SecurityException ex)
            {
                LogManager.Instance.LogError("Cannot open Registry for writing");
                return;
            }

            if (key == null)
            {
                return;
            }

            var value = key.GetValue(appId, null);
            // Only a value that was never written is set; an empty value or another path from an
            // earlier choice is kept.
            if (value == null)
            {
                try
                {
                    key.SetValue(appId, Assembly.GetExecutingAssembly().Location);
                }
                catch (Exception ex)
                {
                    HandleSetRegistryKeyException(ex.Message);
                }
            }
        }

        private static void HandleSetRegistryKeyException(string errorMessage)
        {
            LogManager.Instance.LogError(string.Format("Failed to set registryKey for appId({0}), error: {1}", appId, errorMessage));
            // The dialog has no owner, a single OK button and the error icon.
            DialogHelper.Instance.ShowDialogEx(
                 null,
                 Resources.StartAtLoginHelper_HandleSetRegistryKeyException_Unable_to_Modify_Registry,
                 Resources.StartAtLoginHelper_HandleSetRegistryKeyException_Evmevo_has_been_blocked_from_modifying_the_registry__Contact_your_system_administrator_,
                 string.Empty,
                 new string[] { Resources.StartAtLoginHelper_HandleSetRegistryKeyException_OK },
                 DialogHelper.ErrorIcon);
        }
    }
}
