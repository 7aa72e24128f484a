/*
 * Central meeting model for the CCP /meetings resource. Most fields are filled from the server
 * reply, and a few are sent back: bridge lock, attendee Ids and phone numbers. Derived properties
 * pick dial-in numbers, passcodes and participations, first from the meeting's own lists and then
 * from the current user's profile or the call's participations. End, Lock, Load and
 * GetJoinableMeetings wrap EvmevoRepository calls that log, may show a general error and then
 * invoke the optional callbacks. Equality is by Id alone, and the static checks classify
 * repository errors by status and code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using RenveDex.Managers;
using RenveDex.Helpers;

namespace RenveDex.Models
{
    [ResourceInfo("/meetings",
        ServiceEndpoint = Managers.Endpoint.CCP,
        RemoteType = "meetings")]
    public class Meeting : EvmevoModel, IEquatable<Meeting>
    {
        /// <summary>
        /// Adhoc is an alias with the same value as AdHocMeeting, so either name passes
        /// IsAdhocMeeting.
        /// </summary>
        public enum MeetingClass
        {
            AdHocMeeting,
            GoogleCalendarMeeting,
            ConferenceBridgeMeeting,
            Webinar,
            Scheduled,
            Adhoc = AdHocMeeting
        };

        /// <summary>
        /// New instances start with the bridge locked; deserializing bridge_locked? can change
        /// that.
        /// </summary>
        public Meeting()
        {
            this.IsBridgeLocked = true;
        }

        [DeserializeFrom("bridge_locked?"), SerializeTo("bridge_locked")]
        public bool IsBridgeLocked { get; set; }

        [DeserializeFrom("international_dialin_info_url")]
        public string InternationalDialinInfoUrl { get; set; }

        [DeserializeFrom("klass")]
        public MeetingClass Class { get; set; }

        [DeserializeFrom("organizer")]
        public Profile Organizer { get; set; }

        [DeserializeFrom("passcode")]
        public string Passcode { get; set; }

        /// <summary>
        /// Read as full profiles but sent as a list of their Ids under attendee_ids.
        /// </summary>
        [DeserializeFrom("attendees")]
        [SerializeRefPropertyTo("Id", "attendee_ids")]
        public List<Profile> Attendees { get; set; }

        [DeserializeFrom("phone_numbers")]
        [SerializeTo("phone_numbers")]
        public List<string> PhoneNmbers { get; set; }

        [DeserializeFrom("attendances")]
        public List<Attendance> Attendances { get; set; }

        [DeserializeFrom("call")]
        public Call Call { get; set; }

        [DeserializeFrom("attendees_count")]
        public int? AttendeesCount { get; set; }

        [DeserializeFrom("ongoing?")]
        public bool? Ongoing { get; set; }

        [DeserializeFrom("ending?")]
        public bool Ending { get; set; }

        [DeserializeFrom("soft_ending?")]
        public bool SoftEnding { get; set; }

        [DeserializeFrom("ender")]
        public Profile Ender { get; set; }

        [DeserializeFrom("ended_at")]
        public DateTime? EndedAt { get; set; }

        [DeserializeFrom("p2p?")]
        public bool P2P { get; set; }

        [DeserializeFrom("joinable?")]
        public bool IsJoinable { get; set; }

        [DeserializeFrom("noisy?")]
        public bool IsNoisy { get; set; }

        [DeserializeFrom("end")]
        public bool RemoteMethodEnd { get; set; }

        [DeserializeFrom("summary")]
        public string Summary { get; set; }

        [DeserializeFrom("park_status")]
        public string ParkStatus { get; set; }

        [DeserializeFrom("moderated_status")]
        public string ModeratedStatus { get; set; }

        [DeserializeFrom("display_region")]
        public string MeetingRegion { get; set; }

        [DeserializeFrom("dialins")]
        public List<DialIn> DialIns { get; set; }

        public bool IsWebinar
        {
            get { return this.Class == MeetingClass.Webinar; }
        }

        [DeserializeFrom("disable_attendee_unmute")]
        public bool DisableAttendeeUnmute { get; set; }

        [DeserializeFrom("disable_record_meeting")]
        public bool DisableRecordMeeting { get; set; }

        [DeserializeFrom("disable_remote_mute")]
        public bool DisableRemoteMute { get; set; }

        [DeserializeFrom("meeting_join_url")]
        public string MeetingJoinURL { get; set; }

        [DeserializeFrom("meeting_chat_room")]
        public ChatRoom MeetingChatRoom { get; set; }

        [DeserializeFrom("meeting_id_for_display")]
        public string MeetingIdForDisplay { get; set; }

        [DeserializeFrom("screen_share_url")]
        public string ScreenShareURL { get; set; }

        [DeserializeFrom("badgeable?")]
        public bool? Badgeable { get; set; }

        [DeserializeFrom("force_ring")]
        public bool ForceRing { get; set; }

        public TurnSession TurnSession { get; set; }

        private bool _flag;
        /// <summary>
        /// Notifies only on an actual change, so setting the same value twice notifies once.
        /// </summary>
        public bool Flag
        {
            get { return this._flag; }
            set { if (value != this._flag) { this._flag = value; RaisePropertyChanged(() => Flag); } }
        }

        /// <summary>
        /// True only when the default toll-free dial-in has a number and InternationalDialinInfoUrl
        /// is non-empty. If either is missing, it is false.
        /// </summary>
        public bool HasPremiumPotsEnabled
        {
            get
            {
                DialIn dialin = DefaultTollFreeDialIn;
                return dialin != null && !string.IsNullOrEmpty(dialin.Number) && !string.IsNullOrEmpty(InternationalDialinInfoUrl);
            }
        }

        /// <summary>
        /// Copies only the id from the native meeting record. Every other field keeps its default,
        /// including IsBridgeLocked set to true.
        /// </summary>
        public static Meeting CreateInstance(RenveDex.Meetings.meeting_t meeting)
        {
            return new Meeting() { Id = meeting.id };
        }
        /// <summary>
        /// Get the participation information for the current user
        /// </summary>
        public CallParticipation ParticipationForCurrentUser
        {
            get
            {
                return this.GetParticipationForProfile(UserManager.Instance.GetUser());
            }
        }

        /// <summary>
        /// Null when Organizer is null or has no participation in Call.
        /// </summary>
        public CallParticipation ParticipationForOrganizer
        {
            get
            {
                return this.GetParticipationForProfile(this.Organizer);
            }
        }

        /// <summary>
        /// Simply the negation of P2P, so any meeting not marked p2p counts here.
        /// </summary>
        public bool IsMultipersonOrScheduled
        {
            get
            {
                return !P2P;
            }
        }

        public bool IsAdhocMeeting
        {
            get
            {
                return this.Class == MeetingClass.AdHocMeeting;
            }
        }

        /// <summary>
        /// Sends an end action for this meeting. On success it logs and passes this meeting, not
        /// the reply, to ok. On failure it always shows the general error before calling error.
        /// </summary>
        public void End(Action<Meeting> ok, Action<IEvmevoRepositoryError> error)
        {
            EvmevoRepository<EndCallAction>.Instance.Create(new EndCallAction(this, MeetingAction.end),
                (endcall) =>
                {
                    LogManager.Instance.LogInfo("Call ", endcall.Id, " has been ended.");
                    if (ok != null)
                        ok(this);
                },
                (err) =>
                {
                    LogManager.Instance.LogError("EvmevoRepository error when ending call. Error: " + err.Message);
                    err.ShowGeneralError(false);
                    if (error != null)
                        error(err);
                },
                loadResponse: true);
        }

        /// <summary>
        /// Success hands the loaded list straight to ok; failure logs, shows the general error,
        /// then forwards to error.
        /// </summary>
        public virtual void GetJoinableMeetings(Action<IList<JoinableMeeting>> ok, Action<IEvmevoRepositoryError> error)
        {
            // removePrevious drops the reply of an earlier fetch still in flight.
            EvmevoRepository<JoinableMeeting>.Instance.Load(null, null,
                (meetings) =>
                {
                    if (ok != null)
                        ok(meetings);
                },
                (err) =>
                {
                    LogManager.Instance.LogError("EvmevoRepository error when fetching Joinable Meetings. Error: " + err.Message);
                    err.ShowGeneralError(false);
                    if (error != null)
                        error(err);
                },
                removePrevious: true);
        }

        /// <summary>
        /// Creates a MeetingLockAction carrying the requested state. On failure the general error
        /// is shown only when no err callback was given, so a caller that supplies err must report
        /// the error itself.
        /// </summary>
        public void Lock(bool isLocked, Action ok = null, Action<IEvmevoRepositoryError> err = null)
        {
            EvmevoRepository<MeetingLockAction>.Instance.Create(new MeetingLockAction() { Meeting = this, IsLocked = isLocked },
                (MeetingLockAction action) =>
                {
                    LogManager.Instance.LogInfo(string.Format("Successfully updated the meeting {0} to {1}", Id, (isLocked ? "locked" : "unlocked")));
                    if (ok != null)
                        ok();
                },
                (error) =>
                {
                    LogManager.Instance.LogError(string.Format("Error when locking/unlocking the meeting {0}. Error: {1}", Id, error.Message));
                    if (err != null)
                        err(error);
                    else
                        error.ShowGeneralError(true); 
                },
                loadResponse: true);
        }

        /// <summary>
        /// Uses the meeting's own dial-ins when there is at least one. Otherwise it falls back to
        /// the current user's profile default, and returns null when there is no user.
        /// </summary>
        public DialIn DefaultTollDialIn
        {
            get
            {
                if (this.DialIns != null && this.DialIns.Count > 0)
                {
                    return MeetingPinHelper.GetDefaultTollDialIn(this.DialIns);
                }
                else
                {
                    LogManager.Instance.LogInfo("No dialins in meeting");
                    Profile profile = UserManager.Instance.GetUser();
                    if (profile != null)
                    {
                        return profile.DefaultTollDialIn;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Mirrors DefaultTollDialIn for toll-free numbers, with the same fallback to the user's
        /// profile and null when neither exists.
        /// </summary>
        public DialIn DefaultTollFreeDialIn
        {
            get
            {
                if (this.DialIns != null && this.DialIns.Count > 0)
                {
                    return MeetingPinHelper.GetDefaultTollFreeDialIn(this.DialIns);
                }
                else
                {
                    LogManager.Instance.LogInfo("No dialins in meeting");
                    Profile profile = UserManager.Instance.GetUser();
                    if (profile != null)
                    {
                        return profile.DefaultTollFreeDialIn;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Empty string rather than null when no ender is known.
        /// </summary>
        public string EnderDisplayName
        {
            get 
            { 
                if(this.Ender == null)
                    return string.Empty;
                else
                    return this.Ender.DisplayName;
            }
        }

        /// <summary>
        /// Number of DefaultTollDialIn, or an empty string when no dial-in is found. The Number
        /// itself may still be null or empty.
        /// </summary>
        public virtual string DefaultDialInNumber 
        { 
            get
            {
                DialIn defaultTollDialIn = DefaultTollDialIn;
                if (defaultTollDialIn == null)
                {
                    return string.Empty;
                }
                else
                {
                    return defaultTollDialIn.Number;
                }
            }
        }

        /// <summary>
        /// Toll-free counterpart of DefaultDialInNumber, with the same empty-string result when no
        /// dial-in exists.
        /// </summary>
        public virtual string DefaultTollFreeDialInNumber
        {
            get
            {
                DialIn defaultTollFreeDialIn = DefaultTollFreeDialIn;
                if (defaultTollFreeDialIn == null)
                {
                    return string.Empty;
                }
                else
                {
                    return defaultTollFreeDialIn.Number;
                }
            }
        }

        /// <summary>
        /// Starts from the meeting's default toll number and replaces it with the profile's
        /// attendance PreferredDialin when that is not blank. With default A and preferred B, the
        /// result is B; a blank preference, or no matching attendance, keeps A.
        /// </summary>
        public string GetDialInForProfile(Profile profile)
        {
            string defaultNumber = DefaultDialInNumber;
            // A blank default is only logged; it is still returned when nothing better is found.
            if (string.IsNullOrWhiteSpace(defaultNumber))
            {
                LogManager.Instance.LogInfo("No default dialin in the meeting");
            }
            // Without a profile or an attendance list there is nothing to look up, so the default
            // stands.
            if (profile == null || this.Attendances == null)
            {
                return defaultNumber;
            }

            Attendance attendance = this.Attendances.Find((x) => x.ProfileId.Equals(profile.Id));

            if (attendance != null && !string.IsNullOrWhiteSpace(attendance.PreferredDialin))
            {
                defaultNumber = attendance.PreferredDialin;
            }
            else
            {
                LogManager.Instance.LogInfo("No preferred dialin");
            }

            return defaultNumber;
        }

        /// <summary>
        /// Works on a list copy of Call.CallParticipations and returns the first entry whose
        /// profile Id equals the given one. Returns null for a null profile, no call, no
        /// participations or no match.
        /// </summary>
        public virtual CallParticipation GetParticipationForProfile(Profile profile)
        {
            if (profile != null)
            {
                List<CallParticipation> participations = this.Call == null || this.Call.CallParticipations == null ? null : this.Call.CallParticipations.ToList();
                if (participations != null && participations.Count > 0)
                {
                    CallParticipation participationIfProfilePresent = participations.Where(p => p.Profile != null && p.Profile.Id == profile.Id).FirstOrDefault();
                    if (participationIfProfilePresent != null)
                    {
                        return participationIfProfilePresent;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks first for the attendance whose ProfileId matches ordinally and takes its passcode.
        /// Only when that yields exactly String.Empty does it fall back to the call participation's
        /// passcode, and finally to an empty string.
        /// </summary>
        public virtual string GetPasscodeForProfile(Profile profile)
        {
            string passcode = String.Empty;
            List<Attendance> attendances = this.Attendances;
            if (attendances != null && profile != null)
            {
                Attendance attendance = attendances.FirstOrDefault((Attendance a) => string.Equals(a.ProfileId, profile.Id, StringComparison.Ordinal));
                if (attendance != null)
                {
                    passcode = attendance.Passcode;
                }
            }

            // Compares to String.Empty, so a null attendance passcode does not trigger the
            // fallback and is returned as null.
            if (passcode == String.Empty)
            {
                CallParticipation participation = this.GetParticipationForProfile(profile);
                if (participation != null)
                {
                    return participation.Passcode;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return passcode;
            }
        }

        /// <summary>
        /// Loads this meeting by Id through the repository, passing ok and error through unchanged.
        /// </summary>
        public virtual void Load(Action<Meeting> ok, Action<IEvmevoRepositoryError> error)
        {
            EvmevoRepository<Meeting>.Instance.LoadById(this, ok, error, loadResponse: true);
        }

        /// <summary>
        /// A null or non-Meeting argument becomes null and compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as Meeting);
        }

        /// <summary>
        /// Equal only when both Ids match and are non-empty. Two meetings without an Id never
        /// compare equal, and neither does such an instance with itself.
        /// </summary>
        public bool Equals(Meeting other)
        {
            return other != null && !string.IsNullOrEmpty(Id) && Id == other.Id;
        }

        /// <summary>
        /// Each check needs both an unprocessable-entity error and the given code under the given
        /// key; the same code under a different key does not match.
        /// </summary>
        public static bool IsMeetingNotStartedError(IEvmevoRepositoryError error)
        {
            return error.IsUnprocessableEntityError() && error.HasErrorCodeForKey(6001, "meeting");
        }

        public static bool IsMeetingLockedByOrganizerError(IEvmevoRepositoryError error)
        {
            return error.IsUnprocessableEntityError() && error.HasErrorCodeForKey(6002, "meeting");
        }

        public static bool IsMeetingPINAnotherAttendeesError(IEvmevoRepositoryError error)
        {
            return error.IsUnprocessableEntityError() && error.HasErrorCodeForKey(6003, "pin");
        }
    }
}
