/*
 * Builds and shares meeting joining details and joins meetings by PIN. The dial-in pickers choose
 * the United States toll and toll-free numbers by display-name prefix, and GetFormattedPIN groups
 * digit strings for display. CopyMeetingInfo combines both into clipboard text, while
 * GetMeetingInformation builds invitation text from an organizer profile. JoinMeetingUsingPin
 * posts a PIN join request through the repository and turns the outcome into a call event or one
 * of several dialogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Events;
using RenveDex.Controls;
using RenveDex.Properties;

namespace RenveDex.Helpers
{
    public static class MeetingPinHelper
    {
        /// <summary>
        /// The toll-free prefix begins with the toll prefix, which is why the toll picker has to
        /// exclude it explicitly.
        /// </summary>
        public const string UsDialinDisplay = "United States";
        public const string UsTollFreeDisplay = "United States Toll-Free";

        public static DialIn GetDefaultTollDialIn(List<DialIn> dialInNumbers)
        {
            // Comparisons ignore case, and entries with a blank number are skipped. Returns null
            // when nothing matches; the list itself must not be null.
            var defaultDialIn = dialInNumbers.FirstOrDefault(x => !x.DisplayString.StartsWith(UsTollFreeDisplay, StringComparison.OrdinalIgnoreCase) && x.DisplayString.StartsWith(UsDialinDisplay, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(x.Number));
            return defaultDialIn;
        }

        public static DialIn GetDefaultTollFreeDialIn(List<DialIn> dialInNumbers)
        {
            // Takes the first entry whose display text begins with the toll-free prefix and has a
            // non-blank number, or null.
            var defaultDialIn = dialInNumbers.FirstOrDefault(x => x.DisplayString.StartsWith(UsTollFreeDisplay, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(x.Number));
            return defaultDialIn;
        }

        public static string GetFormattedPIN(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            string formattedValue = string.Empty;
            Regex regex = new Regex(@"^[0-9]*$");
            // Only all-digit strings are regrouped. Ten digits split 4-2-4, so "1234567890" gives
            // "1234 56 7890"; thirteen split 4-2-4-3, so "1234567890123" gives "1234 56 7890 123".
            // Other lengths, and any string with a non-digit, come back unchanged.
            if (regex.IsMatch(s))
            {
                if (s.Length == 10)
                {
                    formattedValue = string.Format("{0} {1} {2}", s.Substring(0, 4), s.Substring(4, 2), s.Substring(6));
                }
                else if (s.Length == 13)
                {
                    formattedValue = string.Format("{0} {1} {2} {3}", s.Substring(0, 4), s.Substring(4, 2), s.Substring(6, 4), s.Substring(10));
                }
                else
                {
                    formattedValue = s;
                }
            }
            else
            {
                formattedValue = s;
            }
            return formattedValue;
        }

        public static string GetMeetingInformation(Profile organizer)
        {
            // Only the vanity name and its passcode are checked; other organizer fields go into
            // AppendFormat as they are, where null formats as empty text.
            if(organizer.VanityName == null || organizer.VanityName.Passcode == null)
            {
                return string.Empty;
            }

            StringBuilder sbRet = new StringBuilder(Properties.Resources.MeetingPinHelper_GetMeetingInformation_13);
            sbRet.AppendFormat(Properties.Resources.MeetingPinHelper_GetMeetingInformation_14, organizer.FullName, organizer.TollDialIn, organizer.VanityName.Passcode, organizer.VanityName.MeetingJoinUrl);
            // The toll-free number and international dial-in link are added only for organizers
            // with premium dial-in enabled; the closing app instructions are always appended.
            if(organizer.HasPremiumPotsEnabled)
            {
                sbRet.AppendFormat(Properties.Resources.MeetingPinHelper_GetMeetingInformation_15, organizer.TollFreeDialIn, organizer.VanityName.Passcode, organizer.InternationalDialInInfoUrl);
            }
            sbRet.Append("\r\nOR JOIN THE MEETING USING THE NORTHWIND CHIME APP\r\nGet the Northwind Chime app. https://app.example/download/\r\nCreate a Northwind Chime account within the app, and Northwind Chime will automatically call you when the meeting begins. You don't need to do anything else.");

            return sbRet.ToString();
        }

        /// <summary>
        /// Sends a PinJoins request carrying only the PIN. The repository's Create calls one of the
        /// two lambdas below, with either the join result or an error.
        /// </summary>
        public static void JoinMeetingUsingPin(string pin, Action okCallback = null)
        {
            LogManager.Instance.LogInfo("Joining a meeting by PIN...", false);
            var routeToJoinMeetingUsingByPin = new PinJoins();
            routeToJoinMeetingUsingByPin.Pin = pin;
            EvmevoRepository<PinJoins>.Instance.Create(routeToJoinMeetingUsingByPin, (meeting) =>
            {
                // meeting is the create response; its Meeting property holds the meeting being
                // joined.
                LogManager.Instance.LogInfo(string.Format("Sending answer call event for meeting : {0}", meeting.Id), false);
                // okCallback runs on every successful response, before the joinability check, so
                // it fires even when the meeting has already ended; it is never called on error.
                if (okCallback != null)
                {
                    okCallback();
                }
                if (meeting.Meeting.IsJoinable)
                {
                    // With the always-use-mic-and-speakers setting, the call is joined directly
                    // with local audio. Otherwise an answer prompt is raised, titled as a group
                    // call for ad hoc meetings and as a meeting otherwise.
                    if(ConfigManager.AppSettings.AlwaysUseMicAndSpeakers)
                    {
                        EventManager.Instance.Send<JoinedCallEvent>(new JoinedCallEvent { Meeting = meeting.Meeting, Answered = true, UseMyAudio = true });

                    }
                    else
                    {
                        EventManager.Instance.Send<AnswerCallEvent>(new AnswerCallEvent { Meeting = meeting.Meeting, Title = meeting.Meeting.IsAdhocMeeting ? Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_Group_Call : Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_Meeting });
                    }
                }
                else
                {
                    // A non-joinable meeting is reported as already ended.
                    DialogHelper.Instance.ShowDialogEx(null, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_Meeting_Ended, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_This_meeting_has_already_been_ended_, string.Empty, new string[] { Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_OK }, DialogHelper.WarningIcon, null, null, null, double.NaN, false);
                }
            },
            (err) =>
            {
                LogManager.Instance.LogError(string.Format("Failed to join a meeting by PIN: {0}", err.Message));

                // Checks run in this order and the first match picks the dialog; anything
                // unmatched, including unrecognized codes, ends in the invalid meeting ID dialog.
                if (Meeting.IsMeetingNotStartedError(err))
                {
                    DialogHelper.Instance.ShowDialogEx(null, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_Meeting_Has_Not_Started, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_Your_meeting_will_begin_soon__Please_try_to_join_again_in_a_few_minutes_, null, new string[] { Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_OK }, DialogHelper.WarningIcon, null, null, null, double.NaN, false);
                }
                else if (Meeting.IsMeetingLockedByOrganizerError(err))
                {
                    DialogHelper.Instance.ShowDialogEx(null, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_Meeting_Locked, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_The_host_has_locked_this_meeting__Try_again_after_it_has_been_unlocked_, string.Empty, new string[] { Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_OK }, DialogHelper.WarningIcon, null, null, null, double.NaN, false);
                }
                else if (Meeting.IsMeetingPINAnotherAttendeesError(err))
                {
                    DialogHelper.Instance.ShowDialogEx(null, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_Unable_to_Join_Meeting, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_The_meeting_could_not_be_joined_using_the_PIN_specified__since_the_PIN_belongs_to_another_attendee_, string.Empty, new string[] { Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_OK }, DialogHelper.WarningIcon, null, null, null, double.NaN, false);
                }
                else if (err.IsPaywallDisabledError(false))
                {
                    // The paywall and capacity checks are extension methods on the error, and the
                    // paywall branch reuses the ad hoc meeting upgrade message.
                    PaywallSettingHelper.ShowPaywallSettingDisabledDialog(Properties.Resources.AbstractConversationViewModel_StartAdHocMeeting_Evmevo_Pro_is_required_to_use_this_feature__Contact_sales_to_upgrade_or_start_a_free_trial_);
                }
                else if (err.IsMeetingAtCapacity())
                {
                    ShowMeetingAtCapacityDialog(Properties.Resources.Meeting_at_capacity_message_join);
                }
                else if(err.Code == -1)
                {
                    DialogHelper.Instance.ShowDialogEx(null, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_Unable_to_connect_to_the_internet, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_Unable_to_connect_to_the_internet, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_No_network_connection_found, new string[] { Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_OK }, DialogHelper.ErrorIcon, null, null, null, double.NaN, false);
                }
                else
                {
                    DialogHelper.Instance.ShowDialogEx(null, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_Invalid_Meeting_ID, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_Invalid_Meeting_ID, Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_Check_the_Meeting_ID_and_try_again_, new string[] { Properties.Resources.MeetingPinHelper_JoinMeetingUsingPin_OK }, DialogHelper.ErrorIcon, null, null, null, double.NaN, false);
                }
            }, true);
        }

        public static void ShowMeetingAtCapacityDialog(string message)
        {
            // Shows a single-button error dialog whose callback ignores the result.
            DialogHelper.Instance.ShowDialogEx(
                null,
                Properties.Resources.Meeting_at_capacity_title,
                message,
                string.Empty,
                new string[]
                {
                        Properties.Resources.Meeting_at_capacity_ok,
                },
                DialogHelper.ErrorIcon,
                (ret) =>
                {
                },
                null,
                0,
                double.NaN,
                false
                    );
        }

        public static void CopyMeetingInfo(Meeting meeting)
        {
            Meeting currentMeeting = meeting;
            // A null meeting copies nothing and leaves the clipboard as it was.
            if (currentMeeting == null)
                return;

            StringBuilder sb = new StringBuilder();
            //Url, PIN, number for calls within the US, and number for calls outside the US.
            sb.AppendFormat("{0}\r\n", currentMeeting.MeetingJoinURL);
            // The meeting ID and the passcode both go through GetFormattedPIN, so 10- and 13-digit
            // values are grouped with spaces.
            sb.AppendFormat(Properties.Resources.MeetingPinHelper_CopyMeetingInfo_, GetFormattedPIN(currentMeeting.MeetingIdForDisplay));
            DialIn tollDialIn = GetDefaultTollDialIn(currentMeeting.DialIns);
            DialIn tollFreeDialIn = GetDefaultTollFreeDialIn(currentMeeting.DialIns);
            // Toll and toll-free lines are written only when a matching dial-in exists, and the
            // international link only when it is non-empty.
            if (tollDialIn != null)
            {
                sb.AppendFormat(Properties.Resources.MeetingPinHelper_CopyMeetingInfo_1, tollDialIn.Number);
            }
            sb.AppendFormat(Properties.Resources.MeetingPinHelper_GetMeetingInformation_8, GetFormattedPIN(currentMeeting.Passcode));
            if (tollFreeDialIn != null)
            {
                sb.AppendFormat(Properties.Resources.MeetingPinHelper_GetMeetingInformation_11, tollFreeDialIn.Number);
            }
            if (!string.IsNullOrEmpty(currentMeeting.InternationalDialinInfoUrl))
            {
                sb.AppendFormat(Properties.Resources.MeetingPinHelper_CopyMeetingInfo_2, currentMeeting.InternationalDialinInfoUrl);
            }

            SystemHelper.CopyToClipboard(sb.ToString());
        }

        public static string GenerateMeetingUrl(string PIN)
        {
            // The current environment string is placed directly before the meetings host name, and
            // the PIN becomes the path segment before /screen.
            return string.Format("https://{0}meetings.example/{1}/screen", EnvironmentHelper.GetCurrentEnvironment(), PIN);
        }
    }
}
