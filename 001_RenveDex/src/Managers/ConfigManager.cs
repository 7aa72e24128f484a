/*
 * Exposes the application's settings object and derives values from it, caching each derived value
 * in a static field after first use. The user config directory comes from the per-user
 * configuration file path. The hybrid directory is built from that directory's grandparent, the
 * assembly name, a fixed folder and the environment, which is chosen from the host of the sign-in
 * URL. Tests can swap the settings object with SetMock and restore it with ResetMock; the cached
 * directories and debug port are not recomputed when that happens.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using RenveDex.Properties;

namespace RenveDex.Managers
{
    public class ConfigManager
    {
        /// <summary>
        /// Development, Integration and Staging are aliases that share the values of Alpha, Beta
        /// and Gamma, so they compare equal to them.
        /// </summary>
        public enum Environment : int
        {
            Unknown,
            Production, 
            Alpha,
            Beta,
            Gamma,
            Development = Alpha, Integration = Beta, Staging = Gamma
        }
        private const string HybridFolderName = "CefSharp";
        /// <summary>
        /// Every settings read and the Save call go through this field, so a mock set here is seen
        /// by all callers of AppSettings.
        /// </summary>
        private static Settings settings = Settings.Default;

        internal static Settings AppSettings { get { return settings; } }

        private static string _userConfigDirectory = string.Empty;

        private static string _hybridConfigDirectory = string.Empty;

        /// <summary>
        /// int.MinValue marks the port as not yet read; any other value, including 0, counts as
        /// cached.
        /// </summary>
        private static int _debugPort = int.MinValue;

        public static string UserConfigDirectory
        {
            get
            {
                // An empty result, including the empty string returned after a failure, is not
                // cached, so the lookup is retried on the next read.
                if (string.IsNullOrEmpty(_userConfigDirectory))
                {
                    _userConfigDirectory = GetUserConfigFileDirectory();
                }
                return _userConfigDirectory;
            }
        }

        public static int DebugPort
        {
            get
            {
                // If the setting is empty, UpdateDebugPort leaves the sentinel in place, and every
                // later read checks the setting again.
                if (_debugPort == int.MinValue)
                {
                    UpdateDebugPort(settings.DebugPort);
                }
                return _debugPort;
            }
        }

        public static string HybridConfigDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(_hybridConfigDirectory))
                {
                    _hybridConfigDirectory = GetHybridConfigDirectory();
                }
                return _hybridConfigDirectory;
            }
        }

        internal static void SetMock(Settings mock)
        {
            settings = mock;
        }

        internal static void ResetMock()
        {
            settings = Settings.Default;
        }

        internal static void Save()
        {
            try
            {
                // Reload after Save refreshes the in-memory values from what was stored; a failure
                // in either step is logged and not rethrown.
                settings.Save();
                settings.Reload();
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("Encountered an error trying to save Config. Exception details. " + e.Message);
            }
        }

        public static Environment GetEnvironment()
        {
            // An invalid or missing sign-in URL makes the Uri constructor throw here; only the
            // hybrid directory lookup catches that.
            var identitySignInHost = new Uri(AppSettings.IdentitySignInUrl).Host.ToLower();
            
            // The more specific suffixes are tested first because those hosts also end with the
            // production suffix; a host ending in b.app.relay.example would otherwise match the
            // production check.
            if (identitySignInHost.EndsWith("g.app.relay.example"))
            {
                return Environment.Gamma;
            }
            if (identitySignInHost.EndsWith("b.app.relay.example"))
            {
                return Environment.Beta;
            }
            if (identitySignInHost.EndsWith("a.app.relay.example"))
            {
                return Environment.Alpha;
            }
            if (identitySignInHost.EndsWith("app.relay.example"))
            {
                return Environment.Production;
            }

            return Environment.Unknown;
        }

        internal static void UpdateDebugPort(string portString)
        {
            if (string.IsNullOrEmpty(portString))
            {
                return;
            }
            // A value that does not parse sets the port to 0, which then counts as cached.
            int.TryParse(portString, out _debugPort);
            LogManager.Instance.LogInfo("ConfigManager::UpdateDebugPort:: Debug port updated to ", _debugPort, false);
        }

        private static string GetUserConfigFileDirectory()
        {
            try
            {
                // This is the folder of the per-user local configuration file; any exception
                // yields an empty string, which leaves the cache unset.
                string localCommonDirectory = Path.GetDirectoryName(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);
                return localCommonDirectory;
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("Failed to get user config file, error = " + e.Message);
                return string.Empty;
            }
        }

        private static string GetHybridConfigDirectory()
        {
            try
            {
                // Go through user config directory to get to "upper level" and append
                // CefSharp folder
                string uppperDirectory = ConfigManager.UserConfigDirectory;
                // Climbs two levels: for a user config directory C:\U\a\b\c this gives C:\U\a, and
                // the result becomes C:\U\a\<assembly name>\CefSharp\<environment>. An empty user
                // config directory makes GetParent throw, which ends in the empty-string return
                // below.
                uppperDirectory = Directory.GetParent(uppperDirectory).Parent.FullName;
                string environment = ConfigManager.GetEnvironment().ToString();
                string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                string hybridDirectoryPath = Path.Combine(uppperDirectory, assemblyName, HybridFolderName, environment);
                LogManager.Instance.LogInfo("Hybrid config directory set to ", hybridDirectoryPath, false);

                return hybridDirectoryPath;
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("Failed to get the hybrid config location: ", e.Message);
                return string.Empty;
            }
        }


    }
}
