using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using RenveDex.Managers;
using RenveDex.ViewModels;

namespace RenveDex.Notifications
{
    public partial class IncomingCallPopup : MetroWindow
    {
        /// <summary>
        /// Menu items come only from the XAML, with no handlers attached here.
        /// </summary>
        public IncomingCallPopup()
        {
            InitializeComponent();
        }
    }
}
