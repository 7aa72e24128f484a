/*
 * Gathers machine facts and watches system state for the rest of the client through one lazily
 * created instance that tests can swap with SetMock. Init starts a polling timer that compares the
 * time since the last user input with a configured threshold and sends SystemIdleEvent only when
 * the idle state flips. Init also subscribes to session-lock, network, power, time and display
 * events, which become EventManager messages or log lines; Release removes the same handlers, so
 * the two calls belong together. Other methods read WMI, the registry and the process token to
 * build a hashed device token, client metadata, hardware reports and installation checks. One
 * method drives the add-in install flow through dialogs and a launch on a background thread.
 */
using AppLimit.NetSparkle;
using RenveDex.Controls;
using RenveDex.Events;
using RenveDex.Managers;
using RenveDex.ViewModels;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Net.NetworkInformation;
using RenveDex.Models;
using System.Security;
using System.Text;
using System.Windows.Media;
using System.Windows.Shell;
using System.Threading;
using RenveDex.Properties;
using Application = System.Windows.Application;
using EventManager = RenveDex.Managers.EventManager;

namespace RenveDex.Helpers
{
    /// <summary>
    /// Provides method to retrieve/monitor system information
    /// </summary>
    public class SystemHelper : ISystemHelper
    {
        #region interop
        /// <summary>
        /// Sequential layout with two 4-byte unsigned fields matches the native structure that
        /// GetLastInputInfo fills. cbSize holds the structure's own size and dwTime receives the
        /// tick count of the last input.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 cbSize;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwTime;

            public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
        }

        /// <summary>
        /// Imported from user32 and called only by GetSystemIdleMS. A false return there leaves the
        /// reported idle time at zero.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        #endregion

        /// <summary>
        /// Last idle state this instance broadcast. IdleTimer_Elapsed flips it only together with
        /// sending a SystemIdleEvent, so events go out on transitions and not on every tick.
        /// HandleNetworkAvailabilityChangedEvent also reads it.
        /// </summary>
        private bool isIdle;
        /// <summary>
        /// Backing store for Instance. SetMock overwrites it, and ResetMock clears it so that the
        /// next Instance access builds a new SystemHelper.
        /// </summary>
        private static ISystemHelper _instance;
        /// <summary>
        /// Delegates are kept in fields so that Release can unsubscribe the exact instances Init
        /// added. A null field means Init never ran, and Release then skips that unsubscribe.
        /// </summary>
        private Microsoft.Win32.SessionSwitchEventHandler handler;
        private System.Net.NetworkInformation.NetworkAvailabilityChangedEventHandler netAvailHandler;
        private System.Net.NetworkInformation.NetworkAddressChangedEventHandler networkChangedHandler;
        /// <summary>
        /// Uninstall path that GetDisplayVersionFromUninstall opens under the current-user hive.
        /// </summary>
        private const string UNINSTALL_KEY = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Compared with == against each uninstall entry's DisplayName, so the match is exact and
        /// case-sensitive.
        /// </summary>
        private const string APP_ADDIN_NAME = "Amazon Chime for Outlook";
        /// <summary>
        /// Process name InstallOutlookPlugin polls for. The install does not go on while any
        /// process with this name is running.
        /// </summary>
        private const string OUTLOOK = "OUTLOOK";
        /// <summary>
        /// Spelling dictionaries key. Its value named by DICTIONARY_KEY_GLOBAL holds a multi-string
        /// list of dictionary file paths, which CleanupSpellCheckDictionaries prunes.
        /// </summary>
        private const string DICTIONARY_KEY = @"SOFTWARE\Microsoft\Spelling\Dictionaries";
        private const string DICTIONARY_KEY_GLOBAL = "_GLOBAL_";

        /// <summary>
        /// Flags OR-ed together for SetThreadExecutionState. With ES_CONTINUOUS, the requested
        /// state lasts until the next call on the same thread instead of only resetting the idle
        /// timers once.
        /// </summary>
        public const UInt32 ES_SYSTEM_REQUIRED = 0x00000001;
        public const UInt32 ES_DISPLAY_REQUIRED = 0x00000002;
        public const UInt32 ES_CONTINUOUS = 0x80000000;

        /// <summary>
        /// SystemParametersInfo codes. Only SPI_SETSCREENSAVEACTIVE and SPI_SETMENUDROPALIGNMENT
        /// are passed in this class. SPIF_SENDWININICHANGE makes the call broadcast the setting
        /// change to top-level windows.
        /// </summary>
        public const UInt32 SPI_GETSCREENSAVEACTIVE = 16;
        public const UInt32 SPI_SETSCREENSAVEACTIVE = 17;
        public const UInt32 SPIF_SENDCHANGE = 0x2;
        public const UInt32 SPIF_SENDWININICHANGE = 0x2;

        public const UInt32 SPI_SETMENUDROPALIGNMENT = 0x001C;

        /// <summary>
        /// Native error code the shell launch reports when the user declines the elevation prompt.
        /// InstallOutlookPlugin logs it apart from other launch failures.
        /// </summary>
        public const int UAC_CANCELLED_ERROR = 1223;

        /// <summary>
        /// Both paths are appended to the SystemDrive variable; for example, "C:" plus the first
        /// gives a full path on drive C. If either file exists, the add-in install takes the
        /// elevated helper route for admin users.
        /// </summary>
        private const string VSTOCONFIGFILEPATH = @"\Program Files\Common Files\Microsoft Shared\VSTO\10.0\VSTOInstaller.exe.config";
        private const string VSTOCONFIGFILEPATHX86 = @"\Program Files (x86)\Common Files\Microsoft Shared\VSTO\10.0\VSTOInstaller.exe.config";

        /// <summary>
        /// Bit flags. GetClientPushCapabilities returns 2 on its own, and GetClientCapabilities ORs
        /// 2, 4 and 8 into 14.
        /// </summary>
        private const int ClientPushCapabilityPushDeliveryReceipts = 2;
        private const int ClientCapabilityPushDeliveryReceipts = 2;
        private const int ClientCapabilityPresencePush = 4;
        private const int ClientCapabilityWebinar = 8;

        /// <summary>
        /// Text labels that GetHardwareAccelTier picks for render tiers 0, 1 and 2.
        /// </summary>
        private const string NoAccel = "No Hardware Acceleration";
        private const string PartAccel = "Partial Hardware Acceleration. DirectX version between 7 and 9";
        private const string FullAccel = "Full Hardware Acceleration. DirectX version greater than 9";

        /// <summary>
        /// clientConfigJson is defined as
        /// <value> {{"appVersion":"{0}","buildVersion":"{1}","appTitle:":"{2}","platform":"{3}","platformVersion":"{4}","make":"{5}","model":"{6}"}}</value>
        /// </summary>
        const string clientConfigJson = "{{\"appVersion\":\"{0}\",\"buildVersion\":\"{1}\",\"appTitle:\":\"{2}\",\"platform\":\"{3}\",\"platformVersion\":\"{4}\",\"make\":\"{5}\",\"model\":\"{6}\"}}";
        /// <summary>
        /// Fixed platform and title values that the constructor copies into ClientMetaData.
        /// </summary>
        const string platform = "Windows";
        const string title = "Amazon Chime";
        /// <summary>
        /// Built once in the constructor and never changed afterwards. GetClientMetaData returns it
        /// as-is and GetClientConfigJson formats it.
        /// </summary>
        readonly ClientMetaData clientMetaData;

        //Operating System Version = Windows 10
        const int Windows10MajorVersion = 10;

        /// <summary>
        /// Separate per-key report caches for the short and the full hardware texts. An entry is
        /// added only after a WMI query enumerates without throwing, so a key that failed is
        /// queried again on the next call.
        /// </summary>
        private readonly Dictionary<HardwareKeyEnum, StringBuilder> _hardwareShortInfo = new Dictionary<HardwareKeyEnum, StringBuilder>();
        private readonly Dictionary<HardwareKeyEnum, StringBuilder> _hardwareInfo = new Dictionary<HardwareKeyEnum, StringBuilder>();
        /// <summary>
        /// Computed once per instance: the product name, then major.minor.build of the executing
        /// assembly, then the OS description and the runtime's major.minor in parentheses. The
        /// assembly's revision number is left out.
        /// </summary>
        private readonly string userAgent = string.Format("{0}/{1}.{2}.{3} ({4} .Net {5}.{6})", "Amazon Chime",
            Assembly.GetExecutingAssembly().GetName().Version.Major, Assembly.GetExecutingAssembly().GetName().Version.Minor, Assembly.GetExecutingAssembly().GetName().Version.Build,
             Environment.OSVersion, Environment.Version.Major, Environment.Version.Minor);

        // milliseconds
        readonly int TIMER_INTERVAL = ConfigManager.AppSettings.IdleCheckInterval;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so IdleTimer_Elapsed runs
        /// off the UI thread. Init sets the interval before starting the timer.
        /// </summary>
        System.Timers.Timer idleTimer = new System.Timers.Timer();

        /// <summary>
        /// Private, so construction goes through Instance. Reads make and model from WMI
        /// Win32_ComputerSystem, and when several objects come back the last one wins. A failure is
        /// logged and leaves both values empty instead of aborting construction.
        /// </summary>
        private SystemHelper()
        {
            var os = System.Environment.OSVersion;
            string make = string.Empty;
            string model = string.Empty;
            var type = HardwareKeyEnum.Win32_ComputerSystem;
            try
            {
                var searcher = new ManagementObjectSearcher("select * from " + type);
                foreach (var item in searcher.Get())
                {
                    make = item["Manufacturer"].ToString();
                    model = item["Model"].ToString();
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError(string.Format("Failed to get the hardware information from {0} \n Error: {1}", type, ex.Message));
            }
            clientMetaData = new ClientMetaData
            {
                Platform = platform,
                AppTitle = title,
                AppVersionName = AppVersion,
                AppVersionCode = AppVersion,
                PlatformVersion = string.Format("{0}.{1}.{2}.{3}", os.Version.Major, os.Version.Minor, os.Version.Build, os.Version.Revision),
                Make = make,
                Model = model,
            };
        }
        /// <summary>
        /// Creates the real instance on the first access when no mock is set, then returns the same
        /// object on every later call.
        /// </summary>
        public static ISystemHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SystemHelper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// True only when the OS reports major version 10; any other major version, higher or
        /// lower, gives false.
        /// </summary>
        public bool IsWindows10
        {
            get
            {
                return Environment.OSVersion.Version.Major == Windows10MajorVersion;
            }
        }

        public ClientMetaData GetClientMetaData()
        {
            return clientMetaData;
        }

        /// <summary>
        /// Fills the seven placeholders of clientConfigJson in order from clientMetaData. The
        /// doubled braces in the template are string.Format escapes that become the object's
        /// literal opening and closing braces.
        /// </summary>
        public string GetClientConfigJson()
        {
            return string.Format(clientConfigJson, clientMetaData.AppVersionName, clientMetaData.AppVersionCode, clientMetaData.AppTitle, clientMetaData.Platform, clientMetaData.PlatformVersion, clientMetaData.Make, clientMetaData.Model);
        }

        /// <summary>
        /// Test hook. Every caller that goes through Instance sees the mock, including
        /// IdleTimer_Elapsed, which reads idle time through Instance.
        /// </summary>
        public static void SetMock(ISystemHelper mock)
        {
            _instance = mock;
        }
        /// <summary>
        /// Static caches such as the device token and AppVersion survive this call, because only
        /// the instance reference is cleared.
        /// </summary>
        public static void ResetMock()
        {
            _instance = null;
        }

        /// <summary>
        /// Must run before any of the monitors work, and must be paired with Release, which removes
        /// these subscriptions. Each call adds another Elapsed subscription and another set of
        /// system event handlers.
        /// </summary>
        public void Init()
        {
            // The interval comes from config in milliseconds and is set before Start so that the
            // first tick uses it.
            idleTimer.Interval = TIMER_INTERVAL;
            idleTimer.Elapsed += IdleTimer_Elapsed;
            idleTimer.Start();

            handler = new Microsoft.Win32.SessionSwitchEventHandler(SessionSwitchHandler);
            Microsoft.Win32.SystemEvents.SessionSwitch += handler;
            netAvailHandler = HandleNetworkAvailabilityChangedEvent;
            networkChangedHandler = HandleNetworkAddressChangedEvent;
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += netAvailHandler;
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += networkChangedHandler;

            //This will disable the context menu alignment to the cursor position.
            bool param = false;
            // fWinIni 0 applies the alignment for this session only, without writing it to the
            // user profile or broadcasting it.
            SystemParametersInfo(SPI_SETMENUDROPALIGNMENT, false, ref param, 0);

            // These three subscriptions use method groups. Release removes them the same way,
            // which works because delegate equality compares the target and the method.
            Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerChange;
            Microsoft.Win32.SystemEvents.TimeChanged += SystemEvents_TimeChanged;
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }

        /// <summary>
        /// Handles the DisplaySettingsChanged event of the SystemEvents control.
        /// This event is raised whenever there is a change in the display resolution.
        /// Users can change resolution settings from the advanced display settings appearing
        /// under personalization.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Only logs: the event itself, every screen's state, and, when a main window is found,
            // its size, position and screen. Nothing is changed.
            LogManager.Instance.LogInfo("DisplaySettingsChanged", false);

            // Dump the state of all the screens
            foreach (WpfScreen screen in WpfScreen.AllScreens())
            {
                LogManager.Instance.LogInfo(screen.ToString(), false);
            }

            // The window is looked up by its view model type. A null result skips the window
            // details.
            Window mainWindow = WindowManager.Instance.FindActiveWindow(typeof(AppWindowViewModel));
            if (mainWindow != null)
            {
                WpfScreen screen = WpfScreen.GetScreenFrom(mainWindow);
                if (screen != null)
                {
                    LogManager.Instance.LogInfo(String.Format("Main window:: Width={0}, Height={1}, Top={2}, Left={3}", mainWindow.Width, mainWindow.Height, mainWindow.Top, mainWindow.Left), false);
                    LogManager.Instance.LogInfo("Main window is displayed on ", screen.ToString(), false);
                }
            }
        }

        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // ClearCachedData drops the cached local time zone, so later conversions pick up a new
            // zone or clock setting before RefreshCurrentMessageEvent is sent.
            TimeZoneInfo.ClearCachedData();
            EventManager.Instance.Send(new RefreshCurrentMessageEvent()); //This is a best effort to fix timestamps
        }

        /// <summary>
        /// Diagnostic only: logs each unicast address of each interface. Any exception during
        /// enumeration is logged at info level and swallowed, so the event thread does not see it.
        /// </summary>
        private void HandleNetworkAddressChangedEvent(Object sender, EventArgs e)
        {

            try
            {
                foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (var i in n.GetIPProperties().UnicastAddresses)
                    {
                        LogManager.Instance.LogInfo(String.Format("Network Interface IPAddress: {0} Name:{1} Type: {2} Description: {3} OperationalStatus: {4}", i.Address, n.Name, n.NetworkInterfaceType, n.Description, n.OperationalStatus));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogInfo("HandleNetworkAddressChangedEvent:: Failed to get the network interfaces, ex = " + ex.Message);
            }
        }

        private void OnPowerChange(object s, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case Microsoft.Win32.PowerModes.Resume:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Copy of isIdle taken when the network goes down, and checked when it comes back.
        /// </summary>
        bool isIdleBeforeDisconnect;

        /// <summary>
        /// On loss, only the current idle state is recorded. On return, if the user was idle at the
        /// moment of disconnect but isIdle is now false, Idle=false is sent directly. Otherwise the
        /// idle check runs at once with null arguments, which IdleTimer_Elapsed does not use.
        /// </summary>
        private void HandleNetworkAvailabilityChangedEvent(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable)
            {
                if (isIdleBeforeDisconnect && !isIdle)
                {
                    LogManager.Instance.LogInfo("HandleNetworkAvailabilityChangedEvent: System just returned from Idle");
                    var data = new SystemIdleEvent() { Idle = false };
                    EventManager.Instance.Send(data);

                }
                else
                {
                    LogManager.Instance.LogInfo("HandleNetworkAvailabilityChangedEvent");
                    IdleTimer_Elapsed(null, null);
                }
            }
            else
            {
                // We loose only record whether the user was idle before we got disconnected.
                // If the user became idle while we are connected, we'd already recorded that.
                isIdleBeforeDisconnect = isIdle;
            }

            // Sent on every availability change and after any idle event above, so listeners
            // receive the idle state before the network state.
            EventManager.Instance.Send(new NetworkAvailabilityChangedEvent(e.IsAvailable));
        }

        /// <summary>
        /// Undoes Init. The network and session handlers are removed only if Init stored them. Then
        /// the timer stops, the three SystemEvents handlers are removed (removing a handler that
        /// was never added does nothing), and the zone-map key from AddTrustedSite is deleted.
        /// </summary>
        public void Release()
        {
            if (netAvailHandler != null)
            {
                System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= netAvailHandler;
            }

            if (networkChangedHandler != null)
            {
                System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged -= networkChangedHandler;
            }

            if (handler != null)
            {
                Microsoft.Win32.SystemEvents.SessionSwitch -= handler;
            }

            idleTimer.Stop();
            Microsoft.Win32.SystemEvents.PowerModeChanged -= OnPowerChange;
            Microsoft.Win32.SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;

            RemoveTrustedSite();
        }

        /// <summary>
        /// Static cache shared by every instance, so the WMI queries and the hash run once per
        /// process. An empty value means the token has not been computed yet.
        /// </summary>
        private static string _deviceToken = string.Empty;

        public string GetDeviceToken()
        {
            if (string.IsNullOrEmpty(_deviceToken))
            {
                // Product UUID, BIOS serial, CPU id and disk serial are joined with dashes in this
                // order. Changing the order or the sources changes the token for the same machine.
                // An identifier that cannot be read becomes an empty segment, and the token is
                // still formed from the rest.
                string combinedIdentifier = string.Format("{0}-{1}-{2}-{3}",
                                                           GetUniqueProductId(),
                                                           GetBiosId(),
                                                           GetCPUId(),
                                                           GetDiskId());

                // The combined identifier is logged before hashing. The result of
                // CryptoHelper.SHA1HashStringForUTF8String is cached.
                LogManager.Instance.LogInfo("Combined Identifier: " + combinedIdentifier);
                _deviceToken = CryptoHelper.SHA1HashStringForUTF8String(combinedIdentifier);
            }

            return _deviceToken;
        }

        /// <summary>
        /// Depth of the retry recursion in GetIdentifier. Every failing level sets it back to zero
        /// as the recursion unwinds.
        /// </summary>
        private int retryCount;
        private const int MAX_RETRY_COUNT = 3;

        /// <summary>
        /// Connects explicitly to root\cimv2 under the local machine name and runs SELECT * on the
        /// class. Returns the first object whose property converts to a string without throwing: a
        /// null value or a missing property throws inside the inner try, and that object is
        /// skipped. When nothing is found, defaultValue is returned.
        /// </summary>
        private string GetIdentifier(string wmiClass, string wmiProperty, string defaultValue = "")
        {
            string result = defaultValue;
            try
            {
                // * Work around for vm
                ManagementScope scope = new ManagementScope(@"\\" + Environment.MachineName + @"\root\cimv2");
                scope.Connect();
                ObjectQuery query = new ObjectQuery(@"SELECT * FROM " + wmiClass);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

                foreach (ManagementObject obj in searcher.Get())
                {
                    if (result == "")
                    {
                        try
                        {
                            result = obj[wmiProperty].ToString();
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
                // On failure the query is retried up to MAX_RETRY_COUNT nested times, and the
                // retried result is returned.
                retryCount++;
                // Trace: failures one to three each recurse, and the fourth raises retryCount to 4
                // and stops, so at most four attempts run. Each failing level resets the counter
                // and logs an error, which gives four log lines when every attempt fails. A level
                // whose retry succeeded still logs once.
                if (retryCount <= MAX_RETRY_COUNT)
                    result = GetIdentifier(wmiClass, wmiProperty, defaultValue);
                retryCount = 0;
                LogManager.Instance.LogError(String.Format("Failed to get the identifier for wmiClass: {0}, wmiProperty: {1}", wmiClass, wmiProperty));
                return result;
            }
            return result;
        }

        /// <summary>
        /// Each of these four identifier getters passes "" as its default, so a property that
        /// cannot be read leaves an empty segment in the device token.
        /// </summary>
        private string GetCPUId()
        {
            return GetIdentifier("Win32_Processor", "ProcessorId", "");
        }

        private string GetBiosId()
        {
            return GetIdentifier("Win32_BIOS", "SerialNumber", "");
        }

        private string GetDiskId()
        {
            return GetIdentifier("Win32_DiskDrive", "SerialNumber", "");
        }

        private string GetUniqueProductId()
        {
            return GetIdentifier("Win32_ComputerSystemProduct", "UUID", "");
        }

        public string UserAgent { get { return userAgent; } }

        private static string _appVersion;
        public static string AppVersion
        {
            get
            {
                if (_appVersion == null)
                {
                    _appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                return _appVersion;
            }
        }

        /**
         * Code to idle timeout
         */
        private void IdleTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Reads idle time through Instance, so a mock installed with SetMock can drive the
            // check. The threshold converts minutes to milliseconds; for example, 5 minutes gives
            // 300000.
            int idleTimeMS = (int)Instance.GetSystemIdleMS();
            int idleThreshold = ConfigManager.AppSettings.MinutesBeforeIdle * 60 * 1000;
            // Reaching the threshold counts as idle. One idle spell produces one Idle=true
            // carrying whole seconds (for example, 301500 ms gives 301) and then one Idle=false
            // once input resumes.
            if (idleTimeMS >= idleThreshold)
            {
                if (!isIdle)
                {
                    LogManager.Instance.LogInfo(String.Format("IdleTimer_Elapsed: System is Idle (idleTimeMS={0} >= idleThreshold={1})", idleTimeMS, idleThreshold));
                    // * Broadcast Event
                    var data = new SystemIdleEvent
                    {
                        Idle = true,
                        Seconds = idleTimeMS / 1000
                    };

                    // The flag is set only after Send returns. If Send throws, isIdle stays false
                    // and the next tick tries again.
                    EventManager.Instance.Send(data);
                    isIdle = true;
                }
            }
            else
            {
                if (isIdle)
                {
                    LogManager.Instance.LogInfo("IdleTimer_Elapsed: System just returned from Idle");
                    // * Broadcast Event
                    var data = new SystemIdleEvent
                    {
                        Idle = false
                    };
                    EventManager.Instance.Send(data);
                    isIdle = false;
                }
            }
        }

        /// <summary>
        /// Idle time is the tick count now minus the tick count of the last input. Both values are
        /// unsigned, so the subtraction stays correct when the 32-bit counter wraps. For example,
        /// last input at 4294967000 and now 200 after the wrap gives 496 ms. A failed native call
        /// returns 0, which reads as active.
        /// </summary>
        public UInt32 GetSystemIdleMS()
        {
            uint idleTimeMS = 0;
            LASTINPUTINFO lii = new LASTINPUTINFO();
            // cbSize must hold the structure size before the call, or GetLastInputInfo fails.
            lii.cbSize = (UInt32)Marshal.SizeOf(lii);
            lii.dwTime = 0;
            if (GetLastInputInfo(ref lii))
            {
                var systemTimeMS = Environment.TickCount; // * Current System Time in Ms
                var lastInputMS = lii.dwTime; // * System Time when the Last input happened in Ms
                idleTimeMS = ((uint)systemTimeMS - lastInputMS); // * Idle Time on Ms
            }
            return idleTimeMS;
        }

        /// <summary>
        /// Only lock and unlock become SystemLockedEvent messages. Other reasons, such as logon or
        /// remote connect, are logged and otherwise ignored.
        /// </summary>
        private void SessionSwitchHandler(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            LogManager.Instance.LogInfo("Session Swith reason: " + e.Reason);
            switch (e.Reason)
            {
                case Microsoft.Win32.SessionSwitchReason.SessionLock:
                    {
                        var message = new SystemLockedEvent() { Locked = true };
                        EventManager.Instance.Send(message);
                        break;
                    }
                case Microsoft.Win32.SessionSwitchReason.SessionUnlock:
                    {
                        var message = new SystemLockedEvent() { Locked = false };
                        EventManager.Instance.Send(message);
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns the previous execution state, or 0 on failure. The callers treat 0 as the error
        /// case.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Declared with a bool uiParam and a ref bool pvParam. For the set actions used here, the
        /// new value travels in uiParam.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SystemParametersInfo(uint uiAction, bool uiParam, ref bool pvParam, uint fWinIni);
        /// <summary>
        /// Both this method and ReleaseSystemActionWhenIdleTimeout hand their work to
        /// UIRunner.Instance.BeginInvoke. Because the continuous execution state belongs to the
        /// calling thread, the release clears this request only when both lambdas run on the same
        /// thread.
        /// </summary>
        public void BlockSystemActionWhenIdleTimeout()
        {
            UIRunner.Instance.BeginInvoke(() =>
            {
                // * Power
                bool pvParm = false;
                // uiParam false turns the screensaver off system-wide and broadcasts the change.
                // The return value is not checked, and without SPIF_UPDATEINIFILE the setting is
                // not saved to the profile.
                SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, false, ref pvParm, SPIF_SENDWININICHANGE);

                // <quote>Activates the display and sets it to on if it is off, resetting the idle timer.You must also specify ES_CONTINUOUS</quote>
                if (SetThreadExecutionState(ES_CONTINUOUS | ES_DISPLAY_REQUIRED | ES_SYSTEM_REQUIRED) == 0)
                {
                    LogManager.Instance.LogError("SetThreadExecutionState(ES_CONTINUOUS | ES_DISPLAY_REQUIRED | ES_SYSTEM_REQUIRED) failed.");
                    return;
                }
                else
                {
                    LogManager.Instance.LogInfo("SetThreadExecutionState(ES_CONTINUOUS | ES_DISPLAY_REQUIRED | ES_SYSTEM_REQUIRED) succeeded.");
                }
            });
        }

        /// <summary>
        /// Reverses the block: the screensaver is switched back on, and ES_CONTINUOUS alone clears
        /// the display and system requirements set earlier on that thread.
        /// </summary>
        public void ReleaseSystemActionWhenIdleTimeout()
        {
            UIRunner.Instance.BeginInvoke(() =>
            {
                // * Power
                bool pvParm = true;
                SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, true, ref pvParm, SPIF_SENDWININICHANGE);

                if (SetThreadExecutionState(ES_CONTINUOUS) == 0)
                {
                    LogManager.Instance.LogError("SetThreadExecutionState(ES_CONTINUOUS) failed.");
                    return;
                }
                else
                {
                    LogManager.Instance.LogInfo("SetThreadExecutionState(ES_CONTINUOUS) succeeded.");
                }
            });
        }

        /// <summary>
        /// A major version below 4 returns false at once. For 4.0, the subkeys of v4 are walked,
        /// and at the first one named Client (when client is true) or Full (when client is false)
        /// the method returns whether its Install value equals 1. For 4.5, the method returns on
        /// the first subkey: false when client is true, otherwise whether Full has any Release
        /// value. Any other combination returns false on the first subkey, and a v4 key without
        /// subkeys gives false.
        /// </summary>
        public bool IsDotNetInstalled(int majorVersion, int minorVersion, bool client)
        {
            if (majorVersion >= 4)
            {
                RegistryKey installed_versions = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\");
                foreach (string versionKeyName in installed_versions.GetSubKeyNames())
                {
                    if (versionKeyName == "v4")
                    {
                        RegistryKey v40Key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4");
                        foreach (string installedV40 in v40Key.GetSubKeyNames())
                        {
                            // * For .Net 4.0 search for "Client" and Full
                            if (majorVersion == 4 && minorVersion == 0)
                            {
                                if (client && installedV40 == "Client")
                                {
                                    return ((int)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Client", "Install", null)) == 1;
                                }
                                else if (!client && installedV40 == "Full")
                                {
                                    return ((int)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Install", null)) == 1;
                                }
                            }
                            else if (majorVersion == 4 && minorVersion == 5)
                            {
                                if (client)
                                {
                                    return false;
                                }
                                return Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", null) != null;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the 32-bit view of HKLM and reads Release under v4\Full. A missing key or value
        /// returns false with an empty name and a null number. Thresholds are checked from the top:
        /// 394802 is below 460798 but at least 393295, so versionName becomes "4.6". A number below
        /// 378389 returns false but is still reported through releaseNumber.
        /// </summary>
        public bool IsNet45PlusInstalled(out string versionName, out int? releaseNumber)
        {
            const string subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
            const string releaseKeyName = "Release";

            bool isNet45Plus = false;
            versionName = string.Empty;
            releaseNumber = null;

            RegistryKey baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
            if (baseKey == null)
            {
                return isNet45Plus;
            }

            using (RegistryKey ndpKey = baseKey.OpenSubKey(subkey))
            {
                if (ndpKey != null && ndpKey.GetValue(releaseKeyName) != null)
                {
                    releaseNumber = (int)ndpKey.GetValue(releaseKeyName);
                    /**
                     * Please refer https://msdn.microsoft.com/en-us/library/hh925568
                     */

                    isNet45Plus = releaseNumber >= 378389;
                    if (isNet45Plus)
                    {
                        if (releaseNumber >= 460798)
                        {
                            versionName = "4.7";
                            return isNet45Plus;
                        }

                        if (releaseNumber >= 393295)
                        {
                            versionName = "4.6";
                            return isNet45Plus;
                        }

                        if (releaseNumber >= 378389)
                        {
                            versionName = "4.5";
                            return isNet45Plus;
                        }
                    }
                }
                return isNet45Plus;
            }
        }

        /// <summary>
        /// Opens the add-in's registration key read-only under the current user. The result is null
        /// when the key does not exist.
        /// </summary>
        private RegistryKey GetPluginRegistryKey()
        {
            return Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins\ChimeOutlookPlugin", false);
        }

        /// <summary>
        /// Checks only that the registration key is present, not whether the add-in loads.
        /// </summary>
        public bool IsPluginInstalled()
        {
            return GetPluginRegistryKey() != null;
        }

        /// <summary>
        /// LoadBehavior is accepted in any form whose string parses as an integer. 1, 3, 9 and 16
        /// count as loaded. 0, 2, 8 and any other number count as not loaded, and so does a missing
        /// key or value.
        /// </summary>
        public bool IsPluginLoaded()
        {
            RegistryKey key = GetPluginRegistryKey();
            if (key == null)
            {
                return false;
            }

            object val = key.GetValue("LoadBehavior");
            if (val == null)
            {
                return false;
            }

            int pluginLoadBehavior;
            if (!Int32.TryParse(val.ToString(), out pluginLoadBehavior))
            {
                return false;
            }

            LogManager.Instance.LogInfo("plugin load behavior = ", pluginLoadBehavior);

            switch (pluginLoadBehavior)
            {
                case 0: return false;
                case 1: return true;
                case 2: return false;
                case 3: return true;
                case 8: return false;
                case 9: return true;
                case 16: return true;
                default: return false;
            }
        }

        /// <summary>
        /// Checks the per-user 16.0, 15.0 and 14.0 version keys in that order and returns true at
        /// the first one present. Only those three versions are recognized.
        /// </summary>
        public bool IsOutlookInstalled()
        {
            if (Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\16.0\Outlook", false) != null)
            {
                return true;
            }

            if (Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\15.0\Outlook", false) != null)
            {
                return true;
            }

            if (Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\14.0\Outlook", false) != null)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns an empty string when no uninstall entry carries the add-in's display name.
        /// </summary>
        public string GetInstalledPluginVersion()
        {
            return GetDisplayVersionFromUninstall(APP_ADDIN_NAME);
        }

        /// <summary>
        /// GetDisplayVersionFromUninstall returns the Display version for the provided app
        /// from the registry
        /// </summary>
        /// <param name="appName">appName to search in the registry</param>
        /// <returns>display version or empty string if nothing is returned</returns>
        private string GetDisplayVersionFromUninstall(string appName)
        {
            // Only current-user uninstall entries are scanned, and the first entry whose
            // DisplayName equals appName wins. The DisplayVersion returned can be null when that
            // value is missing or not a string.
            RegistryKey uninstallKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(UNINSTALL_KEY);
            if (uninstallKey != null)
            {
                foreach (string subkeyName in uninstallKey.GetSubKeyNames())
                {
                    RegistryKey keyToCheck = uninstallKey.OpenSubKey(subkeyName);
                    if (keyToCheck != null)
                    {
                        if (keyToCheck.GetValue("DisplayName") as string == appName)
                            return keyToCheck.GetValue("DisplayVersion") as string;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// IsPluginVersionSameAsApp checks if the app version and plugin versions are the same for the
        /// first two sections major.minor.patch.patch. If they aren't then it will return false.
        /// </summary>
        /// <returns></returns>
        public bool IsPluginVersionSameAsApp()
        {
            string appVersion = AppVersion;
            if (appVersion != null)
            {
                string installedPluginVersion = GetDisplayVersionFromUninstall(APP_ADDIN_NAME);
                if (!string.IsNullOrEmpty(installedPluginVersion))
                {
                    installedPluginVersion = string.Join(".", installedPluginVersion.Split('.').Take(2));
                    string appVersionToCompare = string.Join(".", appVersion.ToString().Split('.').Take(2));
                    return String.Equals(installedPluginVersion, appVersionToCompare, StringComparison.Ordinal);
                }
                else
                {
                    LogManager.Instance.LogWarning("could not find  a version of Amazon Chime for Outlook");
                }
            }
            else
            {
                LogManager.Instance.LogWarning("could not find a version of the Amazon Chime app");
            }
            return false;
        }

        /// <summary>
        /// A blank configured version lets any installed plugin pass, and a blank installed version
        /// fails. Otherwise both strings are parsed as System.Version and compared part by part:
        /// installed 4.10.0 passes a requirement of 4.9 because 10 is greater than 9. A string that
        /// is not a valid version makes the Version constructor throw out of this method.
        /// </summary>
        public bool IsPluginUpToDate()
        {
            var config = ConfigManager.AppSettings;
            String requiredPluginVersion = config.PluginVersion;
            LogManager.Instance.LogInfo("IsPluginUpToDate: plugin version in config=" + requiredPluginVersion);

            if (string.IsNullOrWhiteSpace(requiredPluginVersion))
            {
                // Unable to retrieve required plugin version from config, accept installed plugin version
                return true;
            }

            String installedPluginVersion = GetDisplayVersionFromUninstall(APP_ADDIN_NAME);
            LogManager.Instance.LogInfo("IsPluginUpToDate: plugin version installed=" + installedPluginVersion);

            if (string.IsNullOrWhiteSpace(installedPluginVersion))
            {
                // Unable to retrieve installed plugin version
                return false;
            }

            Version rpVersion = new Version(requiredPluginVersion);
            Version ipVersion = new Version(installedPluginVersion);

            return ipVersion >= rpVersion;
        }

        /// <summary>
        /// Creates or opens the per-user zone-map domain key and sets its https value to DWORD 2,
        /// so https URLs of that domain fall into zone 2 for the download. RemoveTrustedSite
        /// deletes the key, and Release calls it.
        /// </summary>
        public void AddTrustedSite()
        {
            var regKey = Registry.CurrentUser.CreateSubKey(@"Software\microsoft\windows\currentversion\internet settings\zonemap\domains\*.amazonaws.com");
            regKey.SetValue("https", 2, RegistryValueKind.DWord);
        }

        public void RemoveTrustedSite()
        {
            // throwOnMissingSubKey is false, so a missing key is ignored. Calling this without a
            // prior AddTrustedSite, or twice, does nothing.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\microsoft\windows\currentversion\internet settings\zonemap\domains\*.amazonaws.com", false);
        }

        /// <summary>
        /// Install Outlook Plugin
        /// </summary>
        /// <param name="installFromSetting">if this method is called from Settings page, no alert</param>
        public bool InstallOutlookPlugin(bool installFromSetting = false)
        {
            // Starts as Cancel, so the method returns false if the dialog callback never sets a
            // value. dialogResult is read right after ShowDialogEx returns, so the decision relies
            // on the callback having run by then.
            int dialogResult = (int)DialogResult.Cancel;
            if (!installFromSetting)
            {
                DialogHelper.Instance.ShowDialogEx(null, "Schedule a Meeting", "Schedule a Meeting",
                   "The Amazon Chime add-in for Microsoft Outlook needs to be installed.",
                   new string[] { "Install", "Cancel" },
                   DialogHelper.QuestionIcon,
                   result => dialogResult = result
                   );
            }
            else
            {
                dialogResult = (int)DialogResult.Install;
            }

            if (dialogResult == (int)DialogResult.Install)
            {
                try
                {
                    // Add trusted site to allow add-in download from amazonaws.com
                    AddTrustedSite();

                    // Loops while any process named by OUTLOOK exists. Each round shows the exit
                    // prompt, and any answer but Continue returns false. After Continue the
                    // process list is checked again, so the user is asked until the process is
                    // gone or they cancel.
                    int closeOutlookdialogResult = (int)DialogResult.Cancel;
                    do
                    {
                        if (Process.GetProcessesByName(OUTLOOK).FirstOrDefault() == null)
                        {
                            break;
                        }

                        DialogHelper.Instance.ShowDialogEx(null, Properties.Resources.SystemHelper_ExitOutlook, Properties.Resources.SystemHelper_ExitOutlookBeforeInstall, null,
                            new string[] { Properties.Resources.SystemHelper_Continue, Properties.Resources.SystemHelper_Cancel },
                            DialogHelper.InfoIcon,
                            result => closeOutlookdialogResult = result
                               );

                        if (closeOutlookdialogResult != (int)DialogResult.Continue)
                        {
                            return false;
                        }
                    } while (closeOutlookdialogResult == (int)DialogResult.Continue);

                    // The admin route is needed when the installer config exists in either Program
                    // Files folder. A SecurityException raised during that check counts as needed.
                    var isAdminRequired = false;

                    try
                    {
                        var systemDriveConfigPath = Environment.GetEnvironmentVariable("SystemDrive") + VSTOCONFIGFILEPATH;
                        var systemDriveConfigPath32Bit = Environment.GetEnvironmentVariable("SystemDrive") + VSTOCONFIGFILEPATHX86;
                        isAdminRequired = System.IO.File.Exists(systemDriveConfigPath) || System.IO.File.Exists(systemDriveConfigPath32Bit);
                    }
                    catch (SecurityException ex)
                    {
                        LogManager.Instance.LogError("SecurityException is thrown while checking whether VSTO config file exists. " + ex.Message);
                        isAdminRequired = true;
                    }

                    // IsAdmin can throw InvalidOperationException. The outer catch takes it, and
                    // the method then returns false.
                    var isAdmin = IsAdmin();

                    // When the route is needed and the user is an admin, pluginhelper.exe is
                    // launched with the runas verb on a new thread, so the elevation prompt does
                    // not block the caller.
                    if (isAdminRequired && isAdmin)
                    {
                        LogManager.Instance.LogInfo("VSTO config file found. Using pluginhelper.");
                        LogManager.Instance.LogInfo("This user is admin. Trying to install as admin");

                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.Verb = "runas";
                        startInfo.FileName = "pluginhelper.exe";
                        startInfo.UseShellExecute = true;
                        var pluginInstallerUrl = ConfigManager.AppSettings.PluginInstallerUrl;
                        // The installer URL is passed as one quoted argument, with embedded quote
                        // characters replaced by %22 so they cannot split it. A null URL passes no
                        // arguments.
                        startInfo.Arguments = pluginInstallerUrl == null ? null : "\"" + pluginInstallerUrl.Replace("\"", "%22") + "\"";

                        var thread = new Thread(() =>
                        {
                            try
                            {
                                Process.Start(startInfo);
                                // Metrics are sent only if Process.Start returns without throwing.
                                // A declined prompt or any other Win32Exception is logged, and no
                                // metrics are sent.
                                PluginMetricsHelper.SendPluginInstallationMetrics(isAdminRequired, isAdmin);
                            }
                            catch (System.ComponentModel.Win32Exception ex)
                            {
                                if (ex.NativeErrorCode == UAC_CANCELLED_ERROR)
                                {
                                    LogManager.Instance.LogError("User did not allow us to run as admin");
                                }
                                else
                                {
                                    LogManager.Instance.LogError("Error while launching pluginhelper. " + ex.Message);
                                }
                            }
                        });
                        thread.Start();
                    }
                    else
                    {
                        // In every other case the installer URL is opened directly. The case where
                        // the admin route is needed but the user is not an admin differs only in
                        // what it logs.
                        if (isAdminRequired && !isAdmin)
                        {
                            LogManager.Instance.LogInfo("VSTO config file exists.");
                            LogManager.Instance.LogInfo("This user is NOT an admin. Trying to install as regular user.");
                        }
                        else
                        {
                            LogManager.Instance.LogInfo("No VSTO config file found. Launch installer directly.");
                        }

                        var thread = new Thread(() =>
                        {
                            // The error callback shows a not-administrator dialog, and a failure
                            // to show it is logged. On this route, metrics are sent after
                            // StartProcess returns.
                            ProcessStartHelper.StartProcess(ConfigManager.AppSettings.PluginInstallerUrl, "Error install file...",
                            ex =>
                            {
                                try
                                {
                                    DialogHelper.Instance.ShowDialogEx(null, "Unable to install Chime for Outlook", "Unable to install Chime for Outlook. You are not logged in as an administrator.", null,
                                        new string[] { "OK" },
                                        DialogHelper.InfoIcon);
                                }
                                catch (Exception exp)
                                {
                                    LogManager.Instance.LogError("Unable to install Chime for Outlook, error=" + exp.Message);
                                }
                            });

                            PluginMetricsHelper.SendPluginInstallationMetrics(isAdminRequired, isAdmin);
                        });
                        thread.Start();
                    }
                    // Reached as soon as the launch thread has started, so true means the install
                    // was launched, not that it finished. EnableMeetAtEvmevo is called and the
                    // default calendar application is saved before the installer has run.
                    UserManager.Instance.GetUser().EnableMeetAtEvmevo();
                    UserManager.Instance.SaveDefaultCalendarApplication("Outlook Calendar");
                    return true;
                }
                catch
                {
                    // Any exception from the synchronous steps (registry, process list, dialogs,
                    // IsAdmin) returns false. Exceptions on the launch threads never reach this
                    // catch.
                    return false;
                }
            }

            return false;
        }

        // IsAdmin returns true if the UAC (User Account Control) is on and the user is the admin OR if the UAC is off and the user is a local (or domain)admin
        // basically a combination of IsUserAnAdmin and the code involving TokenElevationType
        public bool IsAdmin()
        {
            // GetCurrent throws rather than returning null in normal use, so this check guards
            // only an unexpected null.
            WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
            if (currentIdentity == null)
            {
                throw new InvalidOperationException("Couldn't get the current user identity");
            }

            // Check if the user is admin with consent
            WindowsPrincipal principal = new WindowsPrincipal(currentIdentity);
            if (principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                return true;
            }

            // Check if the user is an admin, no consent
            int tokenInfLength = Marshal.SizeOf(typeof(int));
            // Four bytes hold the elevation type value. The buffer is freed in finally, even when
            // GetTokenInformation fails and the method throws.
            IntPtr tokenInformation = Marshal.AllocHGlobal(tokenInfLength);

            try
            {
                // A false return turns the last Win32 error into an InvalidOperationException for
                // the caller.
                if (!NativeHelper.GetTokenInformation(currentIdentity.Token, NativeHelper.TokenInformationClass.TokenElevationType, tokenInformation, tokenInfLength, out tokenInfLength))
                {
                    Exception exception = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                    throw new InvalidOperationException("Couldn't get token information", exception);
                }

                NativeHelper.TokenElevationType elevationType = (NativeHelper.TokenElevationType)Marshal.ReadInt32(tokenInformation);

                // Reached only when the role check above failed. Full and Limited both return
                // true, so a user with a split token counts as admin even when this process is not
                // elevated. Default and unknown values return false.
                switch (elevationType)
                {
                    case NativeHelper.TokenElevationType.TokenElevationTypeDefault:
                        // TokenElevationTypeDefault - User does not have a split token (no UAC, or UAC disabled)
                        LogManager.Instance.LogInfo("IsAdmin::false, TokenElevationTypeDefault");
                        return false;
                    case NativeHelper.TokenElevationType.TokenElevationTypeFull:
                        // TokenElevationTypeFull - User has a split token, and the process is running elevated
                        return true;
                    case NativeHelper.TokenElevationType.TokenElevationTypeLimited:
                        // TokenElevationTypeLimited - User has a split token, but the process is not running elevated
                        return true;
                    default:
                        LogManager.Instance.LogInfo("IsAdmin::false, unknown elevationType");
                        return false;
                }
            }
            finally
            {
                if (tokenInformation != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(tokenInformation);
                }
            }
        }

        public void InitJumpList()
        {
            LogManager.Instance.LogInfo("InitJumpList");
            // The list is built inside the work handed to UIRunner because JumpList is a WPF
            // object attached to Application.Current. SetJumpList replaces any list already set.
            UIRunner.Instance.BeginInvoke(() =>
            {
                // Initialize the application's jump list.
                var jumplist = new JumpList();

                // Define Sign-out
                JumpTask jumptask1 = new JumpTask
                {
                    Title = "Sign Out",
                    Arguments = "/So",
                    IconResourceIndex = -1,
                };
                // JumpTask has no ApplicationPath, so both tasks start the current executable,
                // with arguments /So and /Q.
                jumplist.JumpItems.Add(jumptask1);

                // Define Quit
                JumpTask jumptask2 = new JumpTask
                {
                    Title = "Quit Amazon Chime",
                    Arguments = "/Q",
                    IconResourceIndex = -1,
                };
                jumplist.JumpItems.Add(jumptask2);

                JumpList.SetJumpList(Application.Current, jumplist);
            });
        }

        public void ClearJumpList()
        {
            LogManager.Instance.LogInfo("ClearJumpList");
            UIRunner.Instance.BeginInvoke(() =>
            {
                // Nothing happens when no list was ever set. Clearing the items changes only the
                // in-memory list until Apply runs below.
                var jumpList = JumpList.GetJumpList(Application.Current);
                if (jumpList != null)
                {
                    jumpList.JumpItems.Clear();
                    jumpList.Apply(); // * To update it
                }
            });
        }

        public int GetClientPushCapabilities()
        {
            return ClientPushCapabilityPushDeliveryReceipts;
        }

        public int GetClientCapabilities()
        {
            // 2 | 4 | 8 gives 14. A new capability needs a bit that does not overlap these.
            return ClientCapabilityPushDeliveryReceipts | ClientCapabilityPresencePush | ClientCapabilityWebinar;
        }

        /// <summary>
        /// Returns the cached report when one exists. Otherwise builds a heading and then one
        /// "Name: value" line for each chosen property of each WMI object, so a machine with two
        /// sound devices gets two blocks. A key without a branch below gets only the heading and
        /// the closing blank line.
        /// </summary>
        public string GetHardwareInformation(HardwareKeyEnum key)
        {
            StringBuilder strBuilder;
            if (_hardwareInfo.TryGetValue(key, out strBuilder))
            {
                return strBuilder.ToString();
            }

            strBuilder = new StringBuilder();
            // Substring(6) removes the six-character "Win32_" prefix. Win32_Processor gives
            // "Processor", framed by nine dashes above and below.
            strBuilder.Append(GenerateFormatText(key.ToString().Substring(6)) + "\r\n");
            // The searcher is created outside the try, but Get and the enumeration run inside it.
            // Query errors are logged, and the partial text is returned without being cached.
            var searcher = new ManagementObjectSearcher("select * from " + key);
            try
            {

                foreach (var item in searcher.Get())
                {
                    if (key == HardwareKeyEnum.Win32_ComputerSystem)
                    {
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Caption", item["Caption"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Name", item["Name"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Manufacturer", item["Manufacturer"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Model", item["Model"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "SystemType", item["SystemType"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "TotalPhysicalMemory", item["TotalPhysicalMemory"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "NumberOfLogicalProcessors", item["NumberOfLogicalProcessors"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "NumberOfProcessors", item["NumberOfProcessors"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_OperatingSystem)
                    {
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Caption", item["Caption"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Name", item["Name"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Version", item["Version"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "CSDVersion", item["CSDVersion"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "OSArchitecture", item["OSArchitecture"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "OSLanguage", item["OSLanguage"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "FreePhysicalMemory", item["FreePhysicalMemory"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "FreeSpaceInPagingFiles", item["FreeSpaceInPagingFiles"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Manufacturer", item["Manufacturer"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "TotalVirtualMemorySize", item["TotalVirtualMemorySize"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "FreeVirtualMemory", item["FreeVirtualMemory"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "TotalVisibleMemorySize", item["TotalVisibleMemorySize"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_Processor)
                    {
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Caption", item["Caption"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Name", item["Name"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Description", item["Description"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Manufacturer", item["Manufacturer"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_Keyboard)
                    {
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Caption", item["Caption"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Name", item["Name"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Description", item["Description"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "DeviceID", item["DeviceID"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_PointingDevice)
                    {
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Caption", item["Caption"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Name", item["Name"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Description", item["Description"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "DeviceID", item["DeviceID"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Manufacturer", item["Manufacturer"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_SoundDevice)
                    {
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Caption", item["Caption"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Name", item["Name"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Description", item["Description"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "DeviceID", item["DeviceID"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Manufacturer", item["Manufacturer"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "ProductName", item["ProductName"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_DisplayConfiguration)
                    {
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Caption", item["Caption"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Description", item["Description"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "DeviceName", item["DeviceName"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "DriverVersion", item["DriverVersion"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "LogPixels", item["LogPixels"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "PelsHeight", item["PelsHeight"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "PelsWidth", item["PelsWidth"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_VideoController)
                    {
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Caption", item["Caption"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Name", item["Name"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Description", item["Description"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "DriverVersion", item["DriverVersion"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "InstalledDisplayDrivers", item["InstalledDisplayDrivers"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "VideoModeDescription", item["VideoModeDescription"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "VideoProcessor", item["VideoProcessor"]));
                        // The acceleration text comes from the process's render tier, not from the
                        // WMI object, so each video controller gets the same value.
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "HardwareAcceleration", GetHardwareAccelTier()));
                    }
                    else if (key == HardwareKeyEnum.Win32_USBController)
                    {
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Caption", item["Caption"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Name", item["Name"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Description", item["Description"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "DeviceID", item["DeviceID"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "Manufacturer", item["Manufacturer"]));
                        strBuilder.Append(String.Format("{0}: {1}\r\n", "ProtocolSupported", item["ProtocolSupported"]));
                    }
                }

                strBuilder.Append("\r\n");
                // Cached only after the whole enumeration succeeds, so later calls for this key
                // return this text without querying again.
                _hardwareInfo.Add(key, strBuilder);
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError(string.Format("Failed to get the hardware information from {0} \n Error: {1}", key, ex.Message));
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Same flow, prefix stripping and failure handling as GetHardwareInformation, but with its
        /// own cache and fewer, combined fields per line. For example, a computer-system object
        /// yields "model by manufacturer", the system type, the memory and "2 Proc. (8 Logical)".
        /// </summary>
        public string GetHardwareInformationInShortFormat(HardwareKeyEnum key)
        {
            StringBuilder strBuilder;
            if (_hardwareShortInfo.TryGetValue(key, out strBuilder))
            {
                return strBuilder.ToString();
            }

            strBuilder = new StringBuilder();
            strBuilder.Append(GenerateFormatText(key.ToString().Substring(6)) + "\r\n");
            var searcher = new ManagementObjectSearcher("select * from " + key);
            try
            {

                foreach (var item in searcher.Get())
                {
                    if (key == HardwareKeyEnum.Win32_ComputerSystem)
                    {
                        strBuilder.Append(String.Format("{0} by {1}\r\n", item["Model"], item["Manufacturer"]));
                        strBuilder.Append(String.Format("{0}\r\n", item["SystemType"]));
                        strBuilder.Append(String.Format("{0} P Mem.\r\n", item["TotalPhysicalMemory"]));
                        strBuilder.Append(String.Format("{0} Proc. ({1} Logical)\r\n", item["NumberOfProcessors"], item["NumberOfLogicalProcessors"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_OperatingSystem)
                    {
                        strBuilder.Append(String.Format("{0} - {1} by {2}\r\n", item["Version"], item["OSArchitecture"], item["Manufacturer"]));
                        strBuilder.Append(String.Format("{0} lang.\r\n", item["OSLanguage"]));
                        strBuilder.Append(String.Format("{0}/ {1} P Mem.\r\n", item["FreePhysicalMemory"], item["TotalVisibleMemorySize"]));
                        strBuilder.Append(String.Format("{0}/ {1} V Mem.\r\n", item["FreeVirtualMemory"], item["TotalVirtualMemorySize"]));
                        strBuilder.Append(String.Format("{0} P files\r\n", item["FreeSpaceInPagingFiles"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_Processor)
                    {
                        strBuilder.Append(String.Format("{0} by {1}\r\n", item["Name"], item["Manufacturer"]));
                        strBuilder.Append(String.Format("{0}\r\n", item["Description"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_Keyboard)
                    {
                        strBuilder.Append(String.Format("{0}\r\n", item["DeviceID"]));
                        strBuilder.Append(String.Format("{0}\r\n", item["Description"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_PointingDevice)
                    {
                        strBuilder.Append(String.Format("{0} - {1}\r\n", item["Manufacturer"], item["DeviceID"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_SoundDevice)
                    {
                        strBuilder.Append(String.Format("{0} by {1}\r\n", item["ProductName"], item["Manufacturer"]));
                        strBuilder.Append(String.Format("{0}\r\n", item["DeviceID"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_DisplayConfiguration)
                    {
                        strBuilder.Append(String.Format("{0} - {1}\r\n", item["DeviceName"], item["DriverVersion"]));
                        strBuilder.Append(String.Format("{0} Lpx\r\n", item["LogPixels"]));
                        strBuilder.Append(String.Format("{0} x {1} Pels\r\n", item["PelsWidth"], item["PelsHeight"]));
                    }
                    else if (key == HardwareKeyEnum.Win32_VideoController)
                    {
                        strBuilder.Append(String.Format("{0}\r\n", item["Name"]));
                        strBuilder.Append(String.Format("{0}\r\n", item["DriverVersion"]));
                        strBuilder.Append(String.Format("{0}\r\n", item["VideoProcessor"]));
                        strBuilder.Append(String.Format("{0}\r\n", item["InstalledDisplayDrivers"]));
                        strBuilder.Append(String.Format("{0}\r\n", GetHardwareAccelTier()));
                    }
                    else if (key == HardwareKeyEnum.Win32_USBController)
                    {
                        strBuilder.Append(String.Format("{0} by {1}\r\n", item["Name"], item["Manufacturer"]));
                        strBuilder.Append(String.Format("{0}\r\n", item["DeviceID"]));
                        strBuilder.Append(String.Format("{0} Sup Prot.\r\n", item["ProtocolSupported"]));
                    }
                }

                strBuilder.Append("\r\n");
                _hardwareShortInfo.Add(key, strBuilder);
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError(string.Format("Failed to get the hardware information from {0} \n Error: {1}", key, ex.Message));
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Produces one pair per HardwareKeyEnum value in declaration order, named without the
        /// prefix. The first call for each key runs a WMI query, and later calls read the
        /// short-format cache.
        /// </summary>
        public List<KeyValuePair<string, string>> GetHardwareMetrics()
        {
            List<KeyValuePair<string, string>> hardware = new List<KeyValuePair<string, string>>();
            foreach (HardwareKeyEnum key in Enum.GetValues(typeof(HardwareKeyEnum)))
            {
                string type = key.ToString().Substring(6);
                hardware.Add(new KeyValuePair<string, string>(type, GetHardwareInformationInShortFormat(key)));
            }
            return hardware;
        }

        private string GetHardwareAccelTier()
        {
            string accelStr = string.Empty;
            // RenderCapability.Tier keeps the tier in its high 16 bits, so the shift leaves 0, 1
            // or 2. For example, 0x20000 becomes 2 and selects FullAccel. Any other value leaves
            // the empty string.
            switch (RenderCapability.Tier >> 16)
            {
                case 0: // Tier Zero: indicates a lack of hardware acceleration support. You should try updating to more modern drivers or use hardware supporting DirectX 9 or WPF's software rendering mode, reg key: Software\Microsoft\Avalon.Graphics\DisableHWAcceleration
                    accelStr = NoAccel;
                    break;
                case 1:
                    accelStr = PartAccel;
                    break;
                case 2:
                    accelStr = FullAccel;
                    break;
            }
            return accelStr;
        }

        #region SpellCheckCleanup

        /// <summary>
        /// Rewrites the per-user global dictionary list. Paths are kept only if the file exists and
        /// does not sit directly in the temp directory. Errors are logged and swallowed, and the
        /// key is closed only on the branch that writes.
        /// </summary>
        public void CleanupSpellCheckDictionaries()
        {
            try
            {
                RegistryKey dictKey = Registry.CurrentUser.OpenSubKey(DICTIONARY_KEY, true);
                if (dictKey != null)
                {
                    // A value that is not a multi-string becomes null through the as cast, and the
                    // key is then left untouched.
                    string[] gloablDictPathList = dictKey.GetValue(DICTIONARY_KEY_GLOBAL) as string[];
                    if (gloablDictPathList != null && gloablDictPathList.Length > 0)
                    {
                        // Clean out the temp directory dicationary path
                        string tempDir = Path.GetTempPath();
                        // Trailing separators are trimmed on both sides of the comparison, so
                        // "C:\Temp\" and "C:\Temp" compare equal.
                        tempDir = tempDir == null ? string.Empty : tempDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                        List<string> newPathList = new List<string>();
                        foreach (var dictPath in gloablDictPathList)
                        {
                            // if (dictPath) file exits and is located in a non-temp directory,
                            if (File.Exists(dictPath))
                            {
                                string dir = Path.GetDirectoryName(dictPath);
                                // Only the file's own directory is compared, ordinally and
                                // case-sensitively. With temp "C:\Temp\", the file C:\Temp\a.dic
                                // is dropped while C:\Temp\x\a.dic is kept. The list is written
                                // back even when nothing was removed.
                                if (!string.IsNullOrWhiteSpace(dir) && !string.Equals(tempDir, dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)))
                                {
                                    newPathList.Add(dictPath);
                                }
                            }
                        }

                        dictKey.SetValue(DICTIONARY_KEY_GLOBAL, newPathList.ToArray());
                        dictKey.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError("Exception thrown from CleanupSpellCheckDictionaries:", ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Builds a row of dashes as long as the text and places it above and below the text, with
        /// CRLF between the parts. Empty text gives two empty lines around an empty one.
        /// </summary>
        private string GenerateFormatText(String text)
        {
            var underLine = text.Length;
            var underlineText = string.Empty;
            for (int i = 0; i < underLine; i++)
            {
                underlineText += "-";
            }

            return underlineText + "\r\n" + text + "\r\n" + underlineText;
        }

        #region copy-to-clipboard
        public static void CopyToClipboard(string text)
        {
            // Clipboard.SetDataObject parameter - copy=true so that text stays in clipboard after application exits.
            // This process also needs to be running for the text to stay in the clipboard...
            // The texted is grabbed from the clipboard if necessary when CHIME is closed, i.e. after 'AppRunner.OnProcessExit(object sender, EventArgs e)'.

            try
            {
                // The two 10s are the retry count and the delay in milliseconds between attempts
                // while another process holds the clipboard. A failure after the last attempt is
                // logged instead of thrown.
                System.Windows.Forms.Clipboard.SetDataObject(text, true, 10, 10);
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError("Exception when writing to clipboard: " + ex.Message);
            }
        }
        #endregion

        #region additional
        public bool Is64BitSystem()
        {
            // IntPtr is 8 bytes only in a 64-bit process and 4 in a 32-bit one, so the answer
            // follows the bitness the process runs with.
            return (Marshal.SizeOf(typeof(IntPtr)) == 8);
        }
        #endregion
    }
}
