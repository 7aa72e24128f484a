/*
 * Configures and starts the process-wide Chromium Embedded Framework runtime through CefSharp, and
 * removes browsers on shutdown. InitializeSettings builds one CefSettings object with the cache
 * path, a Japanese locale when it applies, a user agent suffix, log severity and an optional
 * remote debugging port. It then initializes CEF on the UI thread through UIRunner, and skips that
 * step when CEF is already running.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;
using RenveDex.Managers;
using CefSharp;

namespace RenveDex.Helpers
{
    public class JSCEFHelper
    {
        #region Public APIs

        public static void InitializeSettings(string cachePath, int debugPort = 0)
        {
            // Turns on CefSharp's legacy binding, so objects registered by JsCallbackHelper appear
            // in pages without a JavaScript bind call; it has to be set before any browser is
            // created.
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;

            CefSettings settings = new CefSettings
            {
                CachePath = cachePath
            };

            try
            {
                CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
                LogManager.Instance.LogInfo("JSCEFHelper:: current culture = ", currentCulture.Name);

                // Only an exact ja-JP culture switches CEF to the ja locale; other cultures keep
                // CEF's default, and a failed culture lookup is logged without stopping startup.
                if (new CultureInfo(JapanCultureInfo).Equals(currentCulture))
                {
                    settings.Locale = JapanTwoLetterISOLanguageName;
                }
            }
            catch (System.Exception e)
            {
                LogManager.Instance.LogError("JSCEFHelper:: setting locale failed, exception = ", e.Message);
            }
            
            settings.UserAgent = $"{settings.UserAgent} Hosted Win CEF Chrome/3.3 ({Environment.OSVersion})";
            settings.SetOffScreenRenderingBestPerformanceArgs();

            if (!ConfigManager.AppSettings.EnableCEFLogging)
            {
                settings.LogSeverity = LogSeverity.Disable;
            }

            // The port is used only within 1024 to 65535; the default of 0, for example, leaves
            // remote debugging off.
            if (debugPort >= MinCefDebugPort && debugPort <= MaxCefDebugPort)
            {
                LogManager.Instance.LogInfo("JSCEFHelper:: set debugger port");
                settings.RemoteDebuggingPort = debugPort;
            }

            LogManager.Instance.LogInfo("JSCEFHelper:: dispatch init Cef");
            UIRunner.Instance.Invoke(DispatcherPriority.Normal, () =>
            {
                try
                {
                    // Repeated calls only write a log line, because an initialized CEF is left as
                    // it is.
                    if (!Cef.IsInitialized)
                    {
                        Cef.Initialize(settings, true, null);
                        LogManager.Instance.LogInfo("JSCEFHelper:: successfully init Cef");
                    }
                    else
                    {
                        LogManager.Instance.LogInfo("JSCEFHelper:: Cef is already initialized");
                    }
                }
                catch (System.Exception e)
                {
                    LogManager.Instance.LogError("JSCEFHelper:: failed to init Cef, exception = ", e.ToString());
                }
            });
        }

        public static void ShutDownCef()
        {
            JSInjectionHelper.RemoveAllBrowsers();
        }

        #endregion

        #region Private

        private const int MinCefDebugPort = 1024;
        private const int MaxCefDebugPort = 65535;
        private const string JapanCultureInfo = "ja-JP";
        private const string JapanTwoLetterISOLanguageName = "ja";

        #endregion
    }
}
