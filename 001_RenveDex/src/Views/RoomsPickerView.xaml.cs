/*
 * Window whose code-behind only loads the layout declared in its XAML.
 */
using System.Windows;

namespace RenveDex.Views
{
    public partial class RoomsPickerView : Window
    {
        public RoomsPickerView()
        {
            InitializeComponent();
        }
    }
}
