/*
 * Backs the About window. The version getter reads the app version on each access. Each command
 * getter builds a new DelegateCommand that either opens a URL from the app settings through
 * ProcessStartHelper or closes the window registered for this view model type.
 */
using System.Windows.Input;
using RenveDex.Helpers;
using RenveDex.Managers;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// The native About window: the app version and links to the release notes, the terms and the
    /// help pages.
    /// </summary>
    public class AboutViewModel : BaseViewModel
    {
        public string Version
        {
            get { return SystemHelper.AppVersion; }
        }

        public ICommand OpenReleaseNoteCommand
        {
            // The URL is read from settings when the command runs, not when it is built. The
            // second argument is the message used if starting fails.
            get { return new DelegateCommand(() => ProcessStartHelper.StartProcess(ConfigManager.AppSettings.ReleaseNoteUrl, "Error opening release notes")); }
        }

        public ICommand OpenTermsCommand
        {
            get { return new DelegateCommand(() => ProcessStartHelper.StartProcess(ConfigManager.AppSettings.TermsUrl, "Error opening the terms")); }
        }

        public ICommand OpenHelpCommand
        {
            get { return new DelegateCommand(() => ProcessStartHelper.StartProcess(ConfigManager.AppSettings.HelpUrl, "Error opening help")); }
        }

        public ICommand CloseCommand
        {
            get { return new DelegateCommand(() => WindowManager.Instance.CloseWindow(typeof(AboutViewModel))); }
        }
    }
}
