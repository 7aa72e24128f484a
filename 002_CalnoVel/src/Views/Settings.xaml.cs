using System.Windows;

namespace CalnoVel.Views
{
    /// <summary>
    /// The add-in's settings window; its DataContext is the AppViewModel.
    /// </summary>
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();
        }
    }
}
