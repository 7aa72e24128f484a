using MahApps.Metro.Controls;
using RenveDex.Managers;
using System.Windows;


namespace RenveDex.Views {
    /// <summary>
    /// Class to create a Login window
    /// </summary>
    public partial class ProxySettings : MetroWindow {
        /// <summary>
        /// Constructor to the <c>ProxySettings</c>
        /// </summary>
        public ProxySettings() {
            //Initialize the component
            InitializeComponent();
        }
    }
}
