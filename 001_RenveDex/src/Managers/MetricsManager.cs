/*
 * Collects CPU, thread and memory readings for the running process and the processes it has
 * started, logs them, and sends some of them as custom events to the AWS Mobile Analytics manager.
 * A lazily created singleton builds the analytics manager once, with Cognito credentials. Start
 * then prepares WMI searchers and two timers: one samples every 30 seconds and the other reports
 * memory every 30 minutes. Each sample divides WMI's all-core processor percentage by the core
 * count and sums the results. It then picks events by that total and by whether a RosterViewModel
 * window is active. SendCustomEvent adds shared attributes to every event, and Dispose stops the
 * timers and releases the searchers and the manager under the same lock that Start uses.
 */
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using RenveDex.Helpers;
using RenveDex.Models;
using RenveDex.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows.Controls;

namespace RenveDex.Managers
{
    /// <summary>
    /// One WMI sample for a process. Usage holds PercentProcessorTime as WMI's formatted counters
    /// report it, summed over all cores, so it can exceed 100 on a multi-core machine; the readers
    /// divide it by coreCount before using it. Entries built from Win32_Process fill only Name and
    /// ProcessID.
    /// </summary>
    internal struct ProcessCounter
    {
        internal uint ProcessID { get; set; }
        internal string Name { get; set; }
        internal ulong Usage { get; set; }
        internal uint ThreadCount { get; set; }
        internal ulong PrivateBytes { get; set; }
    }

    /// <summary>
    /// Analytics wrapper class to send analytics events
    /// </summary>
    public class MetricsManager : IDisposable
    {
        /// <summary>
        /// Guards only singleton creation in Instance. _lock below serializes Start and Dispose so
        /// that building the searchers and tearing them down never interleave.
        /// </summary>
        private static readonly object _lockCreate = new object();
        private static readonly object _lock = new object();
        /// <summary>
        /// volatile so that the unlocked read in Instance sees a fully constructed object once
        /// another thread has published it.
        /// </summary>
        private static volatile MetricsManager _instance;
        /// <summary>
        /// Sampling period in milliseconds (30 s), used as both the first delay and the repeat
        /// period of perfTimer.
        /// </summary>
        private const int interval = 30000;
        /// <summary>
        /// Memory report period in milliseconds (30 min) for metricsTimer, used the same way.
        /// </summary>
        private const int metricsInterval = 1800000;
        /// <summary>
        /// Longest attribute value SendCustomEvent sends; longer values are cut to this length and
        /// get "..." appended.
        /// </summary>
        private const int maxAttributeLength = 250;

        private System.Threading.Timer perfTimer;
        private System.Threading.Timer metricsTimer;

        /// <summary>
        /// Matches only this process, by its ID; read by PrintAppProcessMetrics.
        /// </summary>
        private ManagementObjectSearcher _appProcessSearcher;
        /// <summary>
        /// Matches every performance instance whose name starts with processName; read by
        /// PrintProcessAndCEFMetrics.
        /// </summary>
        private ManagementObjectSearcher _processSearcher;
        /// <summary>
        /// Lists processes whose parent is this process, taken from Win32_Process. Both process
        /// readers use it to find child processes and then query each child's counters separately.
        /// </summary>
        private ManagementObjectSearcher _cefProcessSearcher;

        /// <summary>
        /// Set at the end of Start and cleared by Dispose, both under _lock; volatile so that every
        /// thread reads the latest value.
        /// </summary>
        private volatile bool started = false;
        private readonly string processName;

        /// <summary>
        /// Logical processor count, never zero after the constructor, used to turn all-core
        /// percentages into a share of the whole machine.
        /// </summary>
        private readonly int coreCount;
        /// <summary>
        /// Stays null if Init fails; SendCustomEvent then logs a warning and drops every event.
        /// </summary>
        private MobileAnalyticsManager manager;
        private readonly uint _processId;

        /// <summary>
        /// Threads of this process that had nonzero processor time in the sample; read by
        /// PrintThreadMetrics.
        /// </summary>
        private ManagementObjectSearcher _threadSearcher;

        private ClientContextConfig clientConfig;

        /// <summary>
        /// Private, so the only way to get an object is through Instance; this is why the timer
        /// callbacks bound to _instance in Start refer to this same object.
        /// </summary>
        private MetricsManager()
        {
            Process currentProcess = Process.GetCurrentProcess();
            processName = currentProcess.ProcessName;
            _processId = (uint)currentProcess.Id;

            // Get the CPU core count
            coreCount = Environment.ProcessorCount;
            // Guard so that the divisions by coreCount in the readers always have a nonzero
            // divisor.
            if (coreCount == 0)
            {
                coreCount = 1;
            }
            // Runs the analytics setup once per object. The manager field is assigned nowhere
            // else, so a failed setup leaves manager null for the object's lifetime.
            Init();
        }

        private void Init()
        {
            MobileAnalyticsManagerConfig analyticsConfig = new MobileAnalyticsManagerConfig();
            // Lets the analytics manager deliver events over metered data connections as well.
            analyticsConfig.AllowUseDataNetwork = true;

            // The profile name serves both as the AWS application name and as the app id passed to
            // GetOrCreateInstance.
            string chimeAppProfileName = ConfigManager.AppSettings.AWSProfileName;
            string chimeAppPoolId = ConfigManager.AppSettings.AWSCognitoIdentityPoolID;

            // AWSConfigs is process-wide static state, so these settings apply to every AWS SDK
            // client in the process, not only the analytics manager. Metrics are logged as JSON
            // and responses only on error, all through log4net.
            AWSConfigs.ApplicationName = chimeAppProfileName;
            AWSConfigs.LoggingConfig.LogMetrics = true;
            AWSConfigs.LoggingConfig.LogResponses = ResponseLoggingOption.OnError;
            AWSConfigs.LoggingConfig.LogMetricsFormat = LogMetricsFormatOption.JSON;
            AWSConfigs.LoggingConfig.LogTo = LoggingOptions.Log4Net;

            // Device and app details from SystemHelper become the client context the analytics
            // manager attaches to the events it records.
            Models.ClientMetaData clientMetaData = SystemHelper.Instance.GetClientMetaData();

            clientConfig = new ClientContextConfig();
            clientConfig.Platform = clientMetaData.Platform;
            clientConfig.AppTitle = clientMetaData.AppTitle;
            clientConfig.AppVersionCode = clientMetaData.AppVersionCode;
            clientConfig.PlatformVersion = clientMetaData.PlatformVersion;
            clientConfig.Make = clientMetaData.Make;
            clientConfig.Model = clientMetaData.Model;

            analyticsConfig.ClientContextConfiguration = clientConfig;
            try
            {
                // Both region lookups and the manager creation sit inside the try. A bad region
                // name or a credential setup failure is therefore logged and leaves manager null,
                // instead of failing the constructor and with it Instance.
                RegionEndpoint cognitoRegionEndpoint = RegionEndpoint.GetBySystemName(ConfigManager.AppSettings.AWSCognitoIdentityPoolRegion);
                RegionEndpoint awsServiceRegion = RegionEndpoint.GetBySystemName(ConfigManager.AppSettings.AWSServiceRegion);
                // GetOrCreateInstance is keyed by the application id, so repeated calls with the
                // same profile name return the existing manager.
                manager = MobileAnalyticsManager.GetOrCreateInstance(chimeAppProfileName,
                        new CognitoAWSCredentials(chimeAppPoolId, cognitoRegionEndpoint),
                        awsServiceRegion,
                        analyticsConfig);
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the constructor carries on, and the object
                // works without analytics.
                LogManager.Instance.LogError(String.Format("Could not create Metrics Manager :  {0}", e.Message));
            }
        }

        /// <summary>
        /// Double-checked locking. The unlocked null test skips the lock once the object exists,
        /// and the second test inside the lock stops two threads that both saw null from building
        /// two objects. The first access runs the constructor and therefore Init.
        /// </summary>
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

        /// <summary>
        /// Builds the WMI searchers and starts both timers. A second call while started only logs
        /// and returns. After Dispose clears started, a new call builds fresh searchers and timers.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                if (this.started)
                {
                    LogManager.Instance.LogInfo("MetricsManager::Start: already started");
                    return;
                }

                // perfProcessQuery selects this process by ID. appProcessQuery uses WQL LIKE with
                // % to match every performance instance whose name begins with processName.
                // parentProcessQuery finds child processes. threadQuery keeps only this process's
                // threads that used CPU in the sample.
                string perfProcessQuery = "SELECT * FROM Win32_PerfFormattedData_PerfProc_Process WHERE IDProcess = " + _processId;
                string appProcessQuery = "SELECT * FROM Win32_PerfFormattedData_PerfProc_Process Where Name like \"" + processName + "%\"";
                string parentProcessQuery = "SELECT * FROM Win32_Process Where ParentProcessId=\"" + _processId + "\"";
                string threadQuery = "SELECT * FROM Win32_PerfFormattedData_PerfProc_Thread WHERE IDProcess = " + _processId + " AND PercentProcessorTime > 0";

                string scope = @"root\CIMV2";

                // The pairing is crosswise: _appProcessSearcher gets the single-process query and
                // _processSearcher gets the name-prefix query.
                _appProcessSearcher = new ManagementObjectSearcher(scope, perfProcessQuery);
                _processSearcher = new ManagementObjectSearcher(scope, appProcessQuery);
                _cefProcessSearcher = new ManagementObjectSearcher(scope, parentProcessQuery);
                _threadSearcher = new ManagementObjectSearcher(scope, threadQuery);

                // Start reporting timer
                perfTimer = new System.Threading.Timer(new TimerCallback(_instance.PrintMetrics), null, interval, interval);
                // Both timers wait one full period before their first tick, so the first sample
                // comes after 30 s and the first memory report after 30 min. Callbacks run on
                // thread-pool threads and target _instance, which is this object.
                metricsTimer = new System.Threading.Timer(new TimerCallback(_instance.SendHealth), null, metricsInterval, metricsInterval);

                // Only the name-prefix process query and the thread query are logged, together
                // with the sampling period.
                LogManager.Instance.LogInfo(new Object[] { "MetricsManager::Start: timer interval= ", interval, ", process query= ", appProcessQuery, "; Thread query: ", threadQuery });

                // Set last, so an exception while building the searchers or timers leaves started
                // false and a later Start tries again.
                started = true;
            }
        }

        /// <summary>
        /// Timer callback every metricsInterval. It reports this process's private memory in bytes
        /// as a single metric on a MEMORYDIAGNOSTICS event with no extra attributes. Failures are
        /// logged, and the timer keeps running.
        /// </summary>
        private void SendHealth(object stateInfo)
        {
            try
            {
                // The long byte count is stored as a double metric value, e.g. 314572800 for 300
                // MB.
                long privMemory = Process.GetCurrentProcess().PrivateMemorySize64;

                List<KeyValuePair<string, double>> m = new List<KeyValuePair<string, double>>();
                m.Add(new KeyValuePair<string, double>(MetricKeys.PrivateMemorySize, privMemory));

                _instance.SendCustomEvent(MetricsManagerEventType.MEMORYDIAGNOSTICS, null, m);

            }
            catch (Exception e)
            {
                LogManager.Instance.LogError(String.Format("Could not send health from metrics manager ex: {0}", e.Message));
            }
        }
        
        /// <summary>
        /// Timer callback every interval. The two process readers catch their own exceptions, so an
        /// exception that reaches this catch comes from PrintThreadMetrics or from logging inside
        /// those catches. It then disposes the whole object: both timers stop and the analytics
        /// manager is released, and sampling stays stopped until Start runs again.
        /// </summary>
        private void PrintMetrics(object stateInfo)
        {
            try
            {
                PrintProcessAndCEFMetrics();
                PrintAppProcessMetrics();
                PrintThreadMetrics();
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogInfo("MetricsManager: PrintMetrics, exception= ", ex.Message);
                Dispose();
            }
        }

        /// <summary>
        /// Sums the scaled CPU of the child processes and of every process whose name starts with
        /// processName. It passes each child's figures to
        /// JSInjectionHelper.EvaluateOnProcessStatisticsUpdateScript and raises high-CPU and
        /// core-usage events from the total.
        /// </summary>
        private void PrintProcessAndCEFMetrics()
        {
            double totalCPUusage = 0;
            try
            {
                // Get the CEF processes
                var cefProcesses = _cefProcessSearcher.Get().Cast<ManagementObject>().Select(mo => new ProcessCounter
                {
                    Name = (string)mo["Name"],
                    ProcessID = (UInt32)mo["ProcessId"],
                }).ToArray();

                // Check visibility of the roster window
                bool isChimeClientVisible = WindowManager.Instance.ActiveWindows.ContainsKey(typeof(RosterViewModel));

                // cefProcesses holds only Name and ProcessID. An empty list skips the child loop,
                // and the total then comes from the name-matched processes alone.
                LogManager.Instance.LogInfo("MetricsManager::PrintProcessMetrics: The length of the CEF processes list ", cefProcesses.Length);

                // Print metrics
                foreach (ProcessCounter cefProcess in cefProcesses)
                {
                    // Win32_Process gives only the child IDs, so each child needs its own
                    // performance query to read processor time, thread count and private bytes.
                    // Each child's searcher is disposed after use.
                    string currentCEFQeury = "SELECT * FROM Win32_PerfFormattedData_PerfProc_Process WHERE IDProcess=\"" + cefProcess.ProcessID + "\"";

                    // Query for CPU usage
                    using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", currentCEFQeury))
                    {
                        // Performance data is keyed by IDProcess, while the Win32_Process results
                        // above use ProcessId. A child that exits between the two queries yields
                        // an empty result and adds nothing to the total.
                        var CEFProcessUsages = searcher.Get().Cast<ManagementObject>().Select(cefProcessObject => new ProcessCounter
                        {
                            Name = (string)cefProcessObject["Name"],
                            ProcessID = (UInt32)cefProcessObject["IDProcess"],
                            Usage = ((UInt64)cefProcessObject["PercentProcessorTime"]),
                            ThreadCount = (UInt32)cefProcessObject["ThreadCount"],
                            PrivateBytes = (UInt64)cefProcessObject["PrivateBytes"]
                        }).ToArray();

                        foreach (ProcessCounter counter in CEFProcessUsages)
                        {
                            double cpuUsageValue;
                            // The unsigned counter is converted to double through its text form.
                            if (Double.TryParse(counter.Usage.ToString(), out cpuUsageValue))
                            {
                                LogManager.Instance.LogInfo(new Object[] { "MetricsManager::PrintProcessMetrics: The CEF process ID ", counter.ProcessID, " has a PercentProcessorTime value of ", counter.Usage });

                                // Scales the all-core figure to a share of the whole machine. For
                                // example, 150 on 4 cores gives 37.5, which Math.Round turns into
                                // 38 because halves round to the even neighbour.
                                Double CPUpercentage = Math.Round(cpuUsageValue / coreCount);
                                LogManager.Instance.LogInfo(new Object[] { "MetricsManager::PrintProcessMetrics: ", counter.ProcessID, " - ", counter.Name, " - ", counter.ThreadCount, " active threads - ", CPUpercentage, "% CPU, ", counter.PrivateBytes, "privateBytes" });
                                JSInjectionHelper.EvaluateOnProcessStatisticsUpdateScript(counter.Name, counter.ProcessID, CPUpercentage, counter.PrivateBytes, isChimeClientVisible);
                                // Children and name-matched processes add into one total; no
                                // separate child total is kept.
                                totalCPUusage += CPUpercentage;
                            }
                        }
                    }
                }

                // Get the app processes
                var processes = _processSearcher.Get().Cast<ManagementObject>().Select(mo => new ProcessCounter
                {
                    Name = (string)mo["Name"],
                    ProcessID = (UInt32)mo["IDProcess"],
                    Usage = (UInt64)mo["PercentProcessorTime"],
                    ThreadCount = (UInt32)mo["ThreadCount"],
                    PrivateBytes = (UInt64)mo["PrivateBytes"],
                }).ToArray();

                LogManager.Instance.LogInfo("MetricsManager::PrintProcessMetrics: The length of the Chime processes list ", processes.Length);

                // Print metrics
                foreach (ProcessCounter pCounter in processes)
                {
                    double cpuUsageValue;
                    if (Double.TryParse(pCounter.Usage.ToString(), out cpuUsageValue))
                    {
                        LogManager.Instance.LogInfo(new Object[] { "MetricsManager::PrintProcessMetrics: The Chime process ID ", pCounter.ProcessID, " has a PercentProcessorTime value of ", pCounter.Usage });

                        // Same scaling as for the children: 90 on 2 cores gives 45.
                        Double CPUpercentage = Math.Round(cpuUsageValue / coreCount);
                        LogManager.Instance.LogInfo(new Object[] { "MetricsManager::PrintProcessMetrics: ", pCounter.ProcessID, " - ", pCounter.Name, " - ", pCounter.ThreadCount, " active threads - ", CPUpercentage, "% CPU" });
                        totalCPUusage += CPUpercentage;
                    }
                }

                // The thresholds apply to the summed total. Above 40 while a RosterViewModel
                // window is active raises HighCPUOnCall; above 10 without one raises
                // HighCPUNotOnCall. For example, a total of 25 raises nothing while the window is
                // active but raises HighCPUNotOnCall when it is not.
                if (isChimeClientVisible && totalCPUusage > 40)//this is a single core cpu percentage
                {
                    List<KeyValuePair<string, double>> metrics = new List<KeyValuePair<string, double>>();
                    List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();

                    attributes.Add(new KeyValuePair<string, string>(MetricAttributes.TotalCPUCores, coreCount.ToString()));
                    
                    RosterViewModel rosterVM = WindowManager.Instance.GetRosterViewModel();

                    // The metric key is the event type's own name, and its value is the summed
                    // percentage.
                    metrics.Add(new KeyValuePair<string, double>(MetricsManagerEventType.HighCPUOnCall.ToString(), totalCPUusage));
                    Meeting currentMeeting = rosterVM.CurrentMeeting;
                    // With a current meeting that has an Id, the event also carries meeting_id;
                    // otherwise it goes out with only the core count attribute.
                    if(currentMeeting != null && currentMeeting.Id != null)
                    {
                        attributes.Add(new KeyValuePair<string, string>(MetricAttributes.MeetingId, currentMeeting.Id));
                        _instance.SendCustomEvent(MetricsManagerEventType.HighCPUOnCall, attributes, metrics); // event for logging purposes
                    }
                    else
                    {
                        _instance.SendCustomEvent(MetricsManagerEventType.HighCPUOnCall, attributes, metrics); // event for logging purposes
                    }
                    
                }

                else if(!(isChimeClientVisible) && totalCPUusage > 10)
                {
                    // No caller attributes here, so the event carries only the global attributes
                    // SendCustomEvent adds.
                    List<KeyValuePair<string, double>> metrics = new List<KeyValuePair<string, double>>();

                    metrics.Add(new KeyValuePair<string, double>(MetricsManagerEventType.HighCPUNotOnCall.ToString(), totalCPUusage));
                    _instance.SendCustomEvent(MetricsManagerEventType.HighCPUNotOnCall, null, metrics); // event for logging purposes
                }

                // Send a log message
                LogManager.Instance.LogInfo("MetricsManager::PrintProcessMetrics: The total chime CPU percentage is ", totalCPUusage, " %");

                // Send a metric event
                if (isChimeClientVisible)
                {
                    // Converts the percentage back to cores: a total of 38 on 4 cores gives 1.52,
                    // rounded to two decimals. This event is sent on every sample while a
                    // RosterViewModel window is active, whatever the thresholds above decided.
                    double cpuCoresUsedByApp = Math.Round(((totalCPUusage * coreCount) / 100), 2);
                    List<KeyValuePair<string, double>> metrics = new List<KeyValuePair<string, double>>();
                    List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
                    metrics.Add(new KeyValuePair<string, double>(MetricKeys.CPUCoresUsed, cpuCoresUsedByApp));
                    // Attributes are string-valued, so the percentage and core count travel as
                    // text; the numeric core figure goes in the metric.
                    attributes.Add(new KeyValuePair<string, string>(MetricAttributes.ChimeCPU, totalCPUusage.ToString()));
                    attributes.Add(new KeyValuePair<string, string>(MetricAttributes.TotalCPUCores, coreCount.ToString()));
                    _instance.SendCustomEvent(MetricsManagerEventType.CPUCoresUsedByApp, attributes, metrics);
                }
            }
            catch (Exception ex)
            {
                // A WMI, cast or event failure ends only this sample; the timer calls again at the
                // next interval.
                LogManager.Instance.LogError("MetricsManager: PrintProcessAndCEFMetrics, exception= ", ex.Message);
            }
            finally
            {
                totalCPUusage = 0;
            }
        }

        /// <summary>
        /// Follows the same steps as PrintProcessAndCEFMetrics, but next to the children it counts
        /// only this process, by ID. It also logs the raw PercentProcessorTime and uses the V2
        /// types for the on-call and core-usage events. HighCPUNotOnCall keeps the same type.
        /// </summary>
        private void PrintAppProcessMetrics()
        {
            double totalCPUusage = 0;
            try
            {
                // Get the CEF processes
                var cefProcesses = _cefProcessSearcher.Get().Cast<ManagementObject>().Select(mo => new ProcessCounter
                {
                    Name = (string)mo["Name"],
                    ProcessID = (UInt32)mo["ProcessId"],
                }).ToArray();

                // Check visibility of the roster window
                bool isChimeClientVisible = WindowManager.Instance.ActiveWindows.ContainsKey(typeof(RosterViewModel));

                LogManager.Instance.LogInfo("MetricsManager::PrintAppProcessMetrics: The length of the CEF processes list ", cefProcesses.Length);

                // Print metrics
                foreach (ProcessCounter cefProcess in cefProcesses)
                {
                    string currentCEFQeury = "SELECT * FROM Win32_PerfFormattedData_PerfProc_Process WHERE IDProcess=\"" + cefProcess.ProcessID + "\"";

                    // Query for CPU usage
                    using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", currentCEFQeury))
                    {
                        var CEFProcessUsages = searcher.Get().Cast<ManagementObject>().Select(cefProcessObject => new ProcessCounter
                        {
                            Name = (string)cefProcessObject["Name"],
                            ProcessID = (UInt32)cefProcessObject["IDProcess"],
                            Usage = ((UInt64)cefProcessObject["PercentProcessorTime"]),
                            ThreadCount = (UInt32)cefProcessObject["ThreadCount"],
                            PrivateBytes = (UInt64)cefProcessObject["PrivateBytes"]
                        }).ToArray();

                        foreach (ProcessCounter counter in CEFProcessUsages)
                        {
                            double cpuUsageValue;
                            if (Double.TryParse(counter.Usage.ToString(), out cpuUsageValue))
                            {
                                // For example, a child at 60 on 8 cores gives 7.5, rounded to 8.
                                Double CPUpercentage = Math.Round(cpuUsageValue / coreCount);
                                LogManager.Instance.LogInfo(new Object[] { "MetricsManager::PrintAppProcessMetrics: ", counter.ProcessID, " - ", counter.Name, " - ", counter.ThreadCount, " active threads - ", CPUpercentage, "% CPU, ", counter.PrivateBytes, "privateBytes ", counter.Usage, " PercentProcessorTime" });
                                JSInjectionHelper.EvaluateOnProcessStatisticsUpdateScript(counter.Name, counter.ProcessID, CPUpercentage, counter.PrivateBytes, isChimeClientVisible);
                                totalCPUusage += CPUpercentage;
                            }
                        }
                    }
                }

                // Get the app processes
                var processes = _appProcessSearcher.Get().Cast<ManagementObject>().Select(mo => new ProcessCounter
                {
                    Name = (string)mo["Name"],
                    ProcessID = (UInt32)mo["IDProcess"],
                    Usage = (UInt64)mo["PercentProcessorTime"],
                    ThreadCount = (UInt32)mo["ThreadCount"],
                    PrivateBytes = (UInt64)mo["PrivateBytes"],
                }).ToArray();

                // _appProcessSearcher matches by ID, so this list holds one entry, or none if WMI
                // has no sample for this process.
                LogManager.Instance.LogInfo("MetricsManager::PrintAppProcessMetrics: The length of the app processes list is ", processes.Length);

                // Print metrics
                foreach (ProcessCounter pCounter in processes)
                {
                    double cpuUsageValue;
                    if (Double.TryParse(pCounter.Usage.ToString(), out cpuUsageValue))
                    {
                        Double CPUpercentage = Math.Round(cpuUsageValue / coreCount);
                        LogManager.Instance.LogInfo(new Object[] { "MetricsManager::PrintAppProcessMetrics: ", pCounter.ProcessID, " - ", pCounter.Name, " - ", pCounter.ThreadCount, " active threads - ", CPUpercentage, "% CPU ", pCounter.Usage, " PercentProcessorTime" });
                        totalCPUusage += CPUpercentage;
                    }
                }

                if (isChimeClientVisible && totalCPUusage > 40)//this is a single core cpu percentage
                {
                    List<KeyValuePair<string, double>> metrics = new List<KeyValuePair<string, double>>();
                    List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();

                    attributes.Add(new KeyValuePair<string, string>(MetricAttributes.TotalCPUCores, coreCount.ToString()));

                    RosterViewModel rosterVM = WindowManager.Instance.GetRosterViewModel();

                    // The metric key stays HighCPUOnCall while the event type is HighCPUOnCallV2.
                    metrics.Add(new KeyValuePair<string, double>(MetricsManagerEventType.HighCPUOnCall.ToString(), totalCPUusage));
                    Meeting currentMeeting = rosterVM.CurrentMeeting;
                    if (currentMeeting != null && currentMeeting.Id != null)
                    {
                        attributes.Add(new KeyValuePair<string, string>(MetricAttributes.MeetingId, currentMeeting.Id));
                        _instance.SendCustomEvent(MetricsManagerEventType.HighCPUOnCallV2, attributes, metrics); // event for logging purposes
                    }
                    else
                    {
                        _instance.SendCustomEvent(MetricsManagerEventType.HighCPUOnCallV2, attributes, metrics); // event for logging purposes
                    }

                }

                else if (!(isChimeClientVisible) && totalCPUusage > 10)
                {
                    List<KeyValuePair<string, double>> metrics = new List<KeyValuePair<string, double>>();
                    metrics.Add(new KeyValuePair<string, double>(MetricsManagerEventType.HighCPUNotOnCall.ToString(), totalCPUusage));
                    _instance.SendCustomEvent(MetricsManagerEventType.HighCPUNotOnCall, null, metrics); // event for logging purposes
                }

                // Send a log message
                LogManager.Instance.LogInfo("MetricsManager::PrintAppProcessMetrics: The total app CPU percentage is ", totalCPUusage, " %");

                // Send a metric event
                if (isChimeClientVisible)
                {
                    // Same conversion as the other reader, sent as CPUCoresUsedByAppV2. Both
                    // readers run on each tick, so an active roster window produces both
                    // core-usage events every 30 seconds.
                    double cpuCoresUsedByApp = Math.Round(((totalCPUusage * coreCount) / 100), 2);
                    List<KeyValuePair<string, double>> metrics = new List<KeyValuePair<string, double>>();
                    List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
                    metrics.Add(new KeyValuePair<string, double>(MetricKeys.CPUCoresUsed, cpuCoresUsedByApp));
                    attributes.Add(new KeyValuePair<string, string>(MetricAttributes.ChimeCPU, totalCPUusage.ToString()));
                    attributes.Add(new KeyValuePair<string, string>(MetricAttributes.TotalCPUCores, coreCount.ToString()));
                    _instance.SendCustomEvent(MetricsManagerEventType.CPUCoresUsedByAppV2, attributes, metrics);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError("MetricsManager:PrintAppProcessMetrics, exception= ", ex.Message);
            }
            finally
            {
                totalCPUusage = 0;
            }
        }

        /// <summary>
        /// Logs each thread of this process that had nonzero processor time in the sample. It has
        /// no catch of its own, so a failure here reaches PrintMetrics and disposes the object.
        /// </summary>
        private void PrintThreadMetrics()
        {
            // Get the threads
            var threads = _threadSearcher.Get().Cast<ManagementObject>().Select(thread => new ThreadCounter
            {
                ProcessID = (UInt32)thread["IDProcess"],
                ThreadID = (UInt32)thread["IDThread"],
                Description = (string)thread["Description"],
                State = (System.Diagnostics.ThreadState)(UInt32)thread["ThreadState"],
                ContextSwitchRate = (UInt32)thread["ContextSwitchesPerSec"],
                CPU = (UInt64)thread["PercentProcessorTime"],
            });

            // Nothing is logged when no thread used CPU in the sample.
            int threadCount = threads.Count();
            if (threadCount > 0)
            {
                LogManager.Instance.LogInfo("MetricsManager::PrintThreadMetrics: ", threadCount, " threads are using the CPU:");

                // Print metrics
                foreach (ThreadCounter tCounter in threads)
                {
                    LogManager.Instance.LogInfo(new Object[] { "MetricsManager::PrintThreadMetrics: Thread ID: ", tCounter.ThreadID, " - Process ID: ", tCounter.ProcessID, " - Description: ", tCounter.Description, " - State: ", tCounter.State, " - Context switch (per sec): ", tCounter.ContextSwitchRate, " - CPU (in %): ", tCounter.CPU });
                }
            }
        }

        /// <summary>
        /// The event name is the enum member's name, e.g. MEMORYDIAGNOSTICS.
        /// </summary>
        public void SendCustomEvent(MetricsManagerEventType eventType, List<KeyValuePair<string, string>> attributes = null, List<KeyValuePair<string, double>> metrics = null)
        {
            SendCustomEvent(eventType.ToString(), attributes, metrics);
        }

        /// <summary>
        /// A null eventType is ignored without logging. Global attributes come first: the profile
        /// id and a lowercase "true"/"false" anonymous flag when a profile exists, and the device
        /// id when a device exists. The app version is always added, and the app mode only once
        /// hybrid mode has been set. Caller attributes and metrics follow with trimmed keys, and
        /// the event is recorded.
        /// </summary>
        public void SendCustomEvent(string eventType, List<KeyValuePair<string, string>> attributes = null, List<KeyValuePair<string, double>> metrics = null)
        {
            if (eventType == null)
            {
                return;
            }

            if (manager != null)
            {
                // Leading and trailing spaces are trimmed from the name, e.g. " Foo " becomes
                // "Foo".
                CustomEvent customEvent = new CustomEvent(eventType.Trim());

                Models.Profile profile = UserManager.Instance.GetUser();
                if (profile != null)
                {
                    customEvent.AddGlobalAttribute(MetricGlobalAttributes.ProfileIDLabel, profile.Id);
                    customEvent.AddGlobalAttribute(MetricGlobalAttributes.AnonymousLabel, UserManager.Instance.IsAnonymous.ToString().ToLower());
                }

                Models.WindowsDevice device = UserManager.Instance.GetDevice();
                if (device != null)
                {
                    customEvent.AddGlobalAttribute(MetricGlobalAttributes.DeviceIDLabel, device.DeviceId);
                }

                customEvent.AddGlobalAttribute(MetricGlobalAttributes.AppIDLabel, SystemHelper.AppVersion);

                if (UserManager.Instance.IsHybridModeSet)
                {
                    // The AppMode value is Hybrid when IsHybridMode is true, otherwise Native.
                    customEvent.AddGlobalAttribute(MetricGlobalAttributes.AppModeLabel, UserManager.Instance.IsHybridMode ? MetricGlobalAttributes.HybridModeLabel : MetricGlobalAttributes.NativeModeLabel);
                }

                if (attributes != null && attributes.Count > 0)
                {
                    string value;
                    foreach (KeyValuePair<string, string> attribute in attributes)
                    {
                        value = attribute.Value;
                        // A null value is sent as empty. A 300-character value is cut to its first
                        // 250 characters plus "...", 253 characters in all.
                        if (value == null)
                        {
                            value = string.Empty;
                        }
                        else if (value.Length > maxAttributeLength)
                        {
                            value = string.Format("{0}...", value.Substring(0, maxAttributeLength));
                        }

                        // Keys are trimmed but not shortened.
                        customEvent.AddAttribute(attribute.Key.Trim(), value);
                    }
                }

                if (metrics != null && metrics.Count > 0)
                {
                    foreach (KeyValuePair<string, double> metric in metrics)
                    {
                        customEvent.AddMetric(metric.Key.Trim(), metric.Value);
                    }
                }
                
                LogManager.Instance.LogInfo("MetricsManager::SendCustomEvent type: ", eventType);
                // RecordEvent hands the event to the analytics manager, which takes care of
                // delivery; this method does not wait for it.
                manager.RecordEvent(customEvent);
            }
            else
            {
                LogManager.Instance.LogWarning("Tried to send a custom event to metrics while manager is null");
            }
        }

        /// <summary>
        /// Takes _lock so it cannot run in the middle of Start. Each member is null-checked because
        /// Dispose can be called before Start has created the searchers and timers.
        /// </summary>
        public void Dispose()
        {
            lock(_lock)
            {
                if (perfTimer != null)
                {
                    perfTimer.Dispose();
                }
                if (_appProcessSearcher != null)
                {
                    _appProcessSearcher.Dispose();
                }
                if(_processSearcher != null)
                {
                    _processSearcher.Dispose();
                }
                if (_cefProcessSearcher != null)
                {
                    _cefProcessSearcher.Dispose();
                }
                if (_threadSearcher != null)
                {
                    _threadSearcher.Dispose();
                }
                if(metricsTimer != null)
                {
                    metricsTimer.Dispose();
                }

                // Clearing started lets a later Start build new searchers and timers.
                started = false;

                if(manager != null)
                {
                    manager.Dispose();
                }

                LogManager.Instance.LogInfo("MetricsManager: disposed");
            }
            
        }
    }

    /// <summary>
    /// Attribute names used by MetricsManager events.
    /// </summary>
    public class MetricAttributes
    {
        /// <summary>
        /// Each value is the literal attribute name placed on events, so changing a string changes
        /// the name the receiver sees.
        /// </summary>
        public const string DotNetVersion = "DotNetVersion";
        public const string DotNetVersionRelease = "DotNetRelease";
        public const string CrashException = "exception";
        public const string CrashMessage = "message";
        public const string TotalCrashCount = "totalcrashcount";
        public const string UploadedCrashCount = "uploadedcrashcount";
        public const string SessionUUID = "SessionUUID";
        public const string DisconnectReason = "Reason";
        public const string RESTRequestID = "rest_request_id";
        public const string RESTEndpoint = "rest_endpoint";
        public const string RESTPath = "rest_path";
        public const string RESTResponseCode = "rest_response_code";
        public const string RESTMethod = "rest_method";
        public const string DeviceIndicia = "DeviceIndicia";
        public const string DeviceComputerSystem = "DeviceComputerSystem";
        public const string PluginInstalled = "PluginInstalled";
        public const string PluginVersion = "PluginVersion";
        public const string PluginIsLoaded = "PluginIsLoaded";
        public const string PluginInstallRequireAdmin = "PluginInstallRequireAdmin";
        public const string PluginInstallIsAdmin = "PluginInstallIsAdmin";
        public const string PluginAttemptInstall = "PluginAttemptInstall";
        public const string HockeyFileName = "HockeyFileName";
        public const string Reason = "reason";
        public const string ErrorDescription = "error_description";
        public const string MeetingId = "meeting_id";
        public const string NavigationID = "NavigationID";
        public const string TimeFromBeginLoadToLoad = "TimeFromBeginLoadToLoad";
        public const string TimeFromBeginLoadToShowHomeView = "TimeFromBeginLoadToShowHomeView";
        public const string TimeFromDidLoadToShowHomeView = "TimeFromDidLoadToShowHomeView";
        public const string TimeFromBeginLoadToFail = "TimeFromBeginLoadToFail";
        public const string FailErrorDescription = "FailErrorDescription";
        public const string AppcastVersion = "appcast_version";
        public const string ExceptionAtURLClick = "ExceptionAtURLClick";
        /// <summary>
        /// chime_cpu and total_cpu_cores are attached by the high-CPU and core-usage events in
        /// MetricsManager.
        /// </summary>
        public const string ChimeCPU = "chime_cpu";
        public const string TotalCPUCores = "total_cpu_cores";
    }


    public class MetricGlobalAttributes
    {
        /// <summary>
        /// SendCustomEvent adds these names to events as global attributes. HybridModeLabel and
        /// NativeModeLabel are values of AppMode, not names.
        /// </summary>
        public const string ProfileIDLabel = "profile_id";
        public const string DeviceIDLabel = "device_id";
        public const string AppIDLabel = "chime_version";
        public const string AppModeLabel = "AppMode";
        public const string HybridModeLabel = "Hybrid";
        public const string NativeModeLabel = "Native";
        public const string AnonymousLabel = "anonymous";
    }
    /// <summary>
    /// Metric key names used by MetricsManager events.
    /// </summary>
    public class MetricKeys
    {
        /// <summary>
        /// Metric names for numeric event values. In this file only PrivateMemorySize and
        /// CPUCoresUsed are read; the high-CPU events name their metric from the event type
        /// instead.
        /// </summary>
        public const string NumOfRetries = "NumRetries";
        public const string NumOfHandshakeAttempts = "NumHandshakeError";
        public const string NumOfSocketConnectAttempts = "NumWebSocketUpgradeError";
        public const string NumOfEndpointRetrievalAttempts = "NumGetPushEndPointFailure";
        public const string DisconnectedTime = "DisconnectedTime";
        public const string PrivateMemorySize = "PrivateMemorySize64";
        public const string HighCPUOnCall = "HighCPUOnCall";
        public const string HighCPUNotOnCall = "HighCPUNotOnCall";
        public const string CPUCoresUsed = "cpu_cores_used";
        public const string RESTLatency = "rest_latency";
        public const string ShutdownLatency = "shutdown_latency";
    }

}
