/*
 * Code-behind for a window built entirely from its XAML by InitializeComponent.
 */
using System.Windows;

namespace RenveDex.Views
{
    public partial class EditRoomView : Window
    {
        public EditRoomView()
        {
            InitializeComponent();
        }
    }
}
