using System.Windows;
using CalnoVel.ViewModels;

namespace CalnoVel.Views
{
    /// <summary>
    /// The proxy credentials window; its DataContext is the AppViewModel. A PasswordBox does not bind, so
    /// the password is handed over as it changes.
    /// </summary>
    public partial class ProxySettings : Window
    {
        public ProxySettings()
        {
            InitializeComponent();
        }

        private void ProxyPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((AppViewModel)DataContext).ProxyPassword = proxyPassword.Password;
        }
    }
}
