/*
 * Receives calls from the hosted web page and turns them into desktop actions: chat and room
 * notifications, meeting join, start, schedule and ring requests, attachment downloads, reload
 * requests and log lines. Most methods take a JSON string and return early with a log line when it
 * is null or empty. They then deserialize it with Json.NET into a model type and either hand the
 * result to a manager singleton or publish an event through EventManager. Most of them catch and
 * log exceptions instead of rethrowing them. The class holds no fields beyond two type-name
 * constants, which suits the single shared instance bound into browsers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RenveDex.Events;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.ViewModels;

namespace RenveDex.Helpers
{
    public class JsDesktopCallbackHelper
    {
        /// <summary>
        /// These are the LibNotification.Type values that onNotificationReceived routes on; the
        /// string switch compares them case-sensitively, so a type written as conversationMessage
        /// goes to the default branch.
        /// </summary>
        private const string ConversationMessage = "ConversationMessage";
        private const string RoomMessage = "RoomMessage";

        /// <summary>
        /// Deserializes a notification JSON and routes it by type. Invalid JSON is logged and, like
        /// a missing LibNotification, ends the call without raising any event.
        /// </summary>
        public void onNotificationReceived(string notification)
        {
            // Starts as null, so a failed parse falls through to the null check below rather than
            // leaving the method inside the catch.
            ExpressNotification expressNotification = null;
            try
            {
                expressNotification = JsonConvert.DeserializeObject<ExpressNotification>(notification);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("JsDesktopCallbackHelper::onNotificationReceived, failed to deserialize json, message = ", e.Message);
            }

            if (expressNotification == null || expressNotification.LibNotification == null) return;

            var notifyContent = expressNotification.LibNotification;
            LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onNotificationReceived, notification type = ",
                notifyContent.Type);

            switch (notifyContent.Type)
            {
                case ConversationMessage:
                    // A chat message always raises an IncomingChatEvent marked as new and noisy,
                    // with the message built from the whole notification.
                    TextMessage textMessage = TextMessage.CreateInstance(expressNotification);
                    IncomingChatEvent incomingChatEvent = new IncomingChatEvent
                    {
                        IsNew = true,
                        IsNoisy = true,
                        ReceivedMessage = textMessage
                    };
                    EventManager.Instance.Send(incomingChatEvent);
                    break;
                case RoomMessage:
                {
                    ChatRoomMessage roomMessage = ChatRoomMessage.CreateInstance(expressNotification);
                    // A room message is dropped only when its room is a meeting room and
                    // MeetingManager says meeting notifications are hidden; any other room message
                    // launches a notification, with expressNotification.Audio passed along.
                    if (MeetingManager.Instance.IsMeetingRoom(roomMessage.RoomId) &&
                        !MeetingManager.Instance.ShouldShowMeetingNotifications())
                    {
                        break;
                    }
                    WindowManager.Instance.LaunchRoomMessageNotification(roomMessage, expressNotification.Audio);
                    break;
                }
                default:
                    // Unrecognised types are only logged as a warning.
                    LogManager.Instance.LogWarning("JsDesktopCallbackHelper:: unknown notification type = ",
                        notifyContent.Type);
                    break;
            }
        }

        // Initiate a join to a call/meeting with the meeting ID and title
        // expressMeetingJson is of the format ExpressMeeting
        public void onShowJoinForMeeting(string jsonMessage)
        {
            LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onShowJoinForMeeting:: Request to join a meeting... ");

            // Don't process the message if it is invalid
            if (string.IsNullOrEmpty(jsonMessage))
            {
                LogManager.Instance.LogError(
                    "JsDesktopCallbackHelper::onShowJoinForMeeting:: No valid meeting json was passed; cancel request.");
                return;
            }

            try
            {
                ExpressMeeting expressMeeting = JsonConvert.DeserializeObject<ExpressMeeting>(jsonMessage);
                // MeetingType is compared ignoring case, so adhoc or AdHoc gives Adhoc and any
                // other value, such as scheduled, gives Scheduled; JSON without a MeetingType
                // makes Equals throw, the catch logs it, and no join starts.
                Models.Meeting.MeetingClass meetingClass = expressMeeting.MeetingType.Equals("adhoc", StringComparison.OrdinalIgnoreCase)
                    ? Models.Meeting.MeetingClass.Adhoc
                    : Models.Meeting.MeetingClass.Scheduled;
                // The meeting ID and title are passed to MeetingManager exactly as they came from
                // the JSON.
                MeetingManager.Instance.InitiateJoinMeeting(expressMeeting.MeetingID, expressMeeting.Title,
                    meetingClass);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("JsDesktopCallbackHelper::onShowJoinForMeeting:: An exception occurred while attempting to send a request to join a call... : ",
                    e.Message, " - ", e.StackTrace);
            }
        }

        // Initiate a join to a call/meeting using PIN
        public void onJoinMeetingByPin(string pinJSON)
        {
            try
            {
                LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onJoinMeetingByPin:: Request to join a meeting... ");

                // Don't process the message if it is invalid
                if (string.IsNullOrEmpty(pinJSON))
                {
                    LogManager.Instance.LogError(
                        "JsDesktopCallbackHelper::onJoinMeetingByPin:: No valid meeting PIN json was passed; cancel request.");
                    return;
                }

                // Json.NET returns null for the text null, which makes the PinID read throw; the
                // catch logs that like any other parse error.
                ExpressMeetingPIN pin = JsonConvert.DeserializeObject<ExpressMeetingPIN>(pinJSON);

                // Only PinID comes from the JSON; the second argument is always null here.
                MeetingPinHelper.JoinMeetingUsingPin(pin.PinID, null);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("JsDesktopCallbackHelper::onJoinMeetingByPin:: An exception occurred while processing a join call request... : ", e.Message, " - ", e.StackTrace);
            }
        }

        // Initiate a call/meeting with a user's PIN
        public void onStartMeeting(string pinJSON)
        {
            try
            {
                LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onStartMeeting:: Request to start a meeting... ");

                // Don't process the message if it is invalid
                if (string.IsNullOrEmpty(pinJSON))
                {
                    LogManager.Instance.LogError(
                        "JsDesktopCallbackHelper::onStartMeeting:: No valid meeting PIN json was passed; cancel request.");
                    return;
                }

                ExpressMeetingPIN expressMeetingPIN = JsonConvert.DeserializeObject<ExpressMeetingPIN>(pinJSON);
                // Only the PIN type reaches the event: UNIQUE means a personal meeting and every
                // other type does not; the PIN value itself is not forwarded.
                bool isPersonalMeeting = expressMeetingPIN.PINType == EMeetingPINType.UNIQUE;

                StartCallEvent callEvent = new StartCallEvent(isPersonalMeeting);

                EventManager.Instance.Send(callEvent);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("JsDesktopCallbackHelper::onStartMeeting:: An exception occurred while processing a start call request... : ", e.Message, " - ", e.StackTrace);
            }
        }

        // Schedule a call/meeting with a user's email and a group PIN
        public void onScheduleMeeting(string inviteJSON)
        {
            try
            {
                LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onScheduleMeeting:: request to schedule a meeting... ");

                // Don't process the message if it is invalid
                if (string.IsNullOrEmpty(inviteJSON))
                {
                    LogManager.Instance.LogError(
                        "JsDesktopCallbackHelper::onScheduleMeeting:: No valid meeting invite json was passed; cancel request.");
                    return;
                }

                ExpressMeetingInvite expressMeetingInvite = JsonConvert.DeserializeObject<ExpressMeetingInvite>(inviteJSON);

                // Only the Conference PIN type sets the conference flag; the addresses and invite
                // text go to MeetingHelper as deserialized.
                bool isConference = expressMeetingInvite.PINType == EMeetingPINType.Conference;

                MeetingHelper.CreateOutlookMeetingRequest(expressMeetingInvite.SchedulingEmailAddresses, expressMeetingInvite.InviteText, isConference);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("JsDesktopCallbackHelper::onScheduleMeeting:: An exception occurred while processing a start call request... : ", e.Message, " - ", e.StackTrace);
            }
        }

        // Schedule an online call with a user's email and PIN (no invite text passed in)
        public void onScheduleAMeeting()
        {
            LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onScheduleAMeeting:: Request to schedule a meeting... ");
            // Takes no input, so it cannot fail on bad JSON; it only publishes a
            // ScheduleCallEvent.
            EventManager.Instance.Send(new ScheduleCallEvent());
        }

        // Start a conference meeting with an array of attendees' email addresses
        // The meeting will be called by the PIN of the current user's profile
        public void onCreateMeetingWithAttendees(string attendeesJSON)
        {
            LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onCreateMeetingWithAttendees:: Request to start a meeting with a list of attendees...");

            // Don't process the message if it is invalid
            if (string.IsNullOrEmpty(attendeesJSON))
            {
                LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onCreateMeetingWithAttendees:: Request to start a meeting without a list of attendees; cancel request...");
                return;
            }

            try
            {
                // Expects a JSON array of strings such as ["first","second"], passed on as an
                // array with no phone numbers; [] passes an empty array, and null fails at ToArray
                // and is only logged.
                List<string> attendees = JsonConvert.DeserializeObject<List<string>>(attendeesJSON);
                MeetingManager.Instance.StartAdhocMeeting(attendees.ToArray(), null);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("JsDesktopCallbackHelper::onCreateMeetingWithAttendees:: An exception occurred while attempting to start a call... : ", e.Message, " - ", e.StackTrace);
            }
        }

        public void onCreateMeetingWithPhoneNumbers(string phonesJSON)
        {
            LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onCreateMeetingWithPhoneNumbers:: Request to start a meeting with a list of phone numbers...");

            // Don't process the message if it is invalid
            if (string.IsNullOrEmpty(phonesJSON))
            {
                LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onCreateMeetingWithPhoneNumbers:: Request to start a meeting without a list of phone numbers; cancel request...");
                return;
            }

            try
            {
                List<string> phones = JsonConvert.DeserializeObject<List<string>>(phonesJSON);
                // Mirrors onCreateMeetingWithAttendees: here the list goes into the phone slot,
                // the attendee slot is null, and the list is passed without turning it into an
                // array.
                MeetingManager.Instance.StartAdhocMeeting(null, phones);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("JsDesktopCallbackHelper::onCreateMeetingWithPhoneNumbers:: An exception occurred while attempting to start a call... : ", e.Message, " - ", e.StackTrace);
            }
        }
        public void onRingMeeting(string meetingIdJSON)
        {
            try
            {
                LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onRingMeeting:: Incoming call ...");

                // Don't process the message if it is invalid
                if (string.IsNullOrEmpty(meetingIdJSON))
                {
                    LogManager.Instance.LogError(
                        "JsDesktopCallbackHelper::onRingMeeting:: No valid meeting json was passed; cancel request.");
                    return;
                }

                // The whole ExpressRing is handed to MeetingManager.RetrieveMeeting; this method
                // reads none of its fields.
                ExpressRing ring = JsonConvert.DeserializeObject<ExpressRing>(meetingIdJSON);

                MeetingManager.Instance.RetrieveMeeting(ring);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("JsDesktopCallbackHelper::onRingMeeting:: An exception occurred while processing an incoming call... : ",
                        e.Message, " - ", e.StackTrace);
            }
        }
        public void onStopRingMeeting(string meetingIdJSON)
        {
            try
            {
                LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onStopRingMeeting:: Request to stop ringing the call");

                // Don't process the message if it is invalid
                if (string.IsNullOrEmpty(meetingIdJSON))
                {
                    LogManager.Instance.LogError(
                        "JsDesktopCallbackHelper::onRingMeeting:: No valid meeting json was passed; cancel request.");
                    return;
                }

                // Takes the same ExpressRing payload as onRingMeeting but carries only its
                // MeetingID, which becomes the event's CallID.
                ExpressRing ring = JsonConvert.DeserializeObject<ExpressRing>(meetingIdJSON);

                StopCallNotificationEvent stopCallNotification = new StopCallNotificationEvent();
                stopCallNotification.CallID = ring.MeetingID;

                EventManager.Instance.Send(stopCallNotification);
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("JsDesktopCallbackHelper::onStopRingMeeting:: An exception occurred while attempting to stop the ring : ",
                        e.Message, " - ", e.StackTrace);
            }
        }

        /// <summary>
        /// Opens a viewer or a save window for an attachment described in ExpressAttachment JSON;
        /// nothing is returned to the page, so the outcome shows only as a window or a log line.
        /// </summary>
        public void downloadAttachment(string attachmentJSON)
        {
            try
            {
                LogManager.Instance.LogInfo("JsDesktopCallbackHelper::downloadAttachment:: Request to download an attachment...");

                // Don't process the message if it is invalid
                if (string.IsNullOrEmpty(attachmentJSON))
                {
                    LogManager.Instance.LogError(
                        "JsDesktopCallbackHelper::downloadAttachment:: No valid attachment json was passed; cancel request.");
                    return;
                }

                // Deserialized as ExpressAttachment but used only through IAttachment, which is
                // also the type the view models receive.
                IAttachment attach =
                    JsonConvert.DeserializeObject<ExpressAttachment>(attachmentJSON);

                // The checks run in order: a missing type or blank URL first, then blob: URLs,
                // then the content type. A blob: URL is dropped without any log line.
                if (attach.ContentType == null || string.IsNullOrWhiteSpace(attach.Url))
                {
                    // the content type or url should never be empty
                    LogManager.Instance.LogWarning("JsDesktopCallbackHelper::downloadAttachment:: Attachment type and url can't be null!");
                }
                else if (attach.Url.StartsWith("blob:", StringComparison.OrdinalIgnoreCase))
                {
                    // Blob URLs are not handled here
                }
                else
                {
                    // This is a case-insensitive prefix match: image/png or IMAGE/JPEG opens the
                    // image viewer, while application/pdf, for example, opens the save-attachment
                    // window.
                    if (attach.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                    {
                        // treat it as an image
                        var viewModel = new ExpressImageViewerViewModel(attach);
                        WindowManager.Instance.ShowWindow(
                            typeof(WindowsImageViewerViewModel),
                            viewModel,
                            typeof(AppWindowViewModel),
                            0);
                    }
                    else
                    {
                        // treat it as a document
                        var viewModel = new ExpressSaveAttachmentViewModel(attach);
                        WindowManager.Instance.ShowWindow(typeof(SaveAttachmentViewModel),
                            viewModel, typeof(AppWindowViewModel));
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("JsDesktopCallbackHelper::downloadAttachment:: An exception occurred while downloading the attachment: ", e.Message, " - ", e.StackTrace);
            }
        }

        /// <summary>
        /// Requests a reload without sending the reload metric that onReloadRequested records.
        /// </summary>
        public void onNewVersionAvailable()
        {
            LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onNewVersionAvailable:: request to reload express. ");
            EventManager.Instance.Send(new ReloadExpressEvent());
        }

        /// <summary>
        /// Records the page's reasons as a HybridWebviewReloadRequested metric, then publishes
        /// ReloadExpressEvent.
        /// </summary>
        public void onReloadRequested(string reasonJSON)
        {
            try
            {
                LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onReloadRequested:: request to reload express.");
                // Both lists stay null when no reason is given, and the metric is then sent with
                // null attribute lists.
                List<KeyValuePair<string, double>> doubleAttributes = null;
                List<KeyValuePair<string, string>> stringAttributes = null;

                if (string.IsNullOrEmpty(reasonJSON))
                {
                    LogManager.Instance.LogError("JsDesktopCallbackHelper::onReloadRequested:: No valid reason was cited.");
                }
                else
                {
                    doubleAttributes = new List<KeyValuePair<string, double>>();
                    stringAttributes = new List<KeyValuePair<string, string>>();

                    // Expects a flat JSON object. For {"code": 3, "source": "timer", "extra":
                    // null}, code becomes the number attribute 3, source becomes the string
                    // attribute timer, and extra is skipped. A string value such as "42" also
                    // parses as a number, and a nested object is sent as its JSON text.
                    Dictionary<string, object> reasons =
                        JsonConvert.DeserializeObject<Dictionary<string, object>>(reasonJSON);
                    foreach (var kvp in reasons)
                    {
                        if (kvp.Value != null)
                        {
                            // Numeric values are sent as number attributes, everything else as strings.
                            string value = kvp.Value.ToString();
                            // ToString and TryParse both use the current culture, so a number read
                            // here parses back as the same value; JSON booleans become the strings
                            // True and False.
                            if (double.TryParse(value, out double numberValue))
                            {
                                doubleAttributes.Add(new KeyValuePair<string, double>(kvp.Key, numberValue));
                            }
                            else
                            {
                                stringAttributes.Add(new KeyValuePair<string, string>(kvp.Key, value));
                            }
                        }
                    }
                }

                // The metric is sent before the reload event, and a reload is requested even when
                // no reason was given; only an exception, such as from invalid JSON, skips both.
                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.HybridWebviewReloadRequested,
                    stringAttributes, doubleAttributes);

                LogManager.Instance.LogInfo("JsDesktopCallbackHelper::onReloadRequested:: request to reload express. ");
                EventManager.Instance.Send(new ReloadExpressEvent());
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("JsDesktopCallbackHelper::onReloadRequested:: An exception occurred while processing a reload request... : ", e.Message, " - ", e.StackTrace);
            }
        }

        /// <summary>
        /// The log methods pass the page's text straight to LogManager; logDebug writes at info
        /// level.
        /// </summary>
        public void logInfo(string log)
        {
            LogManager.Instance.LogInfo(log);
        }

        public void logWarn(string log)
        {
            LogManager.Instance.LogWarning(log);
        }

        public void logError(string log)
        {
            LogManager.Instance.LogError(log);
        }

        public void logDebug(string log)
        {
            LogManager.Instance.LogInfo(log);
        }
    }
}
