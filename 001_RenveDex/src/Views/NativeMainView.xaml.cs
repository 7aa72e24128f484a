using System.Windows.Controls;

namespace RenveDex.Views
{
    /// <summary>
    /// Interaction logic for NativeMainView.xaml
    /// </summary>
    public partial class NativeMainView : UserControl
    {
        public NativeMainView()
        {
            // InitializeComponent loads the XAML and assigns named elements; touching any named
            // field before this call finds it null.
            InitializeComponent();
        }
    }
}
