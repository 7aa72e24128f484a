using RenveDex.Managers;
using RenveDex.ViewModels;
using System.Windows;

namespace RenveDex.Views
{
    public partial class FeedbackView : Window
    {
        public FeedbackView()
        {
            InitializeComponent();
            // A window closed from its title bar leaves WindowManager too, so it can be shown again.
            Closed += (s, e) => WindowManager.Instance.CloseWindow(typeof(FeedbackViewModel), true);
        }
    }
}
