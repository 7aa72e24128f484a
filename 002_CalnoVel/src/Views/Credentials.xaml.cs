/*
 * Code-behind for a credentials window that loads its XAML and, once the window has loaded, calls
 * Activate so it comes to the foreground.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RenveDex.Managers;
using CalnoVel.Managers;
using CalnoVel.Models.Repositories;
using CalnoVel.Properties;

namespace CalnoVel.Views
{
    /// <summary>
    /// Interaction logic for Credentials.xaml
    /// </summary>
    public partial class Credentials : Window
    {
        public Credentials()
        {

            InitializeComponent();

            this.Loaded += Window_Loaded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Activate();
        }
    }
}
