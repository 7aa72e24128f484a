using RenveDex.Managers;
using RenveDex.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace RenveDex.Views
{
    public partial class SendCallTonesView : Window
    {
        public SendCallTonesView()
        {
            InitializeComponent();
            // A window closed from its title bar leaves WindowManager too, so it can be shown again.
            Closed += (s, e) => WindowManager.Instance.CloseWindow(typeof(SendCallTonesViewModel), true);
        }

        // Each keypad button adds its digit to the tones to send.
        private void Digit_Click(object sender, RoutedEventArgs e)
        {
            ((SendCallTonesViewModel)DataContext).Tone += ((Button)e.OriginalSource).Content;
        }
    }
}
