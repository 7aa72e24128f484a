using System.Windows.Controls;

namespace RenveDex.Views
{
    /// <summary>
    /// The meeting roster and its controls, shown by the meeting window and by a guest's join-by-PIN
    /// window.
    /// </summary>
    public partial class MeetingRosterView : UserControl
    {
        public MeetingRosterView()
        {
            InitializeComponent();
        }
    }
}
