/*
 * Backs the audio and video settings window with a Close command and an OK command. Both close the
 * window through WindowManager, naming it by this view model's type and passing false. Neither
 * reads or writes any settings.
 */
namespace RenveDex.ViewModels
{
    using Events;
    using Helpers;
    using Managers;
    using Models;
    using Models.Repositories;
    using System.Windows;
    using System.Windows.Input;
    using Controls;

    /// <summary>
    /// View model for the audio and video settings dialog
    /// </summary>
    public class AudioAndVideoSettingsViewModel : BaseViewModel
    {
        public static Profile CurrentUser;

        public ICommand CloseWindowCommand
        {
            get
            {
                // Every read of the property builds a new command. The command captures no state,
                // so repeated reads behave the same.
                return new DelegateCommand(
                    () =>
                    {
                        WindowManager.Instance.CloseWindow(typeof(AudioAndVideoSettingsViewModel), false);
                    }); 
            }
        }

        public ICommand OkCommand
        {
            get
            {
                return new DelegateCommand(
                    () =>
                    {
                        WindowManager.Instance.CloseWindow(typeof(AudioAndVideoSettingsViewModel), false);
                    });
            }
        }
    }
}
