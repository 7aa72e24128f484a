/*
 * Drives a join-meeting window in which the user either picks one of the listed joinable meetings
 * or types a PIN. AddJoinableMeeting fills the list, clears each item's Flag and switches between
 * the list and PIN-entry views. JoinCommand's can-execute and execute paths both branch on
 * HasJoinableMeeting and IsJoinMeetingWithPINChecked. PIN joins go through MeetingPinHelper, while
 * a started meeting is sent as a JoinedCallEvent; both close the window.
 */
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Properties;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace RenveDex.ViewModels
{
    public class JoinMeetingViewModel : BaseViewModel
    {
        /// <summary>
        /// Backs JoinableMeetings, whose getter returns this same instance, so items added here
        /// reach bound views through the collection's change notifications.
        /// </summary>
        public ObservableCollection<UpComingMeetings> _joinableMeetings = new ObservableCollection<UpComingMeetings>();
        private string _meetingPIN = string.Empty;
        /// <summary>
        /// Defaults to true, so when meetings are listed the PIN path is chosen until the user
        /// switches it off.
        /// </summary>
        private bool _isJoinMeetingWithPINChecked = true;

        private bool _hasJoinableMeeting;
        private bool _showEnteringPINView;

        private bool _isLoading = true;

        public bool HasJoinableMeeting
        {
            get
            {
                return _hasJoinableMeeting;
            }
            set
            {
                SetValueAndRaiseEvent(ref _hasJoinableMeeting, value, () => HasJoinableMeeting);
            }
        }

        public bool ShowEnteringPINView
        {
            get
            {
                return _showEnteringPINView;
            }
            set
            {
                SetValueAndRaiseEvent(ref _showEnteringPINView, value, () => ShowEnteringPINView);
            }
        }

        public ObservableCollection<UpComingMeetings> JoinableMeetings
        {
            get
            {
                return _joinableMeetings;
            }
        }

        public string MeetingPIN
        {
            get
            {
                return _meetingPIN;
            }
            set
            {
                SetValueAndRaiseEvent(ref _meetingPIN, value, () => MeetingPIN);
            }
        }

        public bool IsJoinMeetingWithPINChecked
        {
            get
            {
                return _isJoinMeetingWithPINChecked;
            }
            set
            {
                SetValueAndRaiseEvent(ref _isJoinMeetingWithPINChecked, value, () => IsJoinMeetingWithPINChecked);
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                SetValueAndRaiseEvent(ref _isLoading, value, () => IsLoading);
            }
        }

        public void AddJoinableMeeting(List<UpComingMeetings> joinableMeetings)
        {
            foreach (var joinableMeeting in joinableMeetings)
            {
                // Flag marks the selected meeting. Clearing it leaves nothing pre-selected, so the
                // list path cannot execute until the user picks a meeting.
                joinableMeeting.Flag = false;
                JoinableMeetings.Add(joinableMeeting);
            }
            // Example: an empty input with an empty collection leaves HasJoinableMeeting false and
            // shows the PIN view. Items are only appended, never cleared, so meetings from an
            // earlier call remain.
            HasJoinableMeeting = JoinableMeetings.Count > 0;
            ShowEnteringPINView = !HasJoinableMeeting;
        }
        
        public ICommand JoinCommand
        {
            get { return new DelegateCommand(OnJoinMeeting, CanExecuteJoinMeeting); }
        }

        private bool CanExecuteJoinMeeting()
        {
            var ableToJoin = false;
            if (HasJoinableMeeting)
            {
                // With meetings listed, the command needs either a non-empty PIN or one flagged
                // meeting, depending on the PIN checkbox. With no meetings, only a non-empty PIN
                // counts. The PIN's content is not checked beyond being non-empty.
                ableToJoin = IsJoinMeetingWithPINChecked ? !string.IsNullOrEmpty(MeetingPIN) : JoinableMeetings.Any(x => x.Flag == true);
            }
            else
            {
                ableToJoin = !string.IsNullOrEmpty(MeetingPIN);
            }

            return ableToJoin;
        }

        private void OnJoinMeeting()
        {
            if (HasJoinableMeeting)
            {
                if (IsJoinMeetingWithPINChecked)
                {
                    JoinMeetingUsingPin();
                    return;
                }

                // If several meetings are flagged, the first one in list order is used.
                var selectedMeeting = JoinableMeetings.FirstOrDefault(x => x.Flag == true);
                
                if (selectedMeeting != null)
                {
                    // A null StartedAt means the meeting has not started. It is joined by the
                    // attendance passcode if one exists; otherwise an error is only logged and the
                    // window stays open.
                    if (selectedMeeting.StartedAt == null)
                    {
                        if (selectedMeeting.Attendance != null)
                        {
                            // The meeting hasn't started yet --- use the PIN to start the meeting or wait for somebody else to start it
                            LogManager.Instance.LogInfo("Selected meeting hasn't started yet. Joining using PIN... ");
                            JoinMeetingUsingPin(selectedMeeting.Attendance.Passcode);
                        }
                        else
                        {
                            LogManager.Instance.LogError("Selected meeting hasn't started yet nor does it have any PIN. Meeting Id = " + selectedMeeting.Id);
                        }
                    }
                    else
                    {
                        // We have the meeting, so join it now
                        EventManager.Instance.Send(new JoinedCallEvent { Meeting = selectedMeeting });
                        // The window closes right after the event is sent, without waiting for any
                        // result.
                        WindowManager.Instance.CloseWindow(typeof(JoinMeetingViewModel));
                    }
                }
            }
            else
            {
                JoinMeetingUsingPin();
            }
        }

        public void JoinMeetingUsingPin(string pin = null)
        {
            // A null or empty argument falls back to the typed MeetingPIN, so a selected meeting's
            // passcode is used only when it is non-empty.
            pin = string.IsNullOrEmpty(pin) ? this.MeetingPIN : pin;
            // The window closes only from the callback passed to MeetingPinHelper.
            MeetingPinHelper.JoinMeetingUsingPin(pin, () =>
            {
                WindowManager.Instance.CloseWindow(typeof(JoinMeetingViewModel));
            });
        }
    }
}
