using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RenveDex.Managers;
using RenveDex.Meetings;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Properties;
using RenveDex.ViewModels;

namespace RenveDex.Helpers
{
    /// <summary>
    /// Meeting steps shared by the main window, the call pop-ups, the roster and the web-app bridge.
    /// </summary>
    public static class MeetingHelper
    {
        private const int TurnSessionRetries = 3;
        // Outlook's olAppointmentItem and olMeeting values.
        private const int OutlookAppointmentItem = 1;
        private const int OutlookMeetingStatusMeeting = 1;

        /// <summary>
        /// Joins the meeting through the services client's meeting library when it runs (native mode),
        /// else hands the meeting on as it is. A join the library refuses because this client is too
        /// old goes to upgradeRequired; any other failure to failed.
        /// </summary>
        public static void JoinMeeting(AppWindowViewModel appViewModel, Meeting meeting, Action<Meeting> joined, Action upgradeRequired, Action<string, int> failed)
        {
            IMeetingClient meetingClient;
            if (meeting == null || string.IsNullOrEmpty(meeting.Id) || !ChimeClientManager.Instance.TryGetMeetingClient(out meetingClient))
            {
                joined?.Invoke(meeting);
                return;
            }
            LogManager.Instance.LogInfo("MeetingHelper::JoinMeeting:: joining meeting ", meeting.Id, ", upgrade deferred = ", appViewModel != null && appViewModel.IsUpgradeDefered);
            meetingClient.JoinMeetingById(meeting.Id,
                m => UIRunner.Instance.BeginInvoke(() => joined?.Invoke(m ?? meeting)),
                (message, code) =>
                {
                    LogManager.Instance.LogError("MeetingHelper::JoinMeeting:: join failed, code = ", code, ", ", message);
                    if (code == (int)MEETINGS_RESULT.CHIME_MEETING__ERROR_CLIENT_UPGRADE_REQUIRED)
                    {
                        UIRunner.Instance.BeginInvoke(() => upgradeRequired?.Invoke());
                    }
                    else
                    {
                        failed?.Invoke(message, code);
                    }
                });
        }

        /// <summary>
        /// Reloads the call and returns the current user's entry of its roster; null when the call
        /// can't be loaded or the user is not on it.
        /// </summary>
        public static Task<RosterParticipation> GetSelfRosterAsync(Meeting meeting)
        {
            var result = new TaskCompletionSource<RosterParticipation>();
            if (meeting == null || meeting.Call == null)
            {
                result.SetResult(null);
                return result.Task;
            }
            EvmevoRepository<Call>.Instance.LoadById(meeting.Call, call =>
            {
                var user = UserManager.Instance.GetUser();
                var participations = call != null && call.Roster != null ? call.Roster.Participations : null;
                result.TrySetResult(participations == null ? null : participations.FirstOrDefault(p => user != null && p.ProfileId == user.Id));
            }, err =>
            {
                LogManager.Instance.LogError("MeetingHelper::GetSelfRosterAsync:: failed to load call ", meeting.Call.Id, ": ", err.Message);
                result.TrySetResult(null);
            });
            return result.Task;
        }

        /// <summary>
        /// Asks the TURN endpoint for relay credentials for the meeting, retrying on failure; null when
        /// every attempt fails.
        /// </summary>
        public static Task<TurnSession> GetTurnSessionWithRetryAsync(Meeting meeting)
        {
            return RetryHelper.RetryAsync(TurnSessionRetries, () => GetTurnSessionAsync(meeting), session => session != null,
                error => LogManager.Instance.LogError("MeetingHelper::GetTurnSessionWithRetryAsync:: ", error));
        }

        private static Task<TurnSession> GetTurnSessionAsync(Meeting meeting)
        {
            var result = new TaskCompletionSource<TurnSession>();
            EvmevoRepository<TurnSession>.Instance.Create(new TurnSession { MeetingId = meeting.Id },
                session => result.TrySetResult(session),
                err => result.TrySetException(new Exception(string.Format("TURN session request failed ({0}): {1}", err.Code, err.Message))));
            return result.Task;
        }

        /// <summary>
        /// Large meetings show the roster in summary form; hosts are told they can still manage it.
        /// </summary>
        public static void ShowLargeCallNotification(RosterViewModel rosterViewModel, bool isOrganizerOrAdmin)
        {
            string text = isOrganizerOrAdmin
                ? "Because of the number of attendees, the roster shows a summary. As a host you can still mute and remove attendees."   // LOC
                : "Because of the number of attendees, the roster shows a summary.";   // LOC
            DialogHelper.Instance.ShowDialogEx(rosterViewModel, "Large Meeting", "This is a large meeting", text,   // LOC
                new[] { "OK" }, DialogHelper.InfoIcon, null);   // LOC
        }

        public static void ShowUserBlockedError()
        {
            DialogHelper.Instance.ShowDialogEx(null, "Unable to Call", "This call can't be placed.",   // LOC
                "One of the people you are calling can't be reached by you.",   // LOC
                new[] { "OK" }, DialogHelper.ErrorIcon, null);   // LOC
        }

        /// <summary>
        /// Opens a new Outlook meeting whose Mileage field carries the invitation for the add-in,
        /// which writes it into the meeting.
        /// </summary>
        public static void CreateOutlookMeetingRequest(List<string> schedulingEmailAddresses, string inviteText, bool usingOneTimePin)
        {
            try
            {
                dynamic outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application", true));
                dynamic appointment = outlook.CreateItem(OutlookAppointmentItem);
                appointment.MeetingStatus = OutlookMeetingStatusMeeting;
                appointment.Mileage = JsonConvert.SerializeObject(new
                {
                    IsFromApp = true,
                    UsingOneTimePIN = usingOneTimePin,
                    InviteText = inviteText,
                    SchedulingEmailAddresses = schedulingEmailAddresses ?? new List<string>()
                });
                appointment.Display(false);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("MeetingHelper::CreateOutlookMeetingRequest:: ", e.Message);
                DialogHelper.Instance.ShowDialogEx(null,
                    Resources.ScheduleDialogViewModel_Unable_To_Reach_Outlook,
                    Resources.ScheduleDialogViewModel_CreateOutlookMeetingRequest_Failed_to_connect_to_Outlook_to_schedule_meeting,
                    string.Empty,
                    new[] { Resources.ScheduleDialogViewModel_CreateOutlookMeetingRequest_OK },
                    DialogHelper.ErrorIcon, null);
            }
        }
    }
}
