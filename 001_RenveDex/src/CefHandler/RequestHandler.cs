namespace RenveDex.CefHandler {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using RenveDex.Events;
    using RenveDex.Helpers;
    using RenveDex.Managers;

    using CefSharp;

    /// <summary>
    /// Manages causes when to open a new browser
    /// </summary>
    public class RequestHandler: DefaultRequestHandler {
        /// <summary>
        /// Stays null when the configured sign-in URL cannot be parsed; OnBeforeBrowse then skips
        /// the sign-in check and lets every navigation through.
        /// </summary>
        private static readonly string signinHost;

        /// <summary>
        /// Initializes static members of the <see cref="RequestHandler"/> class
        /// Creates a static readonly copy of the host of AppSettings.IdentitySignInUrl
        /// for easier and faster operations in OnBeforeBrowse method.
        /// </summary>
        static RequestHandler() {
            // A static constructor that throws would make the type unusable and fail every handler
            // construction, so the parse failure is only logged.
            try { 
                var uri = new Uri(ConfigManager.AppSettings.IdentitySignInUrl);
                // Lower-cased once here so OnBeforeBrowse can compare it against a lower-cased URL
                // without repeating the work per request.
                signinHost = uri.Host.ToLowerInvariant();
            } catch(Exception e) {
                LogManager.Instance.LogError("RequestHandler:: IdentitySignInUrl is not a valid uri, ex = ", e.Message);
            }
        }
      
        /// <summary>
        /// Check the URL against the sign-in host, log the app out and cancel the navigation if it matches
        /// </summary>
        /// <param name="browserControl">browserControl</param>
        /// <param name="browser">browser</param>
        /// <param name="frame">frame</param>
        /// <param name="request">request</param>
        /// <param name="isRedirect">isRedirect</param>
        /// <returns>true if the navigation is cancelled</returns>
        public override bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect) {
            // This is a substring match over the whole URL, so a URL that carries the sign-in host
            // in its path or query also counts as going to the sign-in page.
            if(signinHost != null && request.Url != null && request.Url.ToLowerInvariant().Contains(signinHost)) {
                LogManager.Instance.LogError("RequestHandler::OnBeforeBrowse:: Webview wants to navigate to the signin page, sends LogoutAppEvent");
                // The logout is forced because the view reaching the sign-in page means the web
                // session has ended on its side.
                EventManager.Instance.Send(new LogoutAppEvent { IsForced = true });
                // Returning true cancels the navigation, so the sign-in page never loads inside
                // the embedded view.
                return true;
            }

            LogManager.Instance.LogInfo("RequestHandler::OnBeforeBrowse:: Webview wants to navigate to ", request.Url ?? String.Empty);

            return base.OnBeforeBrowse(browserControl, browser, frame, request, isRedirect);
        }
        
        /// <summary>
        /// Manage openning new url, open them to the default user's browser
        /// </summary>
        /// <param name="browserControl">browserControl</param>
        /// <param name="browser">browser</param>
        /// <param name="frame">frame</param>
        /// <param name="targetUrl">targetUrl</param>
        /// <param name="targetDisposition">targetDisposition</param>
        /// <param name="userGesture">userGesture</param>
        /// <returns>true if the browser is handled here</returns>
        public override bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture) {
            LogManager.Instance.LogInfo("RequestHandler::OnOpenUrlFromTab:: Send it to the user's default browser");
            Uri targetUri;
            // Only absolute http, https and mailto URLs reach the shell. A relative string, a file
            // path or any other scheme is refused, because Process.Start would run it as a local
            // command or file.
            if (!Uri.TryCreate(targetUrl, UriKind.Absolute, out targetUri) ||
                (targetUri.Scheme != Uri.UriSchemeHttp && targetUri.Scheme != Uri.UriSchemeHttps && targetUri.Scheme != Uri.UriSchemeMailto)) {
                LogManager.Instance.LogWarning("RequestHandler::OnOpenUrlFromTab:: Refusing to open a non-web url");
                // Still returns true, so a refused URL never opens a new tab or popup inside the
                // client.
                return true;
            }
            // Process.Start hands the URL to the shell, which opens the user's default browser or
            // mail client.
            Process.Start(targetUrl);
            // Always true, so no new-tab link ever opens inside the embedded browser.
            return true;
        }

    }
    
    /// <summary>
    /// Static callbacks for the main browser
    /// </summary>
    public class MainBrowserRequestHandler : RequestHandler {

        /// <summary>
        /// Main browser callback for terminated process. We consider this a crash, so we log it, send metrics 
        /// and recreate the browser
        /// </summary>
        /// <param name="browserControl">browserControl</param>
        /// <param name="browser">browser</param>
        /// <param name="status">status</param>
        public override void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status) {
            // The address is read before any recreation starts, so the log entry and the recreate
            // event both name the page that crashed.
            string friendlyMessage = String.Format("Main browser with URL {0} crashed; termination status: {1}", browserControl.Address, status);
            KeyValuePair<string, string> exceptionKvp = new KeyValuePair<string, string>("exception", "Main browser crash");
            KeyValuePair<string, string> messageKvp = new KeyValuePair<string, string>("message", friendlyMessage);

            LogManager.Instance.LogError("MainBrowserRequestHandler::OnRenderProcessTerminated:: ", friendlyMessage);
            base.OnRenderProcessTerminated(browserControl, browser, status);

            LogManager.Instance.LogInfo("MainBrowserRequestHandler::OnRenderProcessTerminated:: Submitting the crash metrics...");
            var attributes = new List<KeyValuePair<string, string>> { exceptionKvp, messageKvp };
            MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.ExpressWebviewProcessTerminated, attributes);
            
            LogManager.Instance.LogInfo("MainBrowserRequestHandler::OnRenderProcessTerminated:: Attempting to recreate the browser after the crash...");
            // The new view is created at the crashed view's address, so the user comes back to the
            // same page.
            EventManager.Instance.Send(new ReCreateMainWebViewEvent { Address = browserControl.Address });
        }
    }
    
    /// <summary>
    /// Static callbacks for a meeting browser
    /// </summary>
    public class MeetingBrowserRequestHandler: RequestHandler {

        /// <summary>
        /// Meeting browser callback for terminated process. We consider this a crash, so we log it, send metrics 
        /// and recreate the browser
        /// This needs to run on UI thread
        /// </summary>
        /// <param name="browserControl">browserControl</param>
        /// <param name="browser">browser</param>
        /// <param name="status">status</param>
        public override void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status) {
            // Unlike the main browser handler, all work here is queued to the UI thread and runs
            // later. The callback returns before the crash is logged or the view is recreated.
            UIRunner.Instance.BeginInvoke(new Action(() => {
                string friendlyMessage = String.Format("Meeting browser with URL {0} crashed; termination status: {1}", browserControl.Address, status);
                KeyValuePair<string, string> exceptionKvp = new KeyValuePair<string, string>("exception", "Meeting browser crash");
                KeyValuePair<string, string> messageKvp = new KeyValuePair<string, string>("message", friendlyMessage);

                LogManager.Instance.LogError("MeetingBrowserRequestHandler::OnRenderProcessTerminated:: ", friendlyMessage);
                base.OnRenderProcessTerminated(browserControl, browser, status);

                LogManager.Instance.LogInfo("MeetingBrowserRequestHandler::OnRenderProcessTerminated:: Submitting the crash metrics...");
                var attributes = new List<KeyValuePair<string, string>> { exceptionKvp, messageKvp };
                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.ExpressWebviewProcessTerminated, attributes);

                LogManager.Instance.LogInfo("MeetingBrowserRequestHandler::OnRenderProcessTerminated:: Attempting to recreate the browser after the crash...");
                // Recreation is requested last, after logging and metrics, at the crashed meeting
                // view's address.
                EventManager.Instance.Send(new ReCreateMeetingWebViewEvent { Address = browserControl.Address });
            }));
        }
    }
}
