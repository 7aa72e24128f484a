/*
 * Loads ScheduleMeetingInfo for either the personal or the one-time PIN path and builds an
 * invitation text from it. The constructor loads with the saved default choice. Toggling
 * UsePersonalId saves the new default and loads again. ScheduleCommand stays disabled while a load
 * runs or before any info has arrived. Schedule closes the dialog and then sends the text to
 * Outlook or to the clipboard.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Properties;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// Schedule-a-meeting dialog: the user picks the personal or a one-time meeting ID and a
    /// calendar. Outlook gets a meeting request with the invitation; for any other calendar the
    /// invitation goes to the clipboard.
    /// </summary>
    public class ScheduleDialogViewModel : BaseViewModel
    {
        private bool _usePersonalId;
        private string _selectedCalendar;
        /// <summary>
        /// Null until the first successful load; each success replaces it, and a failed load leaves
        /// the previous value in place.
        /// </summary>
        private ScheduleMeetingInfo _info;
        private bool _isLoading;

        public ScheduleDialogViewModel()
        {
            Calendars = new List<string>
            {
                Resources.ScheduleDialogViewModel_ScheduleDialogViewModel_Outlook_Calendar,
                Resources.ScheduleDialogViewModel_ScheduleDialogViewModel_Other
            };
            // The Outlook calendar is the initial choice.
            _selectedCalendar = Calendars[0];
            // The field is set directly, without the setter, so construction neither saves the
            // config nor starts a second load.
            _usePersonalId = ConfigManager.AppSettings.DefaultUsePersonalIDForScheduleMeeting;
            LoadMeetingInfo();
        }

        public List<string> Calendars { get; private set; }

        public string SelectedCalendar
        {
            get { return _selectedCalendar; }
            set { SetValueAndRaiseEvent(ref _selectedCalendar, value, () => SelectedCalendar); }
        }

        /// <summary>
        /// Changing the choice is remembered as the default and loads that ID's meeting details.
        /// </summary>
        public bool UsePersonalId
        {
            get { return _usePersonalId; }
            set
            {
                // The guard means setting the same value saves nothing and loads nothing.
                if (_usePersonalId != value)
                {
                    SetValueAndRaiseEvent(ref _usePersonalId, value, () => UsePersonalId);
                    ConfigManager.AppSettings.DefaultUsePersonalIDForScheduleMeeting = value;
                    ConfigManager.Save();
                    LoadMeetingInfo();
                }
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetValueAndRaiseEvent(ref _isLoading, value, () => IsLoading); }
        }

        public ICommand ScheduleCommand
        {
            // Schedule is offered only when no load is running and some info has loaded.
            get { return new DelegateCommand(Schedule, () => !IsLoading && _info != null); }
        }

        public ICommand CloseCommand
        {
            get { return new DelegateCommand(CloseWindow); }
        }

        private void LoadMeetingInfo()
        {
            Profile user = UserManager.Instance.GetUser();
            // With no user no load starts; _info stays null, so Schedule stays disabled.
            if (user == null)
            {
                return;
            }
            IsLoading = true;
            EvmevoRepository<ScheduleMeetingInfo>.Instance.Get(
                new ScheduleMeetingInfo { Profile = user, Path = _usePersonalId ? ScheduleMeetingInfoPath.personal_pin_info : ScheduleMeetingInfoPath.onetime_pin_info },
                null,
                info =>
                {
                    _info = info;
                    IsLoading = false;
                },
                err =>
                {
                    IsLoading = false;
                    LogManager.Instance.LogError("Error loading ScheduleMeetingInfo......" + err.Message);
                    // On failure IsLoading is cleared and a general error is shown, but _info is
                    // not reset.
                    err.ShowGeneralError(false);
                }, true);
        }

        /// <summary>
        /// The invitation text in the same form as the meeting information of the personal ID.
        /// </summary>
        private string GetInviteText()
        {
            var text = new StringBuilder(Resources.MeetingPinHelper_GetMeetingInformation_13);
            // The user's full name and the loaded dial-in, passcode and join link fill the main
            // invitation format.
            text.AppendFormat(Resources.MeetingPinHelper_GetMeetingInformation_14, UserManager.Instance.GetUser().FullName, _info.TollDialin, _info.BridgePasscode, _info.MeetingJoinUrl);
            // The toll-free section is added only when premium dial-in is enabled.
            if (_info.HasPremiumPotsEnabled)
            {
                text.AppendFormat(Resources.MeetingPinHelper_GetMeetingInformation_15, _info.TollFreeDialIn, _info.BridgePasscode, _info.InternationalDialinInfoUrl);
            }
            return text.ToString();
        }

        private void Schedule()
        {
            string inviteText = GetInviteText();
            // The dialog closes before the Outlook request is created or the text is copied.
            CloseWindow();
            // The choice is matched by its display string, so anything other than the Outlook
            // entry goes to the clipboard.
            if (SelectedCalendar == Resources.ScheduleDialogViewModel_ScheduleDialogViewModel_Outlook_Calendar)
            {
                // The scheduling address is the only recipient, and the last argument says whether
                // a one-time ID is used.
                MeetingHelper.CreateOutlookMeetingRequest(new List<string> { _info.SchedulingAddress }, inviteText, !_usePersonalId);
            }
            else
            {
                SystemHelper.CopyToClipboard(inviteText);
            }
        }

        private void CloseWindow()
        {
            WindowManager.Instance.CloseWindow(typeof(ScheduleDialogViewModel));
        }
    }
}
