/*
 * Hosts a Windows Forms browser in a WPF window and drives it from EventManager events. Loading
 * the window, a refresh event or a reset event navigates to the configured sign-in address and
 * clears the auto-navigation flag. After that, the first completed document sends an
 * auto-navigation event and each later one a check event. Navigation results are sorted into
 * invalid-certificate, cancelled and normal events. The browser's site serves its own security
 * manager for a fixed list of URL actions. Closing unregisters every handler, disposes the browser
 * and removes the view model from WindowManager.
 */
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.NativeInterfaces;
using RenveDex.ViewModels;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using EventManager = RenveDex.Managers.EventManager;

namespace RenveDex.Views
{
    /// <summary>
    /// Sign-in window: an embedded browser shows the identity host's pages and every navigation is
    /// published for IdentityLoginViewModel, which picks up the session redirect.
    /// </summary>
    public partial class IdentityLoginView : Window
    {
        // Error pages the browser shows instead of the requested page.
        private const string InvalidCertPage = "res://ieframe.dll/invalidcert.htm";
        private const string NavigationCancelledPage = "res://ieframe.dll/navcancl.htm";
        /// <summary>
        /// The scheme plus a colon is matched as a prefix, so a scheme "abc" matches "abc:..." but
        /// not "abcd:...".
        /// </summary>
        private static readonly string SessionScheme = EnvironmentHelper.GetProtocolScheme() + ":";

        /// <summary>
        /// Created with the window and disposed in the Closed handler.
        /// </summary>
        private readonly LoginBrowser browser = new LoginBrowser();
        private readonly ScriptErrorHandler scriptErrorHandler = new ScriptErrorHandler();
        private bool autoNavigationStarted;

        public IdentityLoginView()
        {
            InitializeComponent();
            // Suppression keeps the browser's own script-error dialogs away; HookScriptErrors
            // sends errors to the log instead.
            browser.ScriptErrorsSuppressed = true;
            browser.Navigating += OnNavigating;
            browser.Navigated += OnNavigated;
            // On each completed document the error handler is attached before the auto-navigation
            // events are sent.
            browser.DocumentCompleted += (s, e) =>
            {
                HookScriptErrors();
                SendAutoNavigation();
            };
            // The Windows Forms browser becomes the child of the host element declared in the
            // XAML.
            browserHost.Child = browser;

            // These events may be sent from any thread, so navigation and showing the window are
            // posted to the UI thread.
            EventManager.Instance.Register<RefreshLoginWindowEvent>(this, arg => UIRunner.Instance.BeginInvoke(NavigateFirstPage));
            EventManager.Instance.Register<ResetLoginWindowEvent>(this, arg => UIRunner.Instance.BeginInvoke(NavigateFirstPage));
            EventManager.Instance.Register<ShowLoginWindowEvent>(this, arg => UIRunner.Instance.BeginInvoke(() =>
            {
                Show();
                Activate();
            }));
            // The first navigation waits until the window has loaded.
            Loaded += (s, e) => NavigateFirstPage();
            Closed += (s, e) =>
            {
                // Handlers are removed first so the closed window ignores later refresh, reset or
                // show events.
                EventManager.Instance.UnregisterAll(this);
                browser.Dispose();
                WindowManager.Instance.CloseWindow(typeof(IdentityLoginViewModel), true);
            };
        }

        private void NavigateFirstPage()
        {
            // Clearing the flag before each fresh start makes the next completed document begin
            // automatic sign-in again.
            autoNavigationStarted = false;
            browser.Navigate(ConfigManager.AppSettings.IdentitySignInUrl);
        }

        /// <summary>
        /// The first page loaded from the sign-in address starts automatic sign-in; the pages after
        /// it are checked for its result.
        /// </summary>
        private void SendAutoNavigation()
        {
            // Every completed document after the first since the last reset is sent for checking.
            if (autoNavigationStarted)
            {
                EventManager.Instance.Send(new WebBrowserAutoNavigationCheckEvent { HtmlDoc = browser.Document });
            }
            else
            {
                autoNavigationStarted = true;
                EventManager.Instance.Send(new WebBrowserAutoNavigationEvent { HtmlDoc = browser.Document });
            }
        }

        private void OnNavigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            string url = e.Url.OriginalString;
            // Every URL is published before the cancel check, so subscribers still see the session
            // redirect that the browser never loads.
            EventManager.Instance.Send(new WebBrowserNavigatingEvent { Url = url });
            // The session redirect is meant for the app; the browser has nothing to show for it.
            if (url.StartsWith(SessionScheme, StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
            }
        }

        private void OnNavigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            string url = e.Url.OriginalString;
            // Prefix matching ignores case, so any suffix the error page carries still matches.
            if (url.StartsWith(InvalidCertPage, StringComparison.OrdinalIgnoreCase))
            {
                EventManager.Instance.Send(new WebBrowserInvalidCertEvent());
            }
            else if (url.StartsWith(NavigationCancelledPage, StringComparison.OrdinalIgnoreCase))
            {
                EventManager.Instance.Send(new WebBrowserNavigationCancelledEvent());
            }
            else
            {
                EventManager.Instance.Send(new WebBrowserNavigatedEvent());
            }
        }

        private void HookScriptErrors()
        {
            // Document and Window may be null, for example before a page exists, and then nothing
            // is hooked.
            var window = browser.Document?.Window?.DomWindow;
            // Each new document has a new window object, so onerror is set again, through dynamic
            // COM dispatch, after every completed document.
            if (window != null)
            {
                ((dynamic)window).onerror = scriptErrorHandler;
            }
        }

        /// <summary>
        /// The page's window.onerror: script errors are logged instead of shown.
        /// </summary>
        [ComVisible(true)]
        public class ScriptErrorHandler : IScriptingErrorHandler
        {
            /// <summary>
            /// Dispatch ID 0 makes onError the default member, so the page's call to onerror as a
            /// function reaches this method.
            /// </summary>
            [DispId(0)]
            public void onError(object arg1, object arg2, object arg3)
            {
                // The first argument is logged as the message and the other two are joined with a
                // colon.
                LogManager.Instance.LogWarning("IdentityLoginView:: script error: ", arg1, string.Format("{0}:{1}", arg2, arg3));
            }
        }

        /// <summary>
        /// A browser whose site answers for the security manager, so the sign-in pages may run
        /// scripts, keep cookies and submit forms whatever the zone settings of the machine.
        /// </summary>
        private class LoginBrowser : System.Windows.Forms.WebBrowser
        {
            protected override System.Windows.Forms.WebBrowserSiteBase CreateWebBrowserSiteBase()
            {
                // The custom site is what lets the browser obtain the security manager below
                // through QueryService.
                return new SecureSite(this);
            }

            private class SecureSite : WebBrowserSite, NativeInterfaces.IServiceProvider, IInternetSecurityManager
            {
                private const int S_OK = 0;
                private const int E_NOINTERFACE = unchecked((int)0x80004002);
                private const int INET_E_DEFAULT_ACTION = unchecked((int)0x800C0011);

                public SecureSite(System.Windows.Forms.WebBrowser host) : base(host)
                {
                }

                public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
                {
                    // Only a request whose service and interface are both IInternetSecurityManager
                    // is answered; any other request gets E_NOINTERFACE and default handling.
                    Guid securityManager = typeof(IInternetSecurityManager).GUID;
                    if (guidService == securityManager && riid == securityManager)
                    {
                        ppvObject = Marshal.GetComInterfaceForObject(this, typeof(IInternetSecurityManager));
                        return S_OK;
                    }
                    ppvObject = IntPtr.Zero;
                    return E_NOINTERFACE;
                }

                public int ProcessUrlAction(string pwszUrl, uint dwAction, IntPtr pPolicy, uint cbPolicy, IntPtr pContext, uint cbContext, uint dwFlags, uint dwReserved)
                {
                    // Only the listed script, form-submit, meta-refresh and cookie actions are
                    // decided here.
                    switch ((URLACTION)dwAction)
                    {
                        case URLACTION.SCRIPT_RUN:
                        case URLACTION.HTML_SUBMIT_FORMS:
                        case URLACTION.HTML_SUBMIT_FORMS_FROM:
                        case URLACTION.HTML_SUBMIT_FORMS_TO:
                        case URLACTION.HTML_META_REFRESH:
                        case URLACTION.COOKIES:
                        case URLACTION.COOKIES_SESSION:
                        case URLACTION.COOKIES_THIRD_PARTY:
                        case URLACTION.COOKIES_SESSION_THIRD_PARTY:
                        case URLACTION.COOKIES_ENABLED:
                            // ALLOW is written only when the policy buffer exists and can hold
                            // four bytes; otherwise control falls through to the default.
                            if (pPolicy != IntPtr.Zero && cbPolicy >= sizeof(uint))
                            {
                                Marshal.WriteInt32(pPolicy, (int)URLPOLICY.ALLOW);
                                return S_OK;
                            }
                            break;
                    }
                    // Any other action, or a buffer too small, returns INET_E_DEFAULT_ACTION so
                    // the default security manager decides.
                    return INET_E_DEFAULT_ACTION;
                }

                /// <summary>
                /// This and the remaining members return INET_E_DEFAULT_ACTION, leaving those
                /// decisions to the default security manager.
                /// </summary>
                public int SetSecuritySite(IntPtr pSite)
                {
                    return INET_E_DEFAULT_ACTION;
                }

                public int GetSecuritySite(out IntPtr pSite)
                {
                    pSite = IntPtr.Zero;
                    return INET_E_DEFAULT_ACTION;
                }

                public int MapUrlToZone(string pwszUrl, out uint pdwZone, uint dwFlags)
                {
                    // Out parameters are still set because the method must assign them before
                    // returning, even on the default-action path.
                    pdwZone = 0;
                    return INET_E_DEFAULT_ACTION;
                }

                public int GetSecurityId(string pwszUrl, IntPtr pbSecurityId, ref uint pcbSecurityId, ref uint dwReserved)
                {
                    return INET_E_DEFAULT_ACTION;
                }

                public int QueryCustomPolicy(string pwszUrl, ref Guid guidKey, out IntPtr ppPolicy, out uint pcbPolicy, IntPtr pContext, uint cbContext, uint dwReserved)
                {
                    ppPolicy = IntPtr.Zero;
                    pcbPolicy = 0;
                    return INET_E_DEFAULT_ACTION;
                }

                public int SetZoneMapping(uint dwZone, string lpszPattern, uint dwFlags)
                {
                    return INET_E_DEFAULT_ACTION;
                }

                public int GetZoneMappings(uint dwZone, out IEnumString ppenumString, uint dwFlags)
                {
                    ppenumString = null;
                    return INET_E_DEFAULT_ACTION;
                }
            }
        }
    }
}
