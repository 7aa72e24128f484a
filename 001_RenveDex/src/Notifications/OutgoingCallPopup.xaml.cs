using System.Timers;
using RenveDex.Managers;
using MahApps.Metro.Controls;

namespace RenveDex.Notifications
{
    /// <summary>
    /// Interaction logic for OutgoingCallPopup.xaml
    /// </summary>
    public partial class OutgoingCallPopup : MetroWindow
    {
        /// <summary>
        /// Holds an empty grid; nothing here sets up timers or call state.
        /// </summary>
        public OutgoingCallPopup()
        {
            InitializeComponent();
        }
    }
}
