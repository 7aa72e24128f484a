/*
 * Defines a fixed set of metric event types as static readonly instances of a class with a private
 * constructor, so no other values can exist. Each instance carries a number and a display name.
 * ToString returns the name, which is what appears when an event type is formatted as text. The
 * numbers run from 1 to 44 and each is used once, but the declarations are not in numeric order.
 */
using System;

namespace RenveDex.Managers
{
    /// <summary>
    /// Sealed and without an Equals override, so two values are equal only when they are the same
    /// static instance.
    /// </summary>
    public sealed class MetricsManagerEventType
    {
        /// <summary>
        /// The text ToString returns; it does not always match the field name.
        /// </summary>
        private readonly String name;
        /// <summary>
        /// The numeric code given at construction; no two instances below share one.
        /// </summary>
        private readonly int value;

        /// <summary>
        /// Private, so the instances declared below are the only values of this type.
        /// </summary>
        private MetricsManagerEventType(int value, String name)
        {
            this.name = name;
            this.value = value;
        }

        public override string ToString()
        {
            return name;
        }
        /// <summary>
        /// Codes 1 to 15 follow the order of declaration.
        /// </summary>
        public static readonly MetricsManagerEventType APPACTIVE = new MetricsManagerEventType(1, "App Active");
        public static readonly MetricsManagerEventType APPCRASH = new MetricsManagerEventType(2, "App Crash");
        public static readonly MetricsManagerEventType MEMORYDIAGNOSTICS = new MetricsManagerEventType(3, "Memory Diagnostics");
        public static readonly MetricsManagerEventType LoginSuccess = new MetricsManagerEventType(4, "Login Success");
        public static readonly MetricsManagerEventType LoginError = new MetricsManagerEventType(5, "Login Error");
        public static readonly MetricsManagerEventType LogoutSuccess = new MetricsManagerEventType(6, "Logout Success");
        public static readonly MetricsManagerEventType LogoutError = new MetricsManagerEventType(7, "Logout Error");
        /// <summary>
        /// ToString gives "LogoutForced", with the words in the reverse order of the field name.
        /// </summary>
        public static readonly MetricsManagerEventType ForcedLogout = new MetricsManagerEventType(8, "LogoutForced");
        public static readonly MetricsManagerEventType APIResponse = new MetricsManagerEventType(9, "API Response");
        public static readonly MetricsManagerEventType HighCPUOnCall = new MetricsManagerEventType(10, "High CPU On A Call");
        public static readonly MetricsManagerEventType HighCPUNotOnCall = new MetricsManagerEventType(11, "High CPU Not On A Call");
        /// <summary>
        /// The V2 fields have their own codes and names, separate from the earlier fields, so both
        /// versions can be reported side by side.
        /// </summary>
        public static readonly MetricsManagerEventType HighCPUOnCallV2 = new MetricsManagerEventType(12, "App High CPU On A Call");
        public static readonly MetricsManagerEventType HighCPUNotOnCallV2 = new MetricsManagerEventType(13, "App High CPU Not On A Call");
        public static readonly MetricsManagerEventType CPUCoresUsedByApp = new MetricsManagerEventType(14, "CPU Cores Used");
        public static readonly MetricsManagerEventType CPUCoresUsedByAppV2 = new MetricsManagerEventType(15, "CPU Cores Used by App");
        /// <summary>
        /// Declared before codes 16 to 21 although its own code is 22.
        /// </summary>
        public static readonly MetricsManagerEventType PushEndPointResolverInitFailure = new MetricsManagerEventType(22, "PushEndPointResolverInitFailure");
        public static readonly MetricsManagerEventType GetPushEndpointSuccess = new MetricsManagerEventType(16, "GetPushEndPointSuccess");
        public static readonly MetricsManagerEventType GetPushEndpointFailure= new MetricsManagerEventType(17, "GetPushEndPointFailure");
        public static readonly MetricsManagerEventType PushConnectSuccess = new MetricsManagerEventType(18, "PushConnectSuccess");
        public static readonly MetricsManagerEventType PushDisconnect = new MetricsManagerEventType(19, "PushDisconnect");
        public static readonly MetricsManagerEventType PushReconnect = new MetricsManagerEventType(20, "PushReconnect");
        public static readonly MetricsManagerEventType WebSocketUpgradeFailure = new MetricsManagerEventType(21, "PushWebSocketUpgradeFailure");
        public static readonly MetricsManagerEventType PluginAttemptInstall = new MetricsManagerEventType(23, "PluginAttemptInstall");
        public static readonly MetricsManagerEventType PluginInstallation = new MetricsManagerEventType(24, "PluginInstallation");
        public static readonly MetricsManagerEventType CrashUpload = new MetricsManagerEventType(25, "CrashUpload");
        /// <summary>
        /// Code 42 sits between codes 25 and 26; codes 43 and 44 below are placed out of order in
        /// the same way.
        /// </summary>
        public static readonly MetricsManagerEventType DesktopClientCrash = new MetricsManagerEventType(42, "DesktopClientCrash");
        public static readonly MetricsManagerEventType ScheduleMeetingFromApp = new MetricsManagerEventType(26, "ScheduleMeetingFromApp");
        public static readonly MetricsManagerEventType ScheduleMeetingFromAppError = new MetricsManagerEventType(27, "ScheduleMeetingFromAppError");
        public static readonly MetricsManagerEventType DesktopAudioLegacy = new MetricsManagerEventType(43, "DesktopAudioClientLegacy");
        public static readonly MetricsManagerEventType DesktopAudioSingleton = new MetricsManagerEventType(44, "DesktopAudioClientSingleton");

        public static readonly MetricsManagerEventType HybridWebviewReloadRequested = new MetricsManagerEventType(28, "HybridWebviewReloadRequested");
        public static readonly MetricsManagerEventType ExpressBridgeErrorTokenRefresh = new MetricsManagerEventType(29, "ExpressBridgeErrorTokenRefresh");
        /// <summary>
        /// The upgrade flow sends this with a shutdown_latency value just before the app exits.
        /// </summary>
        public static readonly MetricsManagerEventType AppUpgradeShutDown = new MetricsManagerEventType(30, "AppUpgradeShutDown");

        public static readonly MetricsManagerEventType HybridMeetingChatLoadRequested = new MetricsManagerEventType(31, "HybridMeetingChatLoadRequested");
        public static readonly MetricsManagerEventType HybridMeetingChatLoadSuccess = new MetricsManagerEventType(32, "HybridMeetingChatLoadSuccess");
        public static readonly MetricsManagerEventType HybridMeetingChatLoadFailure = new MetricsManagerEventType(33, "HybridMeetingChatLoadFailure");

        public static readonly MetricsManagerEventType ExpressWebviewProcessTerminated = new MetricsManagerEventType(34, "ExpressWebviewProcessTerminated");
        public static readonly MetricsManagerEventType ExpressWebviewCreated = new MetricsManagerEventType(35, "ExpressWebviewCreated");
        /// <summary>
        /// Codes 36 to 39 are declared in reverse order.
        /// </summary>
        public static readonly MetricsManagerEventType ExpressWebviewDidStartLoadExpress = new MetricsManagerEventType(39, "ExpressWebviewDidStartLoadExpress");
        public static readonly MetricsManagerEventType ExpressWebviewDidLoadExpress = new MetricsManagerEventType(38, "ExpressWebviewDidLoadExpress");
        public static readonly MetricsManagerEventType ExpressWebviewDidShowHomeView = new MetricsManagerEventType(37, "ExpressWebviewDidShowHomeView");
        public static readonly MetricsManagerEventType ExpressWebviewDidFailToLoadExpress = new MetricsManagerEventType(36, "ExpressWebviewDidFailToLoadExpress");
        /// <summary>
        /// The name describes an upgrade failure, while the field name says installation, so the
        /// field name and the ToString text differ.
        /// </summary>
        public static readonly MetricsManagerEventType UpgradeInstallation = new MetricsManagerEventType(40, "ChimeUpgradeFailure");

        public static readonly MetricsManagerEventType AppException = new MetricsManagerEventType(41, "ChimeAppException");
    }
}
