/*
 * Checks whether an audio host can be reached over a given transport and formats the result for
 * display. Reachability creates a native reachability peer with the host's proxy settings and its
 * own log callback, asks it once whether the host is reachable, then destroys it. AudioResult
 * names the service as host[mode] through Reachability.serviceName. It later parses that string
 * back to show a connect message, adjusting the port through AudioClient for non-websocket modes.
 */
using System;
using System.Runtime.InteropServices;
using RenveDex.Managers;
using RenveDex.Helpers;
using RenveDex.Managers.Reachability;

namespace RenveDex.AudioSingleton
{
    public class AudioResult : ReachabilityManager.Result
    {
        /// <summary>
        /// The service key is the host followed by the numeric mode in brackets, so DisplayService
        /// can recover both.
        /// </summary>
        public AudioResult(String host, xtl_transport_mode_t mode, bool success)
            : base(Reachability.serviceName(host, (int)mode), success)
        {

        }

        // Public URL needs to represent a conference URL
        override public String DisplayService
        {
            get
            {
                string serviceName;
                // For a Service of "h:5000[m]", the split gives "h:5000" and "m]", and the mode is
                // the number before ']'. With a websocket mode, the host text is shown as it is.
                // Otherwise the port after ':' goes through PortFromBasePort, so 5000 becomes
                // whatever the native mapping returns for that transport.
                string[] hostandmode = Service.Split('[');
                string hostname = hostandmode[0];
                if (hostandmode.Length > 1)
                {
                    // hostnames don't include [mode]
                    xtl_transport_mode_t mode = (xtl_transport_mode_t)int.Parse(hostandmode[1].Split(']')[0]);
                    
                    if(mode == xtl_transport_mode_t.XTL_TRANSPORT_WEBSOCKET_SSL
                        || mode == xtl_transport_mode_t.XTL_TRANSPORT_WEBSOCKET)
                    {
                        serviceName = hostname;
                    } 
                    else
                    {
                        string[] hostparts = hostname.Split(':');
                        int port = int.Parse(hostparts[1]);
                        port = AudioClient.Instance.PortFromBasePort((audio_client_transport_mode_t)mode, port);
                        serviceName = hostparts[0] + ":" + port.ToString();
                    }
                }
                else
                {
                    // A key with no '[' is shown unchanged.
                    serviceName = hostname;
                }
                return $"Connecting to audio host {serviceName}";
            }
        }

        override protected String ErrorEffect
        {
            get { return "ReachabilityErrAudioEffect"; }
        }

        override protected String ErrorCause
        {
            get { return "ReachabilityErrAudioCause"; }
        }
    }

    public class Reachability : IAudioReachability
    {
        #region ffi
        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int xtl_reachability_create(ref IntPtr reachability_peer, xtl_transport_mode_t mode, string host, IntPtr proxy, IntPtr log_callback, IntPtr log_callback_ctx);
        #endregion

        /// <summary>
        /// Held in a field so the delegate stays alive while any native peer holds its pointer.
        /// </summary>
        Logger.log_callback_t reachabilityLogCallback = null;

        public Reachability()
        {
            reachabilityLogCallback = new Logger.log_callback_t(RLogCallback);
        }

        public bool ReachabilityForHost(string host, xtl_transport_mode_t mode)
        {
            LogManager.Instance.LogInfo(string.Format("Audio.Reachability::ReachabilityForHost host={0}, mode={1}", host, mode));
            IntPtr handle = new IntPtr();
            var logCallbackPtr = Marshal.GetFunctionPointerForDelegate(reachabilityLogCallback);
            if (logCallbackPtr == IntPtr.Zero)
            {
                LogManager.Instance.LogError("Reachability log callback was IntPtr.Zero");
                return false;
            }
            // A zero return from creation means success. Any other value, including -1 for a
            // missing proxy, yields false.
            if (AudioClientReachabilityCreate(ref handle, mode, host, logCallbackPtr, IntPtr.Zero) != 0)
            {
                return false;
            }
            // The handle points to a native struct of function pointers. reachable returning 0
            // means the host is reachable, and destroy frees the peer before the result is logged.
            xtl_reachability_s peer = (xtl_reachability_s)Marshal.PtrToStructure(handle, typeof(xtl_reachability_s));
            bool reachable = peer.reachable(handle) == 0;
            peer.destroy(handle);
            LogManager.Instance.LogInfo(string.Format("Audio.Reachability::ReachabilityForHost reachable={0}", reachable));
            return reachable;
        }

        int AudioClientReachabilityCreate(ref IntPtr reachability_peer, xtl_transport_mode_t mode, string host, IntPtr log_callback, IntPtr log_callback_ctx)
        {
            // Returns -1 without calling native code when no proxy info pointer is available.
            IntPtr proxy = ProxyHelper.GetProxyInfoPtr(host);
            if(proxy == IntPtr.Zero)
            {
                return -1;
            }
            else
            {
                return xtl_reachability_create(ref reachability_peer, mode, host, proxy, log_callback, log_callback_ctx);
            }
        }

        public static string serviceName(string host, int mode)
        {
            return string.Format("{0}[{1}]", host, mode);
        }

        private void RLogCallback(loglevel_t level, String msg, IntPtr ctx)
        {
            string logstr = string.Format("Audio Reachability ({0})::{1}", Helpers.NativeHelper.GetCurrentWin32ThreadId(), msg);
            // Trace, debug and info map to LogInfo, warning maps to LogWarning, and fatal or any
            // other level maps to LogError.
            switch(level)
            {
                case loglevel_t.LOGGER_TRACE:
                case loglevel_t.LOGGER_DEBUG:
                case loglevel_t.LOGGER_INFO:
                    LogManager.Instance.LogInfo(logstr);
                    break;
                case loglevel_t.LOGGER_WARNING:
                    LogManager.Instance.LogWarning(logstr);
                    break;
                case loglevel_t.LOGGER_FATAL:
                default:
                    LogManager.Instance.LogError(logstr);
                    break;
            }
        }
    }
}
