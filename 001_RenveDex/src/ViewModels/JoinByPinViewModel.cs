using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Meeting window of a guest who joined by PIN: it holds the guest's roster, joins the meeting
    /// once the audio is chosen and ends the guest session when the call is left.
    /// </summary>
    public class JoinByPinViewModel : BaseViewModel
    {
        public static JoinByPinViewModel Instance { get; private set; }

        public RosterViewModel RosterViewModel { get; private set; }

        /// <summary>
        /// True when the app was started only for this meeting and quits after it.
        /// </summary>
        public bool NeedQuitAppAfterLeaveCall { get; set; }

        public JoinByPinViewModel()
        {
            RosterViewModel = new RosterViewModel();
            Instance = this;
            RegisterEvents();
        }

        public void RegisterEvents()
        {
            EventManager.Instance.Register<JoinedCallEvent>(this, OnJoinedCall);
            EventManager.Instance.Register<LeaveCallByPinEvent>(this, arg => OnLeaveCallByPin());
        }

        /// <summary>
        /// Only a guest session has no main window to handle the join, so the event is ignored
        /// otherwise.
        /// </summary>
        private void OnJoinedCall(JoinedCallEvent arg)
        {
            if (UserManager.Instance.GetAnonymousSession() == null || arg.Meeting == null)
            {
                return;
            }
            if (!arg.Meeting.Equals(RosterViewModel.CurrentMeeting))
            {
                RosterViewModel.Refresh(arg.Meeting, arg.UseMyAudio);
            }
            else if (arg.IsFromSwitchToDialin && RosterViewModel.UseMyAudio != arg.UseMyAudio)
            {
                if (arg.UseMyAudio)
                {
                    RosterViewModel.Connect();
                }
                else
                {
                    RosterViewModel.DisableAudioCommand.Execute(null);
                }
            }
            WindowManager.Instance.ShowWindow(typeof(JoinByPinViewModel), this, null, 0d, HorizontalPosition.Default, 0d, true, true, true);
        }

        /// <summary>
        /// Leaves the call if still in it and deletes the guest session; then the app quits or
        /// returns to the sign-in window. A repeated event finds no session and does nothing.
        /// </summary>
        private void OnLeaveCallByPin()
        {
            if (UserManager.Instance.GetAnonymousSession() == null)
            {
                return;
            }
            if (RosterViewModel.CurrentMeeting != null)
            {
                EventManager.Instance.Send(new LeaveCallEvent());
            }
            UserManager.Instance.AnonymousLogout(null, err => LogManager.Instance.LogError("JoinByPinViewModel:: failed to delete the guest session: ", err.Message));
            WindowManager.Instance.CloseWindow(typeof(JoinByPinViewModel));
            if (NeedQuitAppAfterLeaveCall)
            {
                // The guest session is gone, so this runs the full shutdown.
                WindowManager.Instance.ShutdownApp(true, false);
            }
            else
            {
                WindowManager.Instance.CreateTaskBarIcon(true);
                WindowManager.Instance.ShowWindow(typeof(IdentityLoginViewModel));
            }
        }
    }
}
