using System.Windows;

namespace RenveDex.Views
{
    public partial class RosterView : Window
    {
        public RosterView()
        {
            InitializeComponent();
            // Shown again by type during a meeting, the window keeps showing the meeting's roster.
            DataContext = ViewModels.AppWindowViewModel.Instance?.RosterViewModel;
        }
    }
}
