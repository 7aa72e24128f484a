using System.Windows.Controls;

namespace RenveDex.Views
{
    /// <summary>
    /// Interaction logic for NativeMeetingChatView.xaml
    /// </summary>
    public partial class NativeMeetingChatView : UserControl
    {
        public NativeMeetingChatView()
        {
            // Named fields like m_message and m_SendBtn stay null until InitializeComponent has
            // loaded the XAML.
            InitializeComponent();
        }
    }
}
