/*
 * Native reachability check for an audio host. ReachabilityForHost obtains a native function
 * pointer for the log callback, creates a native reachability record for the host through the
 * proxy helper, reads its function table into xtl_reachability_s, then calls its reachable entry
 * and afterwards its destroy entry. serviceName builds the key string that AudioResult later
 * parses for display.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using RenveDex.Helpers;
using RenveDex.Managers;
using static RenveDex.Audio.AudioClient;


namespace RenveDex.Audio
{
    /// <summary>
    /// Signatures of the reachable and destroy function pointers in the native reachability record;
    /// both take the record's own pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int Reachable(IntPtr reachability_peer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int Destroy(IntPtr reachability_peer);

    /** 
     * Interface to the native audio client reachability check.
     */
    public interface IAudioReachability
    {
        Boolean ReachabilityForHost(String host, XtlTransportMode mode);
    }

    /** 
     * The native audio client implementation of IAudioReachability.
     */
    public class Reachability : IAudioReachability
    {
        /// <summary>
        /// Held in a field so the delegate outlives every native call that may use its function
        /// pointer.
        /// </summary>
        private AudioClientLogCallback reachabilityLogCallback;

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int xtl_reachability_create(ref IntPtr reachability_peer, XtlTransportMode mode, string host, IntPtr proxy, IntPtr log_callback, IntPtr log_callback_ctx);

        public Reachability()
        {
            reachabilityLogCallback = new AudioClientLogCallback(RLogCallback);
        }
        public Boolean ReachabilityForHost(String host, XtlTransportMode mode)
        {
            LogManager.Instance.LogInfo(String.Format("Audio.Reachability::ReachabilityForHost host={0}, mode={1}", host, mode));

            // Starts as zero; the native create call fills it with the new record's address
            // through the ref parameter.
            IntPtr reachability_peer = new IntPtr();
            IntPtr reachabilityLogCallbackPtr =
                    Marshal.GetFunctionPointerForDelegate<AudioClientLogCallback>(reachabilityLogCallback);
            if (reachabilityLogCallbackPtr == IntPtr.Zero)
            {
                LogManager.Instance.LogError("Reachability log callback was IntPtr.Zero");
                return false;
            }
            else if (AudioClientReachabilityCreate(ref reachability_peer, mode, host, reachabilityLogCallbackPtr, IntPtr.Zero) != 0)
            {
                return false;
            }

            // Reading the record marshals its function pointers into Reachable and Destroy
            // delegates.
            xtl_reachability_s rs = (xtl_reachability_s)Marshal.PtrToStructure(reachability_peer, typeof(xtl_reachability_s));
            // A return of 0 from the native check means the host is reachable.
            bool result = (rs.reachable(reachability_peer) == 0);
            // Destroy is called once per created record, after the check, and the pointer is not
            // used again.
            rs.destroy(reachability_peer);
            LogManager.Instance.LogInfo(String.Format("Audio.Reachability::ReachabilityForHost reachable={0}", result));
            return result;
        }
        private int AudioClientReachabilityCreate(ref IntPtr reachability_peer, XtlTransportMode mode, String host, IntPtr log_callback, IntPtr log_callback_ctx)
        {
            // Without proxy information the native create is not called and -1 is returned, which
            // ReachabilityForHost reports as unreachable.
            IntPtr proxy_info_ptr = ProxyHelper.GetProxyInfoPtr(host); //we get a proxy info pointer from our call here
            if (proxy_info_ptr == IntPtr.Zero)
                return -1;
            else
                return xtl_reachability_create(ref reachability_peer, mode, host, proxy_info_ptr, log_callback, log_callback_ctx); // we pass the proxy info pointer
        }

        /// <summary>
        /// For example, serviceName("h:5000", 2) gives "h:5000[2]"; AudioResult splits on '[' and
        /// ']' to recover both parts.
        /// </summary>
        public static String serviceName(String host, int mode)
        {
            return String.Format("{0}[{1}]", host, mode);
        }

        private void RLogCallback(audio_client_loglevel_t level, String msg, IntPtr ctx)
        {
            // Prefixes each native message with the current Win32 thread ID.
            String ourMsg = String.Format("Audio Reachability ({0})::{1}", NativeHelper.GetCurrentWin32ThreadId(), msg);

            // Trace, debug and info map to LogInfo, warning maps to LogWarning, and error, fatal
            // and any unlisted level map to LogError.
            switch (level)
            {
                case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_TRACE:              // log_trace
                    LogManager.Instance.LogInfo(ourMsg);
                    break;
                case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_DEBUG:              // log_debug
                    LogManager.Instance.LogInfo(ourMsg);
                    break;
                case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_INFO:               // log_info
                    LogManager.Instance.LogInfo(ourMsg);
                    break;
                case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_WARNING:            // log_warning
                    LogManager.Instance.LogWarning(ourMsg);
                    break;
                case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_ERROR:              // log_error
                    LogManager.Instance.LogError(ourMsg);
                    break;
                case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_FATAL:              // log_fatal
                    LogManager.Instance.LogError(ourMsg);
                    break;
                default:
                    LogManager.Instance.LogError(ourMsg);
                    break;
            }
        }
    }
}
