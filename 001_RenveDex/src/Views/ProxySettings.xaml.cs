using MahApps.Metro.Controls;
using RenveDex.Managers;
using RenveDex.ViewModels;
using System.Windows;


namespace RenveDex.Views {
    /// <summary>
    /// Class to create a Login window
    /// </summary>
    public partial class ProxySettings : MetroWindow {
        /// <summary>
        /// Constructor to the <c>ProxySettings</c>
        /// </summary>
        public ProxySettings() {
            //Initialize the component
            InitializeComponent();
        }

        /// <summary>
        /// A PasswordBox cannot be bound, so its text is handed to the view model as it is typed.
        /// </summary>
        private void EvmevoPassword_PasswordChanged(object sender, RoutedEventArgs e) {
            var vm = DataContext as ProxySettingsViewModel;
            if (vm != null) {
                vm.Password = evmevoPassword.Password;
            }
        }
    }
}
