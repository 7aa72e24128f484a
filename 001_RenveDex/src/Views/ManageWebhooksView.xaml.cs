/*
 * Window whose code-behind only loads the layout declared in its XAML.
 */
using System.Windows;

namespace RenveDex.Views
{
    public partial class ManageWebhooksView : Window
    {
        public ManageWebhooksView()
        {
            InitializeComponent();
        }
    }
}
