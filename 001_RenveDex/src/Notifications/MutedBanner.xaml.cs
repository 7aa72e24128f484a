using System.Windows.Controls;

namespace RenveDex.Notifications
{
    /// <summary>
    /// Balloon telling the user they were muted; its DataContext is the MutedBannerViewModel that WindowManager creates.
    /// </summary>
    public partial class MutedBanner : UserControl
    {
        public MutedBanner()
        {
            InitializeComponent();
        }
    }
}
