/*
 * Supplies proxy details for outgoing connections and routes native log output into the app log. A
 * proxy is found in three ways: once at type load for the identity sign-in URL (ProxyServer,
 * ProxyPortNumber, WebProxy), per destination through ProxyManager.TryGetProxy (GetWebProxy), and
 * per URL through WebRequest.DefaultWebProxy into a proxy_params struct that GetProxyInfoPtr
 * copies into unmanaged memory for the native AudioClient library. Proxy credentials always come
 * from ProtectedStorageHelper. Native log callbacks format a message on the calling thread and
 * queue it to a dedicated dispatcher thread that writes it through LogManager.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;

using RenveDex.Audio;
using RenveDex.AudioSingleton;
using RenveDex.Managers;

namespace RenveDex.Helpers
{
    public class ProxyHelper
    {
        /// <summary>
        /// Values are matched by number against what the native proxy functions return, starting at
        /// PROXY_OK = 0, so inserting or reordering members changes how results are read.
        /// </summary>
        public enum proxy_result_t
        {
            PROXY_OK = 0,
            PROXY_ERR_NO_MEM,
            PROXY_ERR_INVALID_ARG,
            PROXY_ERR_HTTP_SERVICE_FAILURE,
            PROXY_ERR_INTERNAL_ERROR,
            PROXY_ERR_NO_PROXIES_FOUND,
            PROXY_ERR_UNKNOWN,
        }

        public enum Scheme
        {
            PROXY_SCHEME_DIRECT = 0,
            PROXY_SCHEME_WPAD,  /** WPAD not implemented on Windows */
            PROXY_SCHEME_PAC,   /** PAC files not implemented on Windows */
            PROXY_SCHEME_HTTP,
            PROXY_SCHEME_SOCKS
        }

        /// <summary>
        /// C# structs default to sequential layout, so this field order is the layout
        /// Marshal.StructureToPtr writes in GetProxyInfoPtr; reordering fields changes what native
        /// code reads.
        /// </summary>
        public struct proxy_params
        {
            public string server;
            public Int16 port;
            public Scheme scheme;
            public string username;
            public string password;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate proxy_result_t proxy_params_for_url_func(
                [MarshalAs(UnmanagedType.LPWStr)] string url,
                IntPtr p);

        [DllImport("AudioClient", CallingConvention = CallingConvention.Cdecl)]
        public static extern proxy_result_t proxy_params_for_url_win32(
                [MarshalAs(UnmanagedType.LPWStr)] string url,
                IntPtr p);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void proxy_params_for_url_func_free(IntPtr p);

        [DllImport("AudioClient", CallingConvention = CallingConvention.Cdecl)]
        public static extern void proxy_params_free_win32(IntPtr p);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int set_proxy_logger_func(
                IntPtr log_callback,
                IntPtr log_callback_ctx);

        [DllImport("AudioClient", CallingConvention = CallingConvention.Cdecl)]
        public static extern int set_proxy_logger(
                IntPtr log_callback,
                IntPtr log_callback_ctx);

        // Proxy info for relay sign in
        static Uri relayUri = new Uri(ConfigManager.AppSettings.IdentitySignInUrl);
        /// <summary>
        /// These static initializers run once, when the class is first used, so ProxyServer and
        /// ProxyPortNumber describe the proxy in effect at that moment and do not follow later
        /// system changes.
        /// </summary>
        static Uri tempUri = WebRequest.DefaultWebProxy.GetProxy(relayUri);
        /// <summary>
        /// GetProxy returns the destination itself when no proxy applies, so equality with relayUri
        /// means a direct connection and proxyUri stays null.
        /// </summary>
        static Uri proxyUri = tempUri.Equals(relayUri) ? null : tempUri;
        static IntPtr proxy_ptr = IntPtr.Zero;

        /// <summary>
        /// The callbacks below queue every log write onto this one thread instead of calling
        /// LogManager on the native caller's thread.
        /// </summary>
        static EvmevoDispatcherThread loggingDispatchThread = new EvmevoDispatcherThread("BCLoggingDispatchThread", ThreadPriority.Normal);

        /// <summary>
        /// Held in static fields so the delegates stay reachable while native code may call the
        /// function pointers that GetLoggingCallback makes from them.
        /// </summary>
        static Logger.log_callback_t loggingDelegateSingleton = new Logger.log_callback_t(BCLogCallbackSingleton);
        static AudioClientLogCallback loggingDelegate = new AudioClientLogCallback(BCLogCallback);

        static void BCLogCallbackSingleton(AudioSingleton.loglevel_t level, string msg, IntPtr ctx)
        {
            // The Win32 thread id is read here, on the native caller's thread; read inside the
            // lambda it would be the dispatch thread's id.
            string logMessage = string.Format("EvmevoCommon ({0})::{1}", NativeHelper.GetCurrentWin32ThreadId(), msg);
            // BeginInvoke queues and returns at once, so the native caller does not wait on
            // logging; levels not listed in the switch produce no entry.
            loggingDispatchThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => 
            {
                switch (level)
                {
                case AudioSingleton.loglevel_t.LOGGER_INFO:
                    {
                        LogManager.Instance.LogInfo(logMessage);
                        break;
                    }
                case AudioSingleton.loglevel_t.LOGGER_WARNING:
                    {
                        LogManager.Instance.LogWarning(logMessage);
                        break;
                    }
                case AudioSingleton.loglevel_t.LOGGER_ERROR:
                case AudioSingleton.loglevel_t.LOGGER_FATAL:
                    {
                        LogManager.Instance.LogError(logMessage);
                        break;
                    }
                }
            }));
        }

        static void BCLogCallback(audio_client_loglevel_t level, string msg, IntPtr ctx)
        {
            string logMessage = string.Format("EvmevoCommon ({0})::{1}", NativeHelper.GetCurrentWin32ThreadId(), msg);
            loggingDispatchThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                switch (level)
                {
                case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_INFO:
                    {
                        LogManager.Instance.LogInfo(logMessage);
                        break;
                    }
                case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_WARNING:
                    {
                        LogManager.Instance.LogWarning(logMessage);
                        break;
                    }
                case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_ERROR:
                case audio_client_loglevel_t.AUDIO_CLIENT_LOG_LEVEL_FATAL:
                    {
                        LogManager.Instance.LogError(logMessage);
                        break;
                    }
                }
            }));
        }

        public static bool ProxyServerAvailable()
        {
            return !String.IsNullOrEmpty(ProxyServer);
        }

        public static bool ProxyAuthAvailable()
        {
            // Counts as available only when a proxy server was resolved and a user name is stored;
            // the password is not checked.
            return ProxyServerAvailable() && !String.IsNullOrEmpty(ProxyUserName);
        }

        public static IntPtr GetLoggingCallback()
        {
            if (loggingDelegate == null)
                return IntPtr.Zero;

            // With the singleton audio client off, BCLogCallback and its audio_client_loglevel_t
            // levels are used; otherwise BCLogCallbackSingleton.
            if (!FeatureManager.Instance.GetIsSingletonAudioClientEnabled())
                return Marshal.GetFunctionPointerForDelegate(loggingDelegate);

            return Marshal.GetFunctionPointerForDelegate(loggingDelegateSingleton);
        }

        public static string ProxyUserName
        {
            get 
            {
                // The credentials the proxy settings window saved.
                return ProtectedStorageHelper.ProxyUserName ?? String.Empty;
            }
        }
        public static string ProxyPassword
        {
            get 
            {
                return ProtectedStorageHelper.ProxyPassword ?? String.Empty;
            }
        }

        public static string ProxyServer
        {
            get
            {
                // Null when proxyUri was found to be direct at type load; ProxyServerAvailable and
                // WebProxy take that to mean no proxy.
                return (proxyUri == null) ? null : proxyUri.Host;
            }
        }

        public static int ProxyPortNumber
        {
            get
            {
                return (proxyUri == null) ? 0 : proxyUri.Port;
            }
        }

        public static WebProxy WebProxy
        {
            get
            {
                WebProxy proxy = null;

                // Returns null when no proxy server was resolved; credentials are attached only
                // when a user name is stored, and the password may be empty.
                if (!String.IsNullOrEmpty(ProxyServer))
                {
                    proxy = new WebProxy(ProxyServer, ProxyPortNumber);

                    if (!String.IsNullOrEmpty(ProxyUserName))
                    {
                        proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPassword);
                    }
                }

                return proxy;
            }
        }

        # region Using the EvmevoCommon library's own proxy resolving logic
        static public IWebProxy GetWebProxy(Uri destinationUri)
        {
            // Null is returned for a null destination, a direct scheme, or any result other than
            // PROXY_OK, so one null covers all three cases.
            IWebProxy webProxy = null;

            if (destinationUri == null)
            {
                LogManager.Instance.LogInfo("ProxyHelper:: destinationUri is null");
                return webProxy;
            }


            proxy_param_t proxyInfo;
            proxy_result_t proxyResult = ProxyManager.TryGetProxy(destinationUri.ToString(), out proxyInfo);
            if (proxyResult == proxy_result_t.PROXY_OK)
            {
                if (proxyInfo.scheme == proxy_scheme_t.PROXY_SCHEME_DIRECT)
                {
                    LogManager.Instance.LogInfo("ProxyHelper:: No proxy detected.");
                }
                else
                {
                    webProxy = new WebProxy(proxyInfo.server, proxyInfo.port);
                    if (!String.IsNullOrEmpty(ProxyUserName))
                    {
                        webProxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPassword);
                    }
                }
            }
            else
            {
                LogManager.Instance.LogInfo("ProxyHelper:: proxy result not ok, return null, result = ", proxyResult.ToString());
            }

            return webProxy;
        }
        # endregion

        # region Using the native side proxy resolving logic
        public static IntPtr GetProxyInfoPtr(string url)
        {
            proxy_params proxyInfo = ProxyHelper.GetProxyInfo(url);

            // The block is sized for proxy_params and filled by StructureToPtr; nothing frees it
            // here, so the caller owns it and the strings marshaled into it.
            IntPtr proxInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(proxy_params)));

            Marshal.StructureToPtr(proxyInfo, proxInfoPtr, false);

            return proxInfoPtr;
        }

        public static proxy_params GetProxyInfo(string url)
        {
            if (url.StartsWith("wss://"))
            {
                url = url.Replace("wss://", "https://");
            }
            else if (url.StartsWith("ws://"))
            {
                url = url.Replace("ws://", "http://");
            }

            Uri destinationUri = new Uri(url); 
            proxy_params proxyInfo = new proxy_params();

            IWebProxy webProxy = WebRequest.DefaultWebProxy;
            // When bypassed, only scheme is set; server, username and password stay null and port
            // stays 0.
            if (webProxy.IsBypassed(destinationUri))
            {
                // flag for no proxy detected, or it'll fallback to authdetect in native code
                proxyInfo.scheme = Scheme.PROXY_SCHEME_DIRECT;
                return proxyInfo;
            }
            else
            {
                Uri proxyUri = webProxy.GetProxy(destinationUri);
                // Every destination that is not bypassed is reported as an HTTP proxy, never
                // SOCKS.
                proxyInfo.scheme = Scheme.PROXY_SCHEME_HTTP;
                proxyInfo.username = ProxyHelper.ProxyUserName;
                proxyInfo.password = ProxyHelper.ProxyPassword;
                proxyInfo.server = proxyUri.Host;
                // Port is narrowed to Int16: ports up to 32767 pass through, while a higher one
                // such as 40000 wraps to -25536.
                proxyInfo.port = (Int16)proxyUri.Port;

                return proxyInfo;
            }
        }
        # endregion

    }
}
