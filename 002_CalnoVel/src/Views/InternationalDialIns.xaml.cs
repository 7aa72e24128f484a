using System.Windows;

namespace CalnoVel.Views
{
    /// <summary>
    /// Lets the user check the dial-in numbers that go into invitations; its DataContext is an
    /// InternationalDialInsViewModel.
    /// </summary>
    public partial class InternationalDialIns : Window
    {
        public InternationalDialIns()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
