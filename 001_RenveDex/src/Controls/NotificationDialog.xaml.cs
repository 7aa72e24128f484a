/*
 * MahApps Metro window whose constructor only loads its XAML-defined components.
 */
using System.Windows;
using RenveDex.Events;
using RenveDex.ViewModels;

namespace RenveDex.Controls
{
	public partial class NotificationDialog : MahApps.Metro.Controls.MetroWindow
	{
		public NotificationDialog()
		{
			InitializeComponent();
		}
	}
}
