/*
 * Wraps native proxy lookup functions so managed code can query proxy settings for a URL and log
 * each call. The static constructor binds the lookup, free and logger-registration delegates to
 * ProxyHelper functions and registers a logging callback. Because a static constructor runs before
 * any static member is used, TryGetProxy and the wrappers always find the delegates set.
 * TryGetProxy owns its unmanaged buffer only for the length of one call, while the two wrappers
 * act on pointers supplied and owned by their caller.
 */
using RenveDex.Helpers;
using System;
using System.Runtime.InteropServices;
using static RenveDex.Helpers.ProxyHelper;

namespace RenveDex.Managers
{

    public class ProxyManager
    {

        private static ProxyHelper.proxy_params_for_url_func proxyParamsForUrlCallback;
        private static ProxyHelper.proxy_params_for_url_func_free proxyParamsForUrlFuncFreeCallback;
        private static ProxyHelper.set_proxy_logger_func setLogger;

        static ProxyManager()
        {
#pragma warning disable 0618

            proxyParamsForUrlCallback = ProxyHelper.proxy_params_for_url_win32;
            proxyParamsForUrlFuncFreeCallback = ProxyHelper.proxy_params_free_win32;
            setLogger = ProxyHelper.set_proxy_logger;
#pragma warning restore 0618

            setLogger(GetLoggingCallback(), IntPtr.Zero);
        }

        public static proxy_result_t loggingWrapper(string url, IntPtr p)
        {
            LogManager.Instance.LogInfo(string.Format("ProxyManager::calling proxyParamsForUrlCallback with url:{0} to pointer:{1}", url, p), true);
            var result = proxyParamsForUrlCallback(url, p);
            // The struct is read back only for logging; the native result is returned unchanged
            // and the caller keeps ownership of the pointer.
            var proxy = (proxy_param_t)Marshal.PtrToStructure(p, typeof(proxy_param_t));
            // The server field itself is not written to the log; only port, scheme and the result
            // are.
            LogManager.Instance.LogInfo(string.Format("ProxyManager::called proxyParamsForUrlCallback returning server:{0}, port:{1}, scheme:{2} with q result {3}", "XXXX", Convert.ToString(proxy.port), proxy.scheme.ToString(), result.ToString()));
            return result;
        }

        /// <summary>
        /// Try Get Proxy for the SDK
        /// </summary>
        /// <param name="url"></param>
        /// <param name="proxy"></param>
        /// <returns> Result</returns>
        public static proxy_result_t TryGetProxy(string url, out proxy_param_t proxy)
        {
            IntPtr pointerToProxyStruct = IntPtr.Zero;
            // If anything throws before the native call returns, the caller gets PROXY_ERR_UNKNOWN
            // together with a default proxy struct.
            proxy_result_t result = proxy_result_t.PROXY_ERR_UNKNOWN;
            try
            {
                var defaultProxy = new proxy_param_t();
                // The buffer is sized from the marshaled layout of proxy_param_t and seeded with a
                // default struct, so the native call starts from default field values.
                pointerToProxyStruct = Marshal.AllocHGlobal(Marshal.SizeOf(defaultProxy));
                Marshal.StructureToPtr(defaultProxy, pointerToProxyStruct, false);
                LogManager.Instance.LogInfo(string.Format("ProxyManager::calling TryGetProxy with url:{0} to pointer:{1}", url, pointerToProxyStruct), true);
                result = proxyParamsForUrlCallback(url, pointerToProxyStruct);
                proxy = (proxy_param_t)Marshal.PtrToStructure(pointerToProxyStruct, typeof(proxy_param_t));
                LogManager.Instance.LogInfo(string.Format("ProxyManager::called TryGetProxy returning server:{0}, port:{1}, scheme:{2} with a result:{3}", "XXXX", proxy.port, proxy.scheme.ToString(), result.ToString()));
            }
            catch (Exception e)
            {
                proxy = new proxy_param_t();
                LogManager.Instance.LogInfo(string.Format("ProxyManager::calling TryGetProxy with url:{0} to pointer:{1}, err ={2}", url, pointerToProxyStruct, e.Message));
            }
            finally
            {
                // Freed in finally on both the success and exception paths, so the unmanaged
                // buffer never outlives the call; proxy already holds a managed copy of its
                // contents.
                if (pointerToProxyStruct != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pointerToProxyStruct);
                }
            }

            return result;
        }
        public static void loggingWraperFree(IntPtr p)
        {
            LogManager.Instance.LogInfo(string.Format("ProxyManager::calling proxyParamsForUrlFuncFreeCallback to pointer:{0}", p), true);
            proxyParamsForUrlFuncFreeCallback(p);
        }
    }
}
