/*
 * Drives the presenter controls while the roster is presenting. It tracks whether the screen is
 * being remotely controlled, and it stops sharing either by command or when the window tries to
 * close. Remote-control start and end events flip IsControlled. Stopping sets
 * RosterVM.IsPresenting to false and drops every event registration of this instance, so later
 * control events no longer update it.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Events;

namespace RenveDex.ViewModels
{
    class PresenterControlsViewModel : BaseViewModel
    {
        public PresenterControlsViewModel(RosterViewModel rosterVM)
        {
            RosterVM = rosterVM;
            EventManager.Instance.Register<RemoteControlStartEvent>(this, arg => { IsControlled = true; });
            EventManager.Instance.Register<RemoteControlEndEvent>(this, arg => { IsControlled = false; });
        }
        public RosterViewModel RosterVM { get; set; }

        public ICommand WindowClosing
        {
            get
            {
                return new DelegateCommandWithParam<CancelEventArgs>(e =>
                {
                    // Closing is cancelled here, so the close attempt becomes a stop-sharing
                    // request instead of closing the window directly.
                    e.Cancel = true;
                    StopSharing();
                });
            }
        }

        private bool _isControlled;
        public bool IsControlled
        {
            get { return _isControlled; }
            set { SetValueAndRaiseEvent(ref _isControlled, value, () => IsControlled); }
        }

        private ICommand _stopSharingCommand;
        public ICommand StopSharingCommand
        {
            get
            {
                // Built once and reused, unlike the other commands here, which are recreated on
                // each read.
                if (_stopSharingCommand == null)
                {
                    _stopSharingCommand = new DelegateCommand(StopSharing, CanExecute);
                }
                return _stopSharingCommand;
            }
        }

        public ICommand StopSharingControlCommand
        {
            get { return new DelegateCommand(() => { RosterVM.ScreenClient.RemoteControlEnd(); }); }
        }

        private void StopSharing()
        {
            RosterVM.IsPresenting = false;
            EventManager.Instance.UnregisterAll(this);
        }

        private bool CanExecute()
        {
            return true;
        }
    }
}
