using System.Windows;
using RenveDex.Events;
using EventManager = RenveDex.Managers.EventManager;

namespace CalnoVel.Views
{
    /// <summary>
    /// The sign-in window: a web browser on the identity sign-in page whose navigations go to the
    /// IdentityLoginViewModel as events.
    /// </summary>
    public partial class IdentityLoginView : Window
    {
        public IdentityLoginView()
        {
            InitializeComponent();
            browser.Navigating += (s, e) =>
            {
                string url = e.Url.OriginalString;
                EventManager.Instance.Send(new WebBrowserNavigatingEvent { Url = url });
                // The session redirect is meant for the add-in; the browser has nothing to show for it.
                e.Cancel = url.StartsWith(RenveDex.Helpers.EnvironmentHelper.GetProtocolScheme() + ":", System.StringComparison.OrdinalIgnoreCase);
            };
            browser.Navigated += (s, e) => SendNavigated(e.Url.OriginalString);
            browser.DocumentCompleted += (s, e) => SendAutoNavigation();
        }

        private bool autoNavigationStarted;

        /// <summary>
        /// The browser shows its own page instead of the one asked for when the certificate is invalid or the
        /// navigation was cancelled.
        /// </summary>
        private static void SendNavigated(string url)
        {
            if (url.StartsWith("res://ieframe.dll/invalidcert.htm", System.StringComparison.OrdinalIgnoreCase))
            {
                EventManager.Instance.Send(new WebBrowserInvalidCertEvent());
            }
            else if (url.StartsWith("res://ieframe.dll/navcancl.htm", System.StringComparison.OrdinalIgnoreCase))
            {
                EventManager.Instance.Send(new WebBrowserNavigationCancelledEvent());
            }
            else
            {
                EventManager.Instance.Send(new WebBrowserNavigatedEvent());
            }
        }

        public void NavigateFirstPage()
        {
            autoNavigationStarted = false;
            browser.Navigate(Properties.Settings.Default.IdentitySignInUrl);
        }

        /// <summary>
        /// The first page loaded from the sign-in address starts automatic sign-in; the pages after
        /// it are checked for its result.
        /// </summary>
        private void SendAutoNavigation()
        {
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
    }
}
