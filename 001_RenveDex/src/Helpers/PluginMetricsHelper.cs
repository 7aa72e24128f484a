/*
 * Reports plugin status to MetricsManager as custom events with string attributes.
 * SendPluginInstallationMetrics records an install attempt together with the admin flags and then
 * sets a static flag. SendPluginInstalledMetrics reports whether the plugin is installed, its
 * version, whether it is loaded, and that flag. Both give up silently when SystemHelper.Instance
 * is null, and both log any exception instead of throwing.
 */
using System;
using System.Collections.Generic;
using RenveDex.Managers;

namespace RenveDex.Helpers
{
    public class PluginMetricsHelper
    {
        /// <summary>
        /// Process-wide and never reset; it becomes true only after an attempt metric is sent
        /// without an exception, and later installed-status metrics then report it as True.
        /// </summary>
        private static bool _attemptedPluginInstall;

        // This event is intended to be called on app launch so that we know what the
        // stats are in the user's environment
        public static void SendPluginInstalledMetrics()
        {
            try
            {
                var systemHelper = SystemHelper.Instance;
                // A missing helper means no metric at all, rather than an event filled with
                // default values.
                if (systemHelper == null)
                {
                    return;
                }

                // Determine if we already have a plugin installed in the user's browser
                var pluginInstalled = systemHelper.IsPluginInstalled();
                var pluginVersion = string.Empty;
                var pluginLoaded = false;
                // Version and loaded state are queried only for an installed plugin; otherwise the
                // event carries an empty version and PluginIsLoaded False.
                if (pluginInstalled)
                {
                    pluginVersion = systemHelper.GetInstalledPluginVersion();
                    pluginLoaded = systemHelper.IsPluginLoaded();
                }

                // Booleans are sent as the strings True or False produced by bool.ToString.
                var attributes = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("PluginInstalled", pluginInstalled.ToString()),
                    new KeyValuePair<string, string>("PluginVersion", pluginVersion),
                    new KeyValuePair<string, string>("PluginIsLoaded", pluginLoaded.ToString()),
                    new KeyValuePair<string, string>("PluginAttemptInstall", _attemptedPluginInstall.ToString()),
                };

                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.PluginInstallation, attributes);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("Could not send plugin installed metrics in Metrics manager : ", e.Message);
            }
        }

        // This event should be called right before the plugin is installed and submitted via IJS
        public static void SendPluginInstallationMetrics(bool isAdminRequired, bool isAdmin)
        {
            try
            {
                var systemHelper = SystemHelper.Instance;
                if (systemHelper == null)
                {
                    return;
                }

                // Determine if we already have a plugin installed in the user's browser
                var pluginInstalled = systemHelper.IsPluginInstalled();
                var pluginVersion = string.Empty;
                if (pluginInstalled)
                {
                    pluginVersion = systemHelper.GetInstalledPluginVersion();
                    systemHelper.IsPluginLoaded();
                }

                var attributes = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("PluginInstallRequireAdmin", isAdminRequired.ToString()),
                    new KeyValuePair<string, string>("PluginInstallIsAdmin", isAdmin.ToString()),
                };

                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.PluginAttemptInstall, attributes);

                // Set after the send, so if SendCustomEvent throws, the catch runs and the flag
                // stays false.
                _attemptedPluginInstall = true;
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("Could not send plugin installed metrics in Metrics manager : ", e.Message);
            }
        }
    }
}
