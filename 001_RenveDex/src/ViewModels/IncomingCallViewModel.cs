using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using EventManager = RenveDex.Managers.EventManager;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// DataContext of the incoming-call popup, the audio picker (IsChooseAudioDialog) and the
    /// moderator passcode window. The popup closes itself when the meeting ends or the current user
    /// declines it elsewhere.
    /// </summary>
    public class IncomingCallViewModel : BaseViewModel, ICallNotificationViewModel
    {
        private const int RingTimeoutSeconds = 60;
        private const int RunningLateSeconds = 300;

        private Meeting meeting;
        private object meetingUpdateHandle;
        private Timer ringTimer;
        private bool isRinging;
        private string title, organizer, alertTitle, alertBody, passcode;
        private bool isChooseAudioDialog;

        public Window Window { get; set; }

        /// <summary>
        /// Set when the picker is opened from a roster; a choice for that roster's meeting switches
        /// its audio instead of joining again.
        /// </summary>
        public RosterViewModel rosterViewModel { get; set; }

        public bool AddCaller { get; set; }

        public bool IsStartingNewMeeting { get; set; }

        public bool NeedPlayAudio { get; set; }

        public string Title
        {
            get { return title; }
            set { SetValueAndRaiseEvent(ref title, value, () => Title); }
        }

        public string Organizer
        {
            get { return organizer; }
            set { SetValueAndRaiseEvent(ref organizer, value, () => Organizer); }
        }

        public string AlertTitle
        {
            get { return alertTitle; }
            set { SetValueAndRaiseEvent(ref alertTitle, value, () => AlertTitle); }
        }

        public string AlertBody
        {
            get { return alertBody; }
            set { SetValueAndRaiseEvent(ref alertBody, value, () => AlertBody); }
        }

        public bool IsChooseAudioDialog
        {
            get { return isChooseAudioDialog; }
            set { SetValueAndRaiseEvent(ref isChooseAudioDialog, value, () => IsChooseAudioDialog); }
        }

        /// <summary>
        /// Moderator passcode typed into the passcode window.
        /// </summary>
        public string Passcode
        {
            get { return passcode; }
            set { SetValueAndRaiseEvent(ref passcode, value, () => Passcode); }
        }

        public bool IsGroupMeeting
        {
            get { return meeting != null && meeting.IsMultipersonOrScheduled; }
        }

        public bool IsMeetingChannelSubscribed
        {
            get { return meetingUpdateHandle != null; }
        }

        public string DialInNumber
        {
            get { return meeting == null ? string.Empty : meeting.DefaultDialInNumber; }
        }

        public string MeetingPin
        {
            get { return meeting == null ? string.Empty : MeetingPinHelper.GetFormattedPIN(meeting.GetPasscodeForProfile(UserManager.Instance.GetUser())); }
        }

        /// <summary>
        /// Setting a meeting subscribes to its updates and drops the subscription of the previous
        /// one.
        /// </summary>
        public Meeting Meeting
        {
            get { return meeting; }
            set
            {
                if (meeting != null && meetingUpdateHandle != null)
                {
                    meeting.RemoveUpdateAction(meetingUpdateHandle);
                    meetingUpdateHandle = null;
                }
                meeting = value;
                if (meeting != null)
                {
                    meetingUpdateHandle = meeting.AddUpdateAction<Meeting>(OnMeetingUpdate);
                }
                RaisePropertyChanged(() => Meeting);
                RaisePropertyChanged(() => IsGroupMeeting);
                RaisePropertyChanged(() => DialInNumber);
                RaisePropertyChanged(() => MeetingPin);
            }
        }

        public ICommand JoinCommand
        {
            get { return new DelegateCommand(Join); }
        }

        public ICommand DeclineCommand
        {
            get { return new DelegateCommand(Decline); }
        }

        public ICommand MessageCommand
        {
            get { return new DelegateCommand(SendMessage); }
        }

        public ICommand RunningLateCommand
        {
            get { return new DelegateCommand(RunningLate); }
        }

        /// <summary>
        /// The parameter is the number of minutes (2, 5, 10 or 15 in the popup's menu).
        /// </summary>
        public ICommand SnoozeCommand
        {
            get { return new DelegateCommandWithParam(minutes => Snooze(Convert.ToInt32(minutes))); }
        }

        public ICommand UseMyAudioCommand
        {
            get { return new DelegateCommand(() => ChooseAudio(true)); }
        }

        public ICommand DisableAudioCommand
        {
            get { return new DelegateCommand(() => ChooseAudio(false)); }
        }

        public ICommand JoinWithPasscodeCommand
        {
            get { return new DelegateCommand(JoinWithPasscode, () => !string.IsNullOrWhiteSpace(Passcode)); }
        }

        public ICommand CloseCommand
        {
            get { return new DelegateCommand(Close); }
        }

        /// <summary>
        /// Rings until the popup closes, unless the ringtone is switched off in the settings.
        /// </summary>
        public void PlayAudio()
        {
            if (ConfigManager.AppSettings.PlayCallRingtone)
            {
                isRinging = true;
                AudioManager.Instance.Play(RenveDex.Managers.Audio.IncomingCall, true);
            }
        }

        /// <summary>
        /// Closes the popup if nobody answers it in time.
        /// </summary>
        public void SetTimer()
        {
            StopTimer();
            ringTimer = new Timer(RingTimeoutSeconds * 1000) { AutoReset = false };
            ringTimer.Elapsed += (s, e) => Close();
            ringTimer.Start();
        }

        /// <summary>
        /// Joins at once when mic and speakers are always used; otherwise the audio picker opens in
        /// place of this popup.
        /// </summary>
        private void Join()
        {
            Meeting m = meeting;
            Close();
            if (ConfigManager.AppSettings.AlwaysUseMicAndSpeakers)
            {
                EventManager.Instance.Send(new JoinedCallEvent { Meeting = m, Answered = true, UseMyAudio = true, Clicked = true, AddCaller = AddCaller });
            }
            else
            {
                EventManager.Instance.Send(new AnswerCallEvent { Meeting = m, Title = Title });
            }
        }

        private void ChooseAudio(bool useMyAudio)
        {
            Meeting m = meeting;
            bool isSwitching = rosterViewModel != null && m != null && m.Equals(rosterViewModel.CurrentMeeting);
            Close();
            EventManager.Instance.Send(new JoinedCallEvent
            {
                Meeting = m,
                Answered = true,
                Clicked = true,
                UseMyAudio = useMyAudio,
                AddCaller = AddCaller,
                IsFromSwitchToDialin = isSwitching
            });
        }

        private void Decline()
        {
            Meeting m = meeting;
            Close();
            EventManager.Instance.Send(new DeclinedCallEvent { Meeting = m });
        }

        private void RunningLate()
        {
            Meeting m = meeting;
            Close();
            EventManager.Instance.Send(new RunningLateEvent { Meeting = m, RunningLateSeconds = RunningLateSeconds });
        }

        /// <summary>
        /// Opens a conversation with the caller: the other attendee of a one-to-one call, else the
        /// organizer.
        /// </summary>
        private void SendMessage()
        {
            Meeting m = meeting;
            if (m == null)
            {
                return;
            }
            Profile user = UserManager.Instance.GetUser();
            Profile other = (!IsGroupMeeting && m.Attendees != null ? m.Attendees.FirstOrDefault(p => !p.Equals(user)) : null) ?? m.Organizer;
            Close();
            if (other != null)
            {
                EventManager.Instance.Send(new ConversationRequestedEvent(new[] { other.Id }));
            }
        }

        /// <summary>
        /// Hides the popup and raises it again, ringing, after the given minutes unless the meeting
        /// has ended by then.
        /// </summary>
        private void Snooze(int minutes)
        {
            Meeting m = meeting;
            Close();
            if (m == null)
            {
                return;
            }
            Task.Delay(TimeSpan.FromMinutes(minutes)).ContinueWith(t =>
            {
                if (!m.EndedAt.HasValue)
                {
                    WindowManager.Instance.CreatePopup(new IncomingCallEvent { Meeting = m, PlayAudio = true });
                }
            });
        }

        private void JoinWithPasscode()
        {
            MeetingPinHelper.JoinMeetingUsingPin(Passcode.Trim(), () => UIRunner.Instance.BeginInvoke(Close));
        }

        private void OnMeetingUpdate(Meeting update)
        {
            if (update == null)
            {
                return;
            }
            CallParticipation mine = update.ParticipationForCurrentUser;
            if (update.EndedAt.HasValue || (mine != null && mine.Status == CallParticipationStatus.declined))
            {
                LogManager.Instance.LogInfo("IncomingCallViewModel:: meeting ended or declined, closing the popup for ", update.Id);
                Close();
            }
        }

        private void StopTimer()
        {
            if (ringTimer != null)
            {
                ringTimer.Dispose();
                ringTimer = null;
            }
        }

        /// <summary>
        /// Stops the ring and the timer, drops the meeting subscription and closes the window.
        /// </summary>
        private void Close()
        {
            StopTimer();
            if (isRinging)
            {
                isRinging = false;
                UIRunner.Instance.BeginInvoke(() => AudioManager.Instance.Stop());
            }
            if (meeting != null && meetingUpdateHandle != null)
            {
                meeting.RemoveUpdateAction(meetingUpdateHandle);
                meetingUpdateHandle = null;
            }
            if (Window != null)
            {
                WindowManager.Instance.CloseNotificationWindow(Window, null);
            }
        }
    }
}
