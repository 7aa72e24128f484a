// Stand-in for the CefSharp embedded browser (CefSharp and CefSharp.Core, 57-63-style API): only the members this
// project calls, plus the handler interfaces its handlers implement. An embedded browser is a renderer: here no
// browser process starts, no page is rendered, no script runs and no browser event is raised; a script evaluation
// answers with an unsuccessful response. The global cookie manager keeps its cookies in memory.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser : IDisposable
    {
        string Address { get; }
        bool IsBrowserInitialized { get; }
        IKeyboardHandler KeyboardHandler { get; set; }
        ILifeSpanHandler LifeSpanHandler { get; set; }
        IContextMenuHandler MenuHandler { get; set; }
        IRequestHandler RequestHandler { get; set; }
        event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        event EventHandler<LoadErrorEventArgs> LoadError;
        event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        IBrowser GetBrowser();
        bool Focus();
    }

    public static class WebBrowserExtensions
    {
        private static readonly IFrame unrenderedFrame = new UnrenderedFrame();

        /// <summary>
        /// Gives back the one shared unrendered frame for any browser, even one that is null.
        /// CefSharp instead takes the main frame from the control's IBrowser and throws when there
        /// is none.
        /// </summary>
        public static IFrame GetMainFrame(this IWebBrowser browser) => unrenderedFrame;

        // Nothing is rendered, so there is no page to reload, edit or inspect and no script to bind objects into.
        public static void Reload(this IWebBrowser browser, bool ignoreCache) { }
        public static void Copy(this IWebBrowser browser) { }
        public static void Cut(this IWebBrowser browser) { }
        public static void Paste(this IWebBrowser browser) { }
        public static void ShowDevTools(this IWebBrowser browser) { }
        public static void RegisterJsObject(this IWebBrowser browser, string name, object objectToBind) { }
        public static void RegisterAsyncJsObject(this IWebBrowser browser, string name, object objectToBind) { }
    }

    public interface IBrowser { }

    public interface IFrame
    {
        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }

    internal sealed class UnrenderedFrame : IFrame
    {
        public Task<JavascriptResponse> EvaluateScriptAsync(string script) =>
            Task.FromResult(new JavascriptResponse { Success = false, Message = "No page is rendered." });
    }

    public interface IRequest
    {
        string Url { get; }
    }

    public class JavascriptResponse
    {
        public string Message { get; set; }
        public bool Success { get; set; }
        public object Result { get; set; }
    }

    public interface IKeyboardHandler
    {
        bool OnPreKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
        bool OnKeyEvent(IWebBrowser browserControl, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
    }

    public interface IRequestHandler
    {
        bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect);
        bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture);
        void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status);
    }

    // Lets every navigation and tab open go ahead and does nothing when a render process ends.
    public class DefaultRequestHandler : IRequestHandler
    {
        public virtual bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect) => false;
        public virtual bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture) => false;
        public virtual void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status) { }
    }

    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
        void OnAfterCreated(IWebBrowser browserControl, IBrowser browser);
        bool DoClose(IWebBrowser browserControl, IBrowser browser);
        void OnBeforeClose(IWebBrowser browserControl, IBrowser browser);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IPopupFeatures { }
    public interface IWindowInfo { }
    public interface IContextMenuParams { }
    public interface IRunContextMenuCallback { }

    public interface IMenuModel
    {
        bool Clear();
    }

    public enum CefMenuCommand { }

    public interface IBrowserSettings
    {
        CefState FileAccessFromFileUrls { get; set; }
        CefState UniversalAccessFromFileUrls { get; set; }
    }

    public class BrowserSettings : IBrowserSettings
    {
        public CefState FileAccessFromFileUrls { get; set; }
        public CefState UniversalAccessFromFileUrls { get; set; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(int httpStatusCode) { HttpStatusCode = httpStatusCode; }
        public int HttpStatusCode { get; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(CefErrorCode errorCode, string errorText, string failedUrl)
        {
            ErrorCode = errorCode;
            ErrorText = errorText;
            FailedUrl = failedUrl;
        }

        public CefErrorCode ErrorCode { get; }
        public string ErrorText { get; }
        public string FailedUrl { get; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading) { IsLoading = isLoading; }
        public bool IsLoading { get; }
    }

    public enum CefState { Default, Enabled, Disabled }

    public enum CefErrorCode { Aborted = -3 }

    [Flags]
    public enum CefEventFlags { ShiftDown = 1 << 1, ControlDown = 1 << 2, AltDown = 1 << 3 }

    public enum KeyType { RawKeyDown, KeyUp, Char }

    public enum LogSeverity { Disable = 99 }

    public enum WindowOpenDisposition { }

    public enum CefTerminationStatus { }

    public class CefSettings
    {
        public string CachePath { get; set; }
        public string Locale { get; set; }
        public string UserAgent { get; set; }
        public LogSeverity LogSeverity { get; set; }
        public int RemoteDebuggingPort { get; set; }

        // Nothing is rendered off screen here, so there are no renderer switches to set.
        public void SetOffScreenRenderingBestPerformanceArgs() { }
    }

    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
    }

    public interface IBrowserProcessHandler { }

    public static class Cef
    {
        private static readonly ICookieManager globalCookieManager = new MemoryCookieManager();

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The settings, dependency check and process handler are ignored. The call only sets
        /// IsInitialized, so the first call returns true and every later one returns false.
        /// </summary>
        public static bool Initialize(CefSettings settings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler)
        {
            if (IsInitialized)
                return false;
            IsInitialized = true;
            return true;
        }

        public static ICookieManager GetGlobalCookieManager() => globalCookieManager;
    }

    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public bool Secure { get; set; }
        public bool HttpOnly { get; set; }
        public DateTime? Expires { get; set; }
    }

    public interface ICookieManager
    {
        bool SetCookie(string url, Cookie cookie);
        bool DeleteCookies(string url, string name);
        Task<List<Cookie>> VisitAllCookiesAsync();
    }

    internal sealed class MemoryCookieManager : ICookieManager
    {
        private readonly List<Cookie> cookies = new List<Cookie>();

        /// <summary>
        /// Stores the caller's Cookie object itself and fills its empty Domain with the url's host,
        /// so the caller sees that change. A stored cookie with the same domain and name is
        /// replaced. CefSharp copies the cookie into the browser's store instead.
        /// </summary>
        public bool SetCookie(string url, Cookie cookie)
        {
            Uri uri;
            if (cookie == null || !Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;
            if (string.IsNullOrEmpty(cookie.Domain))
                cookie.Domain = uri.Host;
            lock (cookies)
            {
                cookies.RemoveAll(c => c.Domain == cookie.Domain && c.Name == cookie.Name);
                cookies.Add(cookie);
            }
            return true;
        }

        // An empty url deletes on every host and an empty name every cookie of the host; a bare domain counts as the host.
        public bool DeleteCookies(string url, string name)
        {
            Uri uri;
            var host = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Host : url;
            lock (cookies)
                cookies.RemoveAll(c => (string.IsNullOrEmpty(host) || c.Domain == host) && (string.IsNullOrEmpty(name) || c.Name == name));
            return true;
        }

        /// <summary>
        /// Expired cookies are dropped only here: one whose Expires is before DateTime.UtcNow is
        /// removed, while one with no Expires is kept. The returned list is a new list, but it
        /// holds the same Cookie objects that are stored.
        /// </summary>
        public Task<List<Cookie>> VisitAllCookiesAsync()
        {
            lock (cookies)
            {
                cookies.RemoveAll(c => c.Expires < DateTime.UtcNow);
                return Task.FromResult(new List<Cookie>(cookies));
            }
        }
    }
}
