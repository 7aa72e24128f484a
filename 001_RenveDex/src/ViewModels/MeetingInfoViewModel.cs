/*
 * Exposes one meeting for an info window: its PIN and display ID, both formatted by
 * MeetingPinHelper, plus commands to close the window, open a link and copy the meeting info.
 */
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;

namespace RenveDex.ViewModels
{
    public class MeetingInfoViewModel : BaseViewModel
    {
        private Meeting currentMeeting;
        public Meeting CurrentMeeting
        {
            get { return currentMeeting; }
            set
            {
                // The formatted properties are computed from CurrentMeeting, so they are raised
                // here as well; otherwise bindings would keep showing stale text.
                SetValueAndRaiseEvent(ref currentMeeting, value, () => CurrentMeeting);
                RaisePropertyChanged(() => FormattedMeetingPIN);
                RaisePropertyChanged(() => FormattedMeetingID);
            }
        }

        public string FormattedMeetingPIN
        {
            get
            {
                // A null meeting gives empty text instead of being formatted.
                if (CurrentMeeting == null)
                {
                    return string.Empty;
                }
                return MeetingPinHelper.GetFormattedPIN(CurrentMeeting.Passcode);
            }
        }

        public string FormattedMeetingID
        {
            get
            {
                if (CurrentMeeting == null)
                {
                    return string.Empty;
                }
                // The display ID goes through the same PIN formatter as the passcode.
                return MeetingPinHelper.GetFormattedPIN(CurrentMeeting.MeetingIdForDisplay);
            }
        }

        public Window window { get; set; }

        public ICommand CloseMeetingInfoWindow
        {
            get { return new DelegateCommand(() =>
            {
                if (window != null)
                {
                    // The window closes only if it was assigned; when it is null the command does
                    // nothing.
                    WindowManager.Instance.CloseNotificationWindow(window);
                }
            }); }
        }

        public ICommand OpenHyperlinkCommand
        {
            // The command parameter is passed on as the URL, along with a fixed error message.
            get { return new DelegateCommandWithParam<string>((url) => ProcessStartHelper.StartProcess(url, "Error load browser...", null)); }
        }

        public ICommand CopyMeetingInfoCommand
        {
            get { return new DelegateCommand(() => { MeetingPinHelper.CopyMeetingInfo(CurrentMeeting); }); }
        }
    }
}
