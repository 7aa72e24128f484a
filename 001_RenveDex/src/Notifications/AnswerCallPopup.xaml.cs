using System.Windows;
using System.Windows.Controls;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;
using RenveDex.ViewModels;
using MahApps.Metro.Controls;

namespace RenveDex.Notifications
{
    public partial class AnswerCallPopup : MetroWindow
    {
        /// <summary>
        /// Shell window; its contents are declared in the XAML and nothing is wired up here.
        /// </summary>
        public AnswerCallPopup()
        {
            InitializeComponent();
        }
    }
}
