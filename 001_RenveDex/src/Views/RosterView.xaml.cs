using System.Windows;

namespace RenveDex.Views
{
    public partial class RosterView : Window
    {
        public RosterView()
        {
            InitializeComponent();
        }
    }
}
