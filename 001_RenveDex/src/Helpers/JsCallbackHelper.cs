/*
 * Exposes .NET handler objects to JavaScript under fixed window names by binding them into
 * CefSharp browsers. The main browser gets the main, session, push and feedback handlers, and a
 * meeting browser gets the meeting handler. The shared registration adds the token, storage,
 * home-loaded and desktop handlers to a browser. Each handler is a single static instance, so
 * every browser it is bound in calls into the same object and shares whatever state that object
 * keeps.
 */
using System.Windows;
using CefSharp;

namespace RenveDex.Helpers
{
    public class JsCallbackHelper
    {  
        private const string LoggerCallbackName = "winLogCallback";
        private const string PushCallbackName = "winPushCallback";
        private const string SessionCallbackName = "winSessionCallback";
        private const string TokenCallbackName = "winTokenCallback";
        private const string StorageCallbackName = "winStorageCallback";
        private const string DesktopCallbackName = "winDesktopCallback";
        private const string FeedbackCallbackName = "winFeedbackCallback";
        private const string HomeLoadedCallbackName = "winHomeLoadedCallback";
        private const string MainBrowserCallbackName = "winMainBrowserCallback";
        private const string MeetingBrowserCallbackName = "winMeetingBrowserCallback";
        
        /// <summary>
        /// Created once, when the class is first used; this class never assigns these fields again.
        /// </summary>
        private static PushCallback _pushCallback = new PushCallback();
        private static JsSessionCallbackHelper _sessionCallbackHelper = new JsSessionCallbackHelper();
        private static JsTokenCallbackHelper _tokenCallbackHelper = new JsTokenCallbackHelper();
        private static JsStorageCallbackHelper _storageCallbackHelper = new JsStorageCallbackHelper();
        private static JsDesktopCallbackHelper _desktopCallbackHelper = new JsDesktopCallbackHelper();
        private static JSFeedbackHelper _feedbackCallbackHelper = new JSFeedbackHelper();
        private static HomeLoadedCallback _homeLoadedCallback = new HomeLoadedCallback();
        private static JsMainBrowserCallbackHelper _mainBrowserCallbackHelper = new JsMainBrowserCallbackHelper();
        private static JsMeetingBrowserCallbackHelper _meetingBrowserCallbackHelper = new JsMeetingBrowserCallbackHelper();

        public static void RegisterMainBrowserCallbacks(IWebBrowser browser)
        {
            RegisterAsyncJsObject(browser, MainBrowserCallbackName, _mainBrowserCallbackHelper);
            RegisterAsyncJsObject(browser, SessionCallbackName, _sessionCallbackHelper);
            RegisterAsyncJsObject(browser, PushCallbackName, _pushCallback);
            RegisterAsyncJsObject(browser, FeedbackCallbackName, _feedbackCallbackHelper);
        }

        public static void RegisterMeetingBrowserCallbacks(IWebBrowser browser)
        {
            RegisterAsyncJsObject(browser, MeetingBrowserCallbackName, _meetingBrowserCallbackHelper);
        }

        public static void RegisterBrowserSharedCallbacks(IWebBrowser browser)
        {
            RegisterAsyncJsObject(browser, TokenCallbackName, _tokenCallbackHelper);
            // Storage and home-loaded use the synchronous binding, so page calls can read return
            // values directly; the others use the async binding, where each call returns a Promise
            // to the page.
            RegisterJsObject(browser, StorageCallbackName, _storageCallbackHelper);
            RegisterJsObject(browser, HomeLoadedCallbackName, _homeLoadedCallback);
            RegisterAsyncJsObject(browser, DesktopCallbackName, _desktopCallbackHelper);
        }

        /// <summary>
        /// In CefSharp's legacy binding, objects must be registered before the underlying browser
        /// is created, so the Register methods have to run before the browser starts loading.
        /// </summary>
        private static void RegisterAsyncJsObject(IWebBrowser browser, string jsObjectName, object dotNetObject)
        {
            browser.RegisterAsyncJsObject(jsObjectName, dotNetObject);
        }

        private static void RegisterJsObject(IWebBrowser browser, string jsObjectName, object dotNetObject)
        {
            browser.RegisterJsObject(jsObjectName, dotNetObject);
        }
    }
}
