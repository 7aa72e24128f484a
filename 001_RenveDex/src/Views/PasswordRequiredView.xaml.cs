using RenveDex.ViewModels;
using System.Windows;

namespace RenveDex.Views
{
    public partial class PasswordRequiredView : Window
    {
        public PasswordRequiredView()
        {
            InitializeComponent();
        }

        // A PasswordBox does not bind its password, so it is handed to the view model here.
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as PasswordRequiredViewModel;
            if (vm != null)
            {
                vm.Password = password.Password;
            }
        }
    }
}
