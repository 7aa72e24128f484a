using RenveDex.Events;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.ViewModels;
using System.Collections.Generic;

namespace RenveDex.Managers
{
    /// <summary>
    /// Singleton class for meeting-related methods.
    ///</summary>
    public class MeetingManager
    {
        /// <summary>
        /// Initializes singleton instance.
        /// </summary>
        private MeetingManager() { }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static readonly MeetingManager _instance = new MeetingManager();

        /// <summary>
        /// Gets Singleton instance.
        /// </summary>
        public static MeetingManager Instance { get { return _instance; } }

        /// <summary>
        /// Retrieves a meeting in order to start the sequence of steps to join.  
        /// </summary>
        /// <param name="ring">Ring object that were received via new conference call notification</param>
        public void RetrieveMeeting(ExpressRing ring)
        {
            // A missing ring or an empty meeting id is dropped without logging.
            if (ring == null || string.IsNullOrEmpty(ring.MeetingID))
            {
                return;
            }
            LogManager.Instance.LogInfo("New incoming call meeting id = ", ring.MeetingID);

            var payload = new MeetingRetrieval() { MeetingId = ring.MeetingID };
            // Passing in the default cached value.  Values might already exists locally.
            EvmevoRepository<MeetingRetrieval>.Instance.Get(
                payload,
                null,
                (meeting) =>
                {
                    // Copied before IsRingable runs, so the check sees the value from the ring
                    // notification rather than whatever the fetched meeting held.
                    meeting.ForceRing = ring.ForceRing;
                    if (UserManager.Instance.IsRingable(meeting))
                    {
                        EventManager.Instance.Send(new IncomingCallEvent()
                        {
                            Meeting = meeting,
                            PlayAudio = UserManager.Instance.GetPlayCallRingtone(),
                        });
                    }

                },
                (error) =>
                {
                    // On failure the error is only logged and no IncomingCallEvent is sent.
                    LogManager.Instance.LogError("Failed to retrieve the meeting associated with ",
                        ring.MeetingID, ": ", error.Code, " - ", error.Message);
                },
                ignoreCache: true);


        }

        /// <summary>
        /// Start an adhoc meeting using provided attendees 
        /// </summary>
        public void StartAdhocMeeting(string[] attendees = null, List<string> phoneNumbers = null)
        {
            // Only the case where both inputs are null is rejected. Empty arrays or lists pass
            // this check with a total count of zero.
            if (attendees == null && phoneNumbers == null)
            {
                LogManager.Instance.LogWarning("MeetingManager::StartAdhocMeeting, no attendees or phone numbers");
                return;
            }

            var attendeeCount = attendees == null ? 0 : attendees.Length;
            var phoneNumberCount = phoneNumbers == null ? 0 : phoneNumbers.Count;
            // True only when the two inputs together hold exactly one entry. For example, 1
            // attendee and 0 numbers gives true, 1 and 1 gives false, and 0 and 0 gives false.
            bool isOneonOne = attendeeCount + phoneNumberCount == 1;
            // Stays null when attendees is null, and is passed through as null.
            List<Profile> adHocAttendees = null;
            if (attendees != null)
            {
                adHocAttendees = new List<Profile>();
                foreach (var attendee in attendees)
                {
                    adHocAttendees.Add(new Profile { Id = attendee });
                }
            }
            AdHocMeeting.StartAdHocMeeting(adHocAttendees, isOneonOne, phoneNumbers);
        }

        /// <summary>
        ///  Send event to initiate join meeting
        /// </summary>
        /// <param name="meetingID"></param>
        /// <param name="title"></param>
        /// <param name="meetingType"></param>
        public void InitiateJoinMeeting(string meetingID, string title, Meeting.MeetingClass meetingType)
        {
            // Only the id, summary and class are set; receivers of JoinedCallEvent get no other
            // meeting fields.
            var meeting = new Meeting {Id = meetingID, Summary = title, Class = meetingType};
            EventManager.Instance.Send(new JoinedCallEvent { Meeting = meeting });
        }
        
        public bool IsMeetingRoom(string roomID)
        {
            if (string.IsNullOrEmpty(roomID))
            {
                return false;
            }

            var rosterVM = WindowManager.Instance.GetRosterViewModel();
            // With no roster view model or no current room, no id matches.
            if (rosterVM == null || rosterVM.CurrentMeetingRoomID == null)
            {
                return false;
            }

            return rosterVM.CurrentMeetingRoomID == roomID;
        }

        /// <summary>
        /// Determines if the current view is the meeting window
        /// </summary>
        /// <returns></returns>
        public bool IsMeetingWindowActive()
        {
            var anonymousSession = UserManager.Instance.GetAnonymousSession();
            // The absence of an anonymous session is treated as signed in. That selects the roster
            // window instead of the join-by-pin window.
            var signedIn = anonymousSession == null;
            if (signedIn)
                return WindowManager.Instance.GetIsWindowActiveForViewModel(typeof(RosterViewModel));
            return WindowManager.Instance.GetIsWindowActiveForViewModel(typeof(JoinByPinViewModel));
        }

        /// <summary>
        /// Determines if the current view should show notifications when a chat message is updated
        /// </summary>
        public bool ShouldShowMeetingNotifications()
        {
            var rosterViewModel = WindowManager.Instance.GetRosterViewModel();
            if (rosterViewModel == null)
            {
                return false;
            }
            // True when the meeting window is active and the attendee sidebar is open; in that
            // state notifications are suppressed. Otherwise they show only if
            // NeedNotifyForAllCallEvents is set.
            bool isNotOnAttendanceList = IsMeetingWindowActive() && rosterViewModel.IsAttendeesSidebarExpanded;
            bool needShowNotification = rosterViewModel.NeedNotifyForAllCallEvents;
            return !isNotOnAttendanceList && needShowNotification;
        }

        /// <summary>
        /// Update meeting unread count
        /// </summary>
        public void UpdateMeetingUnreadCount(int unreadCount)
        {
            var rosterViewModel = WindowManager.Instance.GetRosterViewModel();
            // Negative counts are ignored, while zero is applied and clears the count.
            if (rosterViewModel == null || unreadCount < 0)
            {
                return;
            }

            rosterViewModel.UnreadMessageCount = unreadCount;
        }
    }
}
