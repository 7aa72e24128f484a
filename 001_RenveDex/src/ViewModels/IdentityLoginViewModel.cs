/*
 * Drives the sign-in window that hosts a web page and watches its navigation events for the
 * redirect that finishes single sign-on. The constructor registers handlers on the shared
 * EventManager. When a navigating URL starts with the app scheme's sso_sessions address,
 * HandleAuthCode reduces its query to a session token and asks UserManager to create an identity
 * session; on success it sends LoginCompletedEvent. Other commands open the help page, the about
 * window or the diagnostic logs window, or ask for the page to be refreshed. Closing the window
 * unregisters every handler through Dispose and shuts the application down if no user is signed
 * in.
 */
using RenveDex.Bot;
using RenveDex.Controls;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Properties;
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Windows.Forms;
using System.Windows.Input;
using WindowsInput;

namespace RenveDex.ViewModels
{
    public class IdentityLoginViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Read only in the constructor, so clearing it later through AutoNavigationFailed does not
        /// remove handlers that were already registered.
        /// </summary>
        private bool autoNavigationEnabled;
        private bool finishedLogin;
        private const string AboutBlankUrl = "about:blank";
        private const string AuthCodePattern = "auth/amazon/callback?code=";
        private const string WorkTalkLaunchLink = "chime-url";

        /// <summary>
        /// The app's own URL scheme; HandleAuthCode compares it with the lower-cased scheme of
        /// redirected URIs.
        /// </summary>
        private static readonly string protocol = EnvironmentHelper.GetProtocolScheme();
        private static readonly string WorkTalkSessionProtocol = $"{protocol}://sso_sessions";
        /// <summary>
        /// Remembers the last URL handed to HandleAuthCode, so a repeated navigating event for the
        /// same URL does not start a second session; volatile so writes are seen by reads on other
        /// threads.
        /// </summary>
        private volatile string lastRedirectedUrl;
        public IdentityLoginViewModel()
        {
            var eventManager = EventManager.Instance;
            eventManager.Register<WebBrowserNavigatedEvent>(this, OnWebBrowserNavigated);
            eventManager.Register<WebBrowserNavigationCancelledEvent>(this, OnWebBrowserNavigationCancelled);
            eventManager.Register<WebBrowserInvalidCertEvent>(this, OnWebBrowserInvalidCert);
            eventManager.Register<WebBrowserNavigatingEvent>(this, OnWebBrowserNavigating);

            // The two auto-navigation handlers are registered only if the flag is already set when
            // the constructor runs.
            if (autoNavigationEnabled)
            {
                eventManager.Register<WebBrowserAutoNavigationEvent>(this, OnWebBrowserStartAutoNavigation);
                eventManager.Register<WebBrowserAutoNavigationCheckEvent>(this, OnWebBrowserCheckAutoNavigation);
            }

            // Stays true until HandleAuthCode succeeds in creating a session.
            IsCancelChimeLoginVisible = true;
        }

        public string Title
        {
            get { return Resources.WelcomeToAmazonChime; }
        }

        public string CancelChimeLogin
        {
            get { return Resources.CancelChimeLogin; }
        }

        public string SendLogs
        {
            get { return Resources.SendLogs; }
        }

        public ICommand NavigateFirstPageCommand
        {
            get { return new DelegateCommand(NavigateFirstPage); }
        }

        public ICommand SendLogsCommand
        {
            get { return new DelegateCommand(DoSendLogs); }
        }

        public ICommand LaunchAboutCommand
        {
            get { return new DelegateCommand(LaunchAboutWindow); }
        }

        public ICommand LaunchHelpCommand
        {
            get { return new DelegateCommand(LaunchHelpWindow); }
        }

        private void LaunchHelpWindow()
        {
            ProcessStartHelper.StartProcess(ConfigManager.AppSettings.HelpUrl, "Failed to launch the Amazon Chime Help url...");
        }

        private void LaunchAboutWindow()
        {
            WindowManager.Instance.ShowModalWindow(typeof (AboutViewModel), true, null, typeof (AppWindowViewModel),
                0,
                HorizontalPosition.Default,
                0,
                true,
                true,
                true,
                false
                );
        }

        private void NavigateFirstPage()
        {
            // The view model does not drive the browser itself; it only broadcasts
            // RefreshLoginWindowEvent.
            EventManager.Instance.Send(new RefreshLoginWindowEvent());
        }

        private void DoSendLogs()
        {
            WindowManager.Instance.ShowModalWindow(typeof(DiagnosticLogsViewModel), true, null);
        }

        public ICommand CloseWindowCommand
        {
            get { return new DelegateCommand(CloseWindow); }
        }

        private void CloseWindow()
        {
            // Unregisters from events first, so no navigation handler runs while the window is
            // being torn down.
            Dispose();

            WindowManager.Instance.CloseWindow(typeof(IdentityLoginViewModel));

            if (UserManager.Instance.IsHybridMode)
            {
                // In hybrid mode JSCEFHelper.ShutDownCef is called together with closing the
                // window.
                JSCEFHelper.ShutDownCef();
            }

            // Closing before sign-in completes leaves no user, so the whole application exits;
            // after a successful login the application keeps running.
            if (UserManager.Instance.GetUser() == null)
            {
                ShutdownHelper.ShutdownApp();
            }
        }

        public void Dispose()
        {
            // Removes every handler this instance registered, including the auto-navigation ones
            // if they were added.
            EventManager.Instance.UnregisterAll(this);
        }

        public void OnWebBrowserNavigated(WebBrowserNavigatedEvent evt)
        {
        }

        private void HandleAuthCode(string redirectedUrl)
        {
            Uri redirectedUri = null;
            // Uri.TryCreate rejects relative or malformed strings, and the scheme must equal the
            // app protocol; otherwise only an error is logged and no session is requested.
            if (Uri.TryCreate(redirectedUrl, UriKind.Absolute, out redirectedUri) && redirectedUri.Scheme.ToLower() == protocol)
            {
                var sessionTokenPrefix = ConfigManager.AppSettings.SessionTokenPrefix;
                // Example: with SessionTokenPrefix "t=", the query "?t=abc" gives the token "abc";
                // a query without the prefix is used whole once the leading '?' is trimmed.
                string sessionToken = redirectedUri.Query.TrimStart('?');
                if(sessionToken.StartsWith(sessionTokenPrefix))
                {
                    sessionToken = sessionToken.Substring(sessionTokenPrefix.Length);
                }

                // Success and failure arrive through callbacks. Success broadcasts login
                // completion and hides the cancel button; failures are only logged, so the window
                // stays open.
                UserManager.Instance.CreateIdentitySession(sessionToken, (session) =>
                {
                    LogManager.Instance.LogInfo("Successfully created a session using SSO");                   
                    EventManager.Instance.Send(new LoginCompletedEvent());
                    IsCancelChimeLoginVisible = false;
                },
                (error) =>
                {
                    if (error.IsAuthError())
                    {
                        LogManager.Instance.LogError("Auth error while trying to use token");
                    }
                    else
                    {
                        LogManager.Instance.LogError("Unknown error trying to use token");
                    }
                });
            }
            else
            {
                LogManager.Instance.LogError("redirectUrl is not a valid uri");
            }
        }

        private void OnWebBrowserInvalidCert(WebBrowserInvalidCertEvent evt)
        {
            LogManager.Instance.LogError(Resources.IENavigationErrorMsg);
            // The dialog offers a single OK button; after it the window is closed and a forced
            // shutdown is requested.
            DialogHelper.Instance.ShowDialogEx(this, Resources.IENavigationError, Resources.IENavigationInvalidCertMsg, string.Empty, new[] { Resources.OkButton }, SystemIcons.Error, null, null, 0);

            CloseWindow();

            // Sent in every case, since CloseWindow on its own shuts the application down only
            // when no user is signed in.
            EventManager.Instance.Send(new ForceShudownEvent());
        }

        private void OnWebBrowserNavigationCancelled(WebBrowserNavigationCancelledEvent evt)
        {
            LogManager.Instance.LogError("NavigationCancelled");
        }

        public void OnWebBrowserNavigating(WebBrowserNavigatingEvent evt)
        {
            string url = evt.Url;
            // A URL must be present, differ from the last handled one and start with the session
            // prefix; any other navigation is left alone.
            if (url != null && !url.Equals(lastRedirectedUrl) && url.StartsWith(WorkTalkSessionProtocol))
            {
                LogManager.Instance.LogInfo("Trying to handle auth code");
                // Recorded before HandleAuthCode runs, so a duplicate event arriving while the
                // session is still being created is ignored.
                lastRedirectedUrl = url;
                HandleAuthCode(url);
            }
        }

        private bool IsElementVisible(HtmlElement element)
        {
            // An element with zero height or zero width counts as hidden, even if it exists in the
            // document.
            return element.OffsetRectangle.Height != 0 && element.OffsetRectangle.Width != 0;
        }

        private HtmlElement FindClassNode(HtmlDocument document, string className)
        {
            // Scans div elements only and returns the first one whose whole class string matches
            // exactly, so the same classes in a different order do not match; "className" is the
            // attribute name HtmlElement.GetAttribute uses for class.
            foreach (HtmlElement element in document.GetElementsByTagName("div"))
            {
                if (element.GetAttribute("className") == className)
                {
                    return element;
                }
            }
            return null;
        }

        private void AutoNavigationFailed()
        {
            // Clears the flag only; handlers that are already registered stay registered.
            autoNavigationEnabled = false;
        }

        public void OnWebBrowserStartAutoNavigation(WebBrowserAutoNavigationEvent evt)
        {
            var htmlDoc = evt.HtmlDoc;

            // Without this label the page is not recognized, so auto-navigation stops.
            var goHomeNode = FindClassNode(htmlDoc, "gwt-Label wd-full-label");
            if (goHomeNode == null)
            {
                AutoNavigationFailed();
                return;
            }

            // Once the label is visible, WritePassword is called with an empty string,
            // auto-navigation stops, and the regular login window is shown.
            if (IsElementVisible(goHomeNode))
            {
                WritePassword(string.Empty);
                AutoNavigationFailed();
                EventManager.Instance.Send(new ShowLoginWindowEvent());
            }
        }

        public void OnWebBrowserCheckAutoNavigation(WebBrowserAutoNavigationCheckEvent evt)
        {
            var htmlDoc = evt.HtmlDoc;

            var alertNode = FindClassNode(htmlDoc, "a-box wd-container a-alert-error");
            // A visible error alert ends auto-navigation and resets the login window; an alert
            // that exists but is hidden is ignored.
            if (alertNode != null && IsElementVisible(alertNode))
            {
                WritePassword(string.Empty);
                AutoNavigationFailed();
                EventManager.Instance.Send(new ResetLoginWindowEvent());
            }
        }

        public void initialize()
        {
            EventManager.Instance.Send(new RefreshLoginWindowEvent());
        }

        private void HandleAuthCodeRedirect(string redirectedUrl)
        {
            LogManager.Instance.LogInfo("HandleAuthCodeRedirect: Begin");

            string authCode = string.Empty;
            string region = string.Empty;
            string client_id = string.Empty;

            int index = redirectedUrl.IndexOf('?');

            // Ensure the url has query parameters
            if (index == -1)
            {
                LogManager.Instance.LogError("HandleAuthCodeRedirect: The RedirectUrl doesn't have any query parameters.");
                // Without a query there is nothing to use, so the login page is refreshed.
                initialize();
                return;
            }

            // Extract the query parameters
            string query;
            // A '?' as the last character gives an empty query, which then fails the
            // required-parameter check.
            if (index < redirectedUrl.Length - 1)
            {
                query = redirectedUrl.Substring(index + 1);
            }
            else
            {
                query = string.Empty;
            }

            NameValueCollection parameters = HttpUtility.ParseQueryString(query);

            // Keys are matched exactly; the organization value goes into client_id, and
            // unrecognized keys are logged together with their values.
            foreach (string key in parameters)
            {
                switch (key)
                {
                    case ("region"):
                        region = parameters[key];
                        break;
                    case ("organization"):
                        client_id = parameters[key];
                        break;
                    case ("auth_code"):
                        authCode = parameters[key];
                        break;
                    default:
                        LogManager.Instance.LogInfo($"RedirectUrl has an unrecognized query parameter: {key} - {parameters[key]}");
                        break;
                }
            }

            // Ensure required parameters are present
            if (string.IsNullOrWhiteSpace(authCode) || string.IsNullOrWhiteSpace(region))
            {
                LogManager.Instance.LogError("HandleAuthCodeRedirect: The RedirectUrl doesn't have the required query parameters.");
                initialize();
                return;
            }

            // Reached only when auth_code and region are both non-blank; organization is optional.
            DoOAuth(authCode);
        }

        private void DoOAuth(string authCode) { }

        private void ProcessAccessTokens(string accesstoken, string refreshToken)
        {
            LogManager.Instance.LogInfo("ProcessAccessTokens: Begin");
            LogManager.Instance.LogInfo("ProcessAccessTokens: User OAuth login successful!");
        }

        private void WritePassword(string password) { }

        private void ProcessWorkingPassword(string password) { }
    }
}
