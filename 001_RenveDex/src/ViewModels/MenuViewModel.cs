/*
 * Declares an empty view model whose parameterless constructor only calls the BaseViewModel
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Events;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    class MenuViewModel : BaseViewModel
    {
        public MenuViewModel() : base()
        {
        }
    }

}
