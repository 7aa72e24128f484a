/*
 * Code-behind for the delegator selection window; it only loads the window's XAML.
 */
using System.Windows;
using System.Windows.Controls;
using CalnoVel.Models;  
using GalaSoft.MvvmLight.Messaging;

namespace CalnoVel.Views
{
	/// <summary>
	/// Interaction logic for DelegatorSelection.xaml
	/// </summary>
	public partial class DelegatorSelection : Window
	{
		public DelegatorSelection()
		{
			InitializeComponent();
		}
	}
}
