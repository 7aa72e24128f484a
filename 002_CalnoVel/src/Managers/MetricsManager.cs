/*
 * Records custom analytics events through the AWS Mobile Analytics manager, using Cognito
 * identity-pool credentials and regions read from application settings. MetricsManagerEventType
 * supplies fixed event names, and MetricAttributes and MetricKeys supply attribute and metric key
 * strings for callers. The singleton MetricsManager builds the analytics manager once, at
 * creation. SendCustomEvent then adds user, device and version attributes to each event before
 * recording it. If setup fails, the manager stays null and events are only logged as warnings.
 */
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using RenveDex.Helpers;
using CalnoVel.Models;
using CalnoVel.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CalnoVel.Managers
{
    /// <summary>
    /// Closed set of event types: the private constructor means only the static instances below
    /// exist, and ToString yields the event name that SendCustomEvent records.
    /// </summary>
    public sealed class MetricsManagerEventType
    {
        public static readonly MetricsManagerEventType LoginSuccess = new MetricsManagerEventType(4, "plugin_login_success");
        public static readonly MetricsManagerEventType LoginError = new MetricsManagerEventType(5, "plugin_login_error");

        public static readonly MetricsManagerEventType LogoutSuccess = new MetricsManagerEventType(6, "plugin_logout_success");
        public static readonly MetricsManagerEventType LogoutError = new MetricsManagerEventType(7, "plugin_logout_error");
        public static readonly MetricsManagerEventType ForcedLogout = new MetricsManagerEventType(8, "plugin_logout_forced");

        public static readonly MetricsManagerEventType APIResponse = new MetricsManagerEventType(9, "plugin_api_response");

        /// <summary>
        /// SendCustomEvent trims the name, so the leading space here is not part of the recorded
        /// event type.
        /// </summary>
        public static readonly MetricsManagerEventType MeetingCreate = new MetricsManagerEventType(19, " plugin_meeting_create");

        private readonly String name;
        private readonly int value;

        private MetricsManagerEventType(int value, String name)
        {
            this.name = name;
            this.value = value;
        }

        public override String ToString()
        {
            return name;
        }
    }

    struct ThreadCounter
    {
        internal uint ProcessID { get; set; }
        internal uint ThreadID { get; set; }
        internal string Description { get; set; }
        internal uint ContextSwitchRate { get; set; }
        internal ulong CPU { get; set; }
        internal ThreadState State { get; set; }
    }

    struct ProcessCounter
    {
        internal uint ProcessID { get; set; }
        internal string Name { get; set; }
        internal ulong Usage { get; set; }
        internal uint ThreadCount { get; set; }
    }

    public class MetricsManager : IDisposable
    {
        // singleton
        private static volatile MetricsManager _instance;
        /// <summary>
        /// Guards only creation of the volatile _instance, so a thread that passes the unlocked
        /// null check in Instance sees a fully built object.
        /// </summary>
        private static readonly object _lockCreate = new object();
        /// <summary>
        /// Guards the started flag and disposal, so Start and Dispose never run interleaved; it is
        /// separate from the creation lock.
        /// </summary>
        private static readonly object _lock = new object();
        private volatile bool started;
        private readonly string processName;
        private readonly int coreCount;

        private MobileAnalyticsManager manager;
        private readonly uint _processId;

        private MetricsManager()
        {
            Process currentProcess = Process.GetCurrentProcess();
            processName = currentProcess.ProcessName;
            _processId = (uint)currentProcess.Id;
            coreCount = Environment.ProcessorCount;
            // Guards against a reported count of zero, keeping coreCount at least 1.
            if (coreCount == 0)
            {
                coreCount = 1;
            }
            Init();
        }

        private void Init()
        {
            MobileAnalyticsManagerConfig config = new MobileAnalyticsManagerConfig();
            config.AllowUseDataNetwork = true;

            string profileName = Settings.Default.AWSProfileName;
            string cognitoPoolId = Settings.Default.AWSCognitoIdentityPoolID;

            // AWSConfigs settings are static and apply to every AWS client in the process. Metrics
            // are logged as JSON and responses are always logged, both to the console.
            AWSConfigs.ApplicationName = profileName;
            AWSConfigs.LoggingConfig.LogMetrics = true;
            AWSConfigs.LoggingConfig.LogResponses = ResponseLoggingOption.Always;
            AWSConfigs.LoggingConfig.LogMetricsFormat = LogMetricsFormatOption.JSON;
            AWSConfigs.LoggingConfig.LogTo = LoggingOptions.Console;

            ClientContextConfig clientContextConfig = new ClientContextConfig();
            clientContextConfig.Platform = "Windows";
            clientContextConfig.AppTitle = "Contoso Chime";
            OperatingSystem osInfo = Environment.OSVersion;
            // Version parts are joined with dots, for example major 10, minor 0, build 19045 and
            // revision 0 give "10.0.19045.0".
            clientContextConfig.PlatformVersion = string.Format("{0}.{1}.{2}.{3}", osInfo.Version.Major, osInfo.Version.Minor, osInfo.Version.Build, osInfo.Version.Revision);
            config.ClientContextConfiguration = clientContextConfig;

            try
            {
                var cognitoRegion = RegionEndpoint.GetBySystemName(Settings.Default.AWSCognitoIdentityPoolRegion);
                var serviceRegion = RegionEndpoint.GetBySystemName(Settings.Default.AWSServiceRegion);
                // The profile setting serves both as the application name and as the key passed to
                // GetOrCreateInstance. Any exception here is logged and leaves manager null.
                manager = MobileAnalyticsManager.GetOrCreateInstance(profileName, new CognitoAWSCredentials(cognitoPoolId, cognitoRegion), serviceRegion, config);
            }
            catch(Exception ex)
            {
                LogManager.Instance.LogError(string.Format("Could not create Metrics Manager :  {0}", ex.Message));
            }
        }

        public static MetricsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockCreate)
                    {
                        if (_instance == null)
                        {
                            _instance = new MetricsManager();
                        }
                    }
                }
                return _instance;
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                // Start only sets the flag and logs, and a second call just logs that it already
                // ran. Event recording depends on manager, not on this flag.
                if (started)
                {
                    LogManager.Instance.LogInfo("MetricsManager::Start: already started");
                    return;
                }
                LogManager.Instance.LogInfo("MetricsManager::Start");
                started = true;
            }
        }

        public void SendCustomEvent(MetricsManagerEventType eventType, List<KeyValuePair<string, string>> attributes = null, List<KeyValuePair<string, double>> metrics = null)
        {
            SendCustomEvent(eventType.ToString(), attributes, metrics);
        }

        public void SendCustomEvent(string eventType, List<KeyValuePair<string, string>> attributes = null, List<KeyValuePair<string, double>> metrics = null)
        {
            // A null type is ignored silently, and the type string is trimmed before use, so
            // surrounding spaces never reach the recorded name.
            if (eventType == null) return;

            if (manager != null)
            {
                CustomEvent newEvent = new CustomEvent(eventType.Trim());
                string profileIDLabel = "profile_id";
                string deviceIDLabel = "device_id";
                string appIDLabel = "chime_version";
                string appTypeLabel = "chime_app_type";
                string appTypeValue = "Contoso Chime Plugin";

                // Profile and device ids are added as global attributes only when UserManager
                // currently returns them, so events sent without a user or device lack those
                // fields.
                Models.Profile profile = UserManager.Instance.GetUser();
                if (profile != null)
                {
                    newEvent.AddGlobalAttribute(profileIDLabel, profile.Id);
                }
                WindowsDevice device = UserManager.Instance.GetDevice();
                if (device != null)
                {
                    newEvent.AddGlobalAttribute(deviceIDLabel, device.DeviceId);
                }
                newEvent.AddGlobalAttribute(appIDLabel, SystemHelper.AppVersion);
                newEvent.AddGlobalAttribute(appTypeLabel, appTypeValue);

                if (attributes != null && attributes.Count > 0)
                {
                    foreach (var entry in attributes)
                    {
                        // Keys are trimmed and null values become empty strings, so (" reason ",
                        // null) is recorded as reason with empty text.
                        newEvent.AddAttribute(entry.Key.Trim(), entry.Value ?? String.Empty);
                    }
                }

                if (metrics != null && metrics.Count > 0)
                {
                    foreach (var entry in metrics)
                    {
                        newEvent.AddMetric(entry.Key.Trim(), entry.Value);
                    }
                }

                LogManager.Instance.LogInfo("MetricsManager::SendCustomEvent type: ", eventType);
                manager.RecordEvent(newEvent);
            }
            else
            {
                LogManager.Instance.LogWarning("Tried to send a custom event to metrics while manager is null");
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Clears started and disposes the analytics manager under _lock, so it cannot
                // interleave with Start.
                started = false;
                if (manager != null)
                {
                    manager.Dispose();
                }
                LogManager.Instance.LogInfo("MetricsManager: disposed");
            }
        }
    }

    /// <summary>
    /// Attribute names for the attributes list of SendCustomEvent; MetricKeys below holds names for
    /// its metrics list.
    /// </summary>
    public class MetricAttributes
    {
        public const string DotNet45Installed = "DotNet4.5Installed";
        public const string CrashException = "exception";
        public const string CrashMessage = "message";
        public const string SessionUUID = "SessionUUID";
        public const string DisconnectReason = "Reason";
        public const string RESTRequestID = "rest_request_id";
        public const string RESTEndpoint = "rest_endpoint";
        public const string RESTPath = "rest_path";
        public const string RESTResponseCode = "rest_response_code";
        public const string RESTMethod = "rest_method";
        public const string Reason = "reason";
    }

    public class MetricKeys
    {
        public const string RESTLatency = "rest_latency";
    }
}
