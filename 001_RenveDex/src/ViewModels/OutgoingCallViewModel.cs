/*
 * Runs the caller's side of a one-to-one call popup. Assigning Meeting subscribes OnMeetingUpdate
 * to that meeting's updates and starts a looping ring-back on the UI thread. On each update the
 * code picks the other person as the first participation whose profile is not the organizer. It
 * closes when the meeting has ended, shows the decline text and closes a few seconds later when
 * that person declined, or closes and sends a join or answer event once they are online. Close is
 * guarded by isClosed so its teardown runs once: it stops the ring-back, removes the update
 * subscription, enables the call button again and closes the window.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;
using EventManager = RenveDex.Managers.EventManager;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// DataContext of the one-to-one "calling" popup. It rings back while the other person is
    /// invited, joins when they answer and shows the decline before closing when they refuse.
    /// </summary>
    public class OutgoingCallViewModel : BaseViewModel, ICallNotificationViewModel
    {
        /// <summary>
        /// How long the declined text stays up before the popup closes: 3000 ms, or 3 seconds.
        /// </summary>
        private const int DeclinedShownMilliseconds = 3000;

        private Meeting meeting;
        /// <summary>
        /// Handle returned by AddUpdateAction. While it is non-null the popup is subscribed, and a
        /// later Meeting assignment neither subscribes again nor restarts the ring-back. Close
        /// passes it to RemoveUpdateAction and then clears it.
        /// </summary>
        private object meetingUpdateHandle;
        /// <summary>
        /// Lets StopRinging queue the audio stop only once for each ring-back started.
        /// </summary>
        private bool isRinging;
        /// <summary>
        /// Set by Close. After that OnMeetingUpdate ignores every update, and the delayed close
        /// after a decline does nothing.
        /// </summary>
        private bool isClosed;
        private string organizer, alertBody;

        public Window Window { get; set; }

        public string Organizer
        {
            get { return organizer; }
            set { SetValueAndRaiseEvent(ref organizer, value, () => Organizer); }
        }

        public string AlertBody
        {
            get { return alertBody; }
            set { SetValueAndRaiseEvent(ref alertBody, value, () => AlertBody); }
        }

        /// <summary>
        /// Setting the meeting starts the ring-back and follows the meeting's updates.
        /// </summary>
        public Meeting Meeting
        {
            get { return meeting; }
            set
            {
                meeting = value;
                RaisePropertyChanged(() => Meeting);
                // Only the first non-null meeting subscribes and rings; any later assignment just
                // replaces the stored value and raises the change notice.
                if (meeting != null && meetingUpdateHandle == null)
                {
                    meetingUpdateHandle = meeting.AddUpdateAction<Meeting>(OnMeetingUpdate);
                    isRinging = true;
                    UIRunner.Instance.BeginInvoke(() => AudioManager.Instance.Play(RenveDex.Managers.Audio.RingBack, true));
                }
            }
        }

        public ICommand CancelCommand
        {
            // A new command object is built on each read.
            get { return new DelegateCommand(Cancel); }
        }

        /// <summary>
        /// Ends the meeting that was created for this call.
        /// </summary>
        private void Cancel()
        {
            Meeting m = meeting;
            // Close runs before the end request, so the ring-back stops and the update handler is
            // removed before the meeting is ended.
            Close();
            if (m != null)
            {
                m.End(null, null);
            }
        }

        private void OnMeetingUpdate(Meeting update)
        {
            if (update == null || isClosed)
            {
                return;
            }
            // The recipient is null when the call or its participations are missing. In that case
            // only the ended check below can act.
            CallParticipation recipient = update.Call == null || update.Call.Participations == null
                ? null
                : update.Call.Participations.FirstOrDefault(p => p.Profile != null && !p.Profile.Equals(update.Organizer));
            // Order matters here: an ended meeting closes the popup even when the recipient has
            // also declined or is online.
            if (update.EndedAt.HasValue)
            {
                Close();
            }
            else if (recipient != null && recipient.Status == CallParticipationStatus.declined)
            {
                StopRinging();
                AlertBody = Resources.OutgoingCallViewModel_Meeting____Declined;
                // The continuation runs on a thread-pool thread after 3 s. If the popup was
                // already closed, the isClosed guard in Close makes it a no-op.
                Task.Delay(DeclinedShownMilliseconds).ContinueWith(t => Close());
            }
            else if (recipient != null && recipient.IsOnline)
            {
                // Close runs first, so ringing stops and later updates are ignored before the call
                // is joined.
                Close();
                // Answered: the caller joins the same way as for a group call.
                if (ConfigManager.AppSettings.AlwaysUseMicAndSpeakers)
                {
                    EventManager.Instance.Send(new JoinedCallEvent { Meeting = update, Answered = true, UseMyAudio = true });
                }
                else
                {
                    EventManager.Instance.Send(new AnswerCallEvent { Meeting = update, Title = Organizer });
                }
            }
        }

        private void StopRinging()
        {
            if (isRinging)
            {
                isRinging = false;
                UIRunner.Instance.BeginInvoke(() => AudioManager.Instance.Stop());
            }
        }

        /// <summary>
        /// Closes once; the call button that the call disabled is enabled again.
        /// </summary>
        private void Close()
        {
            // A second call, for example the delayed close after the user cancelled, returns here
            // without repeating the teardown.
            if (isClosed)
            {
                return;
            }
            isClosed = true;
            StopRinging();
            if (meeting != null && meetingUpdateHandle != null)
            {
                meeting.RemoveUpdateAction(meetingUpdateHandle);
                meetingUpdateHandle = null;
            }
            // Sent on every first close, whether the call was cancelled, declined, ended or
            // answered.
            EventManager.Instance.Send(new RefreshCallButtonStatusEvent { IsEnabled = true });
            if (Window != null)
            {
                WindowManager.Instance.CloseNotificationWindow(Window, null);
            }
        }
    }
}
