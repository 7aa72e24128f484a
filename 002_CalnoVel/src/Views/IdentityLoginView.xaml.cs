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
            browser.Navigating += (s, e) => EventManager.Instance.Send(new WebBrowserNavigatingEvent { Url = e.Url.ToString() });
            browser.Navigated += (s, e) => EventManager.Instance.Send(new WebBrowserNavigatedEvent());
        }

        public void NavigateFirstPage()
        {
            browser.Navigate(Properties.Settings.Default.IdentitySignInUrl);
        }
    }
}
