/*
 * Sends an UpgradeInstallation metric carrying the appcast version, but only after
 * SetIsUpgradeDefered(false) has been called. The flag starts true, so nothing is sent until then,
 * and any failure is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using RenveDex.Managers;

namespace RenveDex.Helpers
{
    public class UpgradeMetricsHelper
    {
        /// <summary>
        /// Static, so the flag is shared by every caller in the process.
        /// </summary>
        private static bool _isUpgradeDefered = true;

        public static void SetIsUpgradeDefered(bool isUpgradeDefered)
        {
            _isUpgradeDefered = isUpgradeDefered;
        }
        public static void SendUpgradeInstalledMetrics()
        {
			try
			{
				var systemHelperInstance = SystemHelper.Instance;
				if (systemHelperInstance == null)           //Ignore metrics sending if this is not available
					return;

				LogManager.Instance.LogInfo(String.Format("SendUpgradeInstalledMetrics:: The upgrade defered flag value is {0} ", _isUpgradeDefered));
				if (_isUpgradeDefered == true)          //Ignore metrics if upgrade is defered, which indicates that startup upgrade happened
					return;

				var updateVersion = string.Empty;
				// The metric is sent only when the check returns true. A false result ends the
				// method silently, while true with a null version throws into the catch below and
				// is logged.
				bool upgradeCheckPassed = EvmevoUpgradeManager.Instance.CheckUpdateAndGetAppcastVersion(out updateVersion);

				if (upgradeCheckPassed == true)
				{
					if (updateVersion == null)          //This condition should never happen
						throw new Exception("SendUpgradeInstalledMetrics:: Failed to obtain the Appcast version");
					var customEvents = new List<KeyValuePair<String, String>>()
					{
						new KeyValuePair<String, String>("appcast_version", updateVersion)
					};
					MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.UpgradeInstallation, customEvents);
				}
			} 
			catch (Exception ex)
			{
				LogManager.Instance.LogError("Could not send upgrade install metrics in Metrics manager : ", ex.Message);
			}
        }
    }
}
