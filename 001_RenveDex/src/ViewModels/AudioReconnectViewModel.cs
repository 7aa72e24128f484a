/*
 * Drives the audio reconnect notification. DialIn and Passcode are bindable strings that raise
 * change notifications. LeaveCall closes the notification window, if one was assigned through the
 * window property, and then sends a LeaveCallEvent through EventManager. If no window was set, the
 * event is still sent but nothing is closed.
 */
namespace RenveDex.ViewModels
{
    using Events;
    using Helpers;
    using Managers;
    using EventManager = RenveDex.Managers.EventManager;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// View model class for the AudioReconnect dialog
    /// </summary>
    public class AudioReconnectViewModel : BaseViewModel
    {
        public ICommand LeaveCall
        {
            get
            {
                return new DelegateCommand(LeaveMeeting);
            }
        }

        private string dialIn;

        public string DialIn
        {
            get
            {
                return dialIn;
            }

            set
            {
                // SetValueAndRaiseEvent stores the value, and the lambda names the property whose
                // change is raised to bindings.
                SetValueAndRaiseEvent(ref dialIn, value, () => DialIn);
            }
        }

        private string passcode;

        public string Passcode
        {
            get
            {
                return passcode;
            }

            set
            {
                SetValueAndRaiseEvent(ref passcode, value, () => Passcode);
            }
        }

        private void LeaveMeeting()
        {
            if (window != null)
            {
                WindowManager.Instance.CloseNotificationWindow(window);
            }
 
            EventManager.Instance.Send<LeaveCallEvent>(new LeaveCallEvent());
        }

        public Window window { get; set; }
    }
}
