/*
 * Checks meeting rules that need no server: PIN formatting, default dial-in choice, meeting class
 * flags, ringing, participation status flags, passcode lookup and join error checks. Two web-app
 * callback tests register a handler on the shared event bus and read the captured event as soon as
 * the call returns, so they expect it to be delivered synchronously. Shared state changed here,
 * the identity session and the call-this-device setting, is put back by Dispose or a finally
 * block.
 */
using System;
using System.Collections.Generic;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using Xunit;
using EventManager = RenveDex.Managers.EventManager;

namespace RenveDex.Tests
{
    public class MeetingRuleTests : IDisposable
    {
        public void Dispose()
        {
            // Removes every handler registered with this instance as owner, so a later test's
            // event cannot write into a finished test's locals.
            EventManager.Instance.UnregisterAll(this);
            // The dial-in test sets a signed-in session; clearing it keeps that profile's default
            // numbers out of later tests.
            UserManager.Instance.IdentitySession = null;
        }

        /// <summary>
        /// Only exactly ten or thirteen digits are grouped, 4-2-4 plus a trailing 3 for thirteen;
        /// eight digits or any non-digit leave the text as given, and null yields an empty string
        /// rather than null.
        /// </summary>
        [Theory]
        [InlineData("5551234567", "5551 23 4567")]
        [InlineData("5551234567890", "5551 23 4567 890")]
        [InlineData("55512345", "55512345")]
        [InlineData("555-123-4567", "555-123-4567")]
        [InlineData(null, "")]
        public void MeetingPinIsGroupedOnlyForTenAndThirteenDigits(string pin, string shown)
        {
            Assert.Equal(shown, MeetingPinHelper.GetFormattedPIN(pin));
        }

        /// <summary>
        /// The rows differ only in meetingPinType, and only the first is expected to set
        /// UseOneTimePIN.
        /// </summary>
        [Theory]
        [InlineData("{\"meetingPin\":\"5551234567\",\"meetingPinType\":1}", true)]
        [InlineData("{\"meetingPin\":\"5551234567\",\"meetingPinType\":2}", false)]
        public void WebAppPinStartsAOneTimeMeetingOnlyForAUniquePin(string json, bool oneTime)
        {
            // If no event arrives, started stays null and the assertion throws a
            // NullReferenceException instead of an assertion message.
            StartCallEvent started = null;
            Action<StartCallEvent> handler = e => started = e;
            EventManager.Instance.Register(this, handler);
            new JsDesktopCallbackHelper().onStartMeeting(json);
            // Keeps the delegate reachable until onStartMeeting has returned, so it cannot be
            // collected while registered.
            GC.KeepAlive(handler);
            Assert.Equal(oneTime, started.UseOneTimePIN);
        }

        private static DialIn Dial(string display, string number) => new DialIn { DisplayString = display, Number = number };

        [Fact]
        public void DefaultDialInsSkipTollFreeAndBlankNumbers()
        {
            // Traced: the toll default skips Canada and the blank "United States" row and takes
            // the lower-case Seattle row, so the name match ignores case; the toll-free default
            // skips the whitespace-only number and takes "(2)".
            var dialIns = new List<DialIn>
            {
                Dial("Canada", "+1 416 555 0100"),
                Dial("United States Toll-Free", " "),
                Dial("United States Toll-Free (2)", "+1 800 555 0100"),
                Dial("United States", ""),
                Dial("united states (Seattle)", "+1 206 555 0100"),
            };
            Assert.Equal("+1 206 555 0100", MeetingPinHelper.GetDefaultTollDialIn(dialIns).Number);
            Assert.Equal("+1 800 555 0100", MeetingPinHelper.GetDefaultTollFreeDialIn(dialIns).Number);
            // With only Canada and the two toll-free rows no toll dial-in is expected, so Canada
            // is not a fallback.
            Assert.Null(MeetingPinHelper.GetDefaultTollDialIn(dialIns.GetRange(0, 3)));
        }

        [Fact]
        public void MeetingDialInFallsBackToTheUserAndYieldsToTheAttendeesChoice()
        {
            var meeting = new Meeting
            {
                DialIns = new List<DialIn> { Dial("United States", "+1 206 555 0100") },
                Attendances = new List<Attendance> { new Attendance { ProfileId = "a1", PreferredDialin = "+44 20 5550 0100" }, new Attendance { ProfileId = "a2", PreferredDialin = " " } }
            };
            Assert.Equal("+44 20 5550 0100", meeting.GetDialInForProfile(new Profile { Id = "a1" }));
            Assert.Equal("+1 206 555 0100", meeting.GetDialInForProfile(new Profile { Id = "a2" }));
            Assert.Equal("+1 206 555 0100", meeting.GetDialInForProfile(null));

            // A meeting without dial-ins falls back to the signed-in user's defaults; with no
            // session that is an empty string, so the session is set only after this first check.
            var bare = new Meeting();
            Assert.Equal(string.Empty, bare.DefaultDialInNumber);
            UserManager.Instance.IdentitySession = new IdentitySession { Profile = new Profile { Id = "me", DefaultTollDialIn = Dial("United States", "+1 312 555 0100"), DefaultTollFreeDialIn = Dial("United States Toll-Free", "+1 888 555 0100") } };
            Assert.Equal("+1 312 555 0100", bare.DefaultDialInNumber);
            Assert.Equal("+1 888 555 0100", bare.DefaultTollFreeDialInNumber);
        }

        /// <summary>
        /// Rows: an ad hoc meeting is multiperson only when not p2p, "adhoc" matches regardless of
        /// case, a webinar is multiperson, and any other class is neither ad hoc nor webinar but
        /// multiperson.
        /// </summary>
        [Theory]
        [InlineData("AdHocMeeting", false, true, false, true)]
        [InlineData("adhoc", true, true, false, false)]
        [InlineData("Webinar", false, false, true, true)]
        [InlineData("ConferenceBridgeMeeting", false, false, false, true)]
        public void MeetingClassDecidesAdHocWebinarAndMultiperson(string klass, bool p2p, bool adHoc, bool webinar, bool multiperson)
        {
            var meeting = EvmevoSerialization.Instance.FromWire<Meeting>("{\"id\":\"m1\",\"klass\":\"" + klass + "\",\"p2p?\":" + (p2p ? "true" : "false") + "}");
            Assert.Equal(adHoc, meeting.IsAdhocMeeting);
            Assert.Equal(webinar, meeting.IsWebinar);
            Assert.Equal(multiperson, meeting.IsMultipersonOrScheduled);
        }

        [Theory]
        [InlineData("adhoc", Meeting.MeetingClass.AdHocMeeting)]
        [InlineData("ADHOC", Meeting.MeetingClass.AdHocMeeting)]
        [InlineData("conference", Meeting.MeetingClass.Scheduled)]
        public void WebAppMeetingTypeChoosesTheClassToJoin(string type, Meeting.MeetingClass expected)
        {
            JoinedCallEvent joined = null;
            Action<JoinedCallEvent> handler = e => joined = e;
            EventManager.Instance.Register(this, handler);
            new JsDesktopCallbackHelper().onShowJoinForMeeting("{\"id\":\"m9\",\"title\":\"Sync\",\"type\":\"" + type + "\"}");
            GC.KeepAlive(handler);
            Assert.Equal(expected, joined.Meeting.Class);
            Assert.Equal("m9", joined.Meeting.Id);
            Assert.Equal("Sync", joined.Meeting.Summary);
        }

        /// <summary>
        /// Rows: a non-noisy meeting never rings, a noisy ad hoc meeting rings unaided, and a noisy
        /// scheduled one needs force ring or call-this-device.
        /// </summary>
        [Theory]
        [InlineData(false, "AdHocMeeting", true, true, false)]
        [InlineData(true, "AdHocMeeting", false, false, true)]
        [InlineData(true, "Scheduled", false, false, false)]
        [InlineData(true, "Scheduled", true, false, true)]
        [InlineData(true, "Scheduled", false, true, true)]
        public void OnlyNoisyMeetingsRingAndOthersScheduledNeedForceOrThisDevice(bool noisy, string klass, bool forceRing, bool callThisDevice, bool rings)
        {
            var meeting = EvmevoSerialization.Instance.FromWire<Meeting>("{\"id\":\"m1\",\"klass\":\"" + klass + "\",\"noisy?\":" + (noisy ? "true" : "false") + "}");
            meeting.ForceRing = forceRing;
            // CallThisDevice is a global setting, so it is restored in the finally block even when
            // the assertion fails.
            bool saved = ConfigManager.AppSettings.CallThisDevice;
            ConfigManager.AppSettings.CallThisDevice = callThisDevice;
            try
            {
                Assert.Equal(rings, UserManager.Instance.IsRingable(meeting));
            }
            finally
            {
                ConfigManager.AppSettings.CallThisDevice = saved;
            }
        }

        /// <summary>
        /// Rows: checked_in is online but not mutable, present is mutable but not online, and only
        /// invited is invited.
        /// </summary>
        [Theory]
        [InlineData(CallParticipationStatus.online, true, false, true)]
        [InlineData(CallParticipationStatus.checked_in, true, false, false)]
        [InlineData(CallParticipationStatus.invited, false, true, true)]
        [InlineData(CallParticipationStatus.present, false, false, true)]
        public void ParticipationStatusDecidesOnlineInvitedAndMutable(CallParticipationStatus status, bool online, bool invited, bool canMute)
        {
            var part = MeetingTests.Part("p1");
            part.Status = status;
            Assert.Equal(online, part.IsOnline);
            Assert.Equal(invited, part.IsInvited);
            Assert.Equal(canMute, part.CanMute);
        }

        [Theory]
        [InlineData("ab", "ab")]
        [InlineData("", "")]
        [InlineData(null, null)]
        public void MeetingPasscodeComesFromTheAttendance(string attendancePasscode, string expected)
        {
            var meeting = new Meeting { Attendances = new List<Attendance> { new Attendance { ProfileId = "a1", Passcode = attendancePasscode } } };
            Assert.Equal(expected, meeting.GetPasscodeForProfile(new Profile { Id = "a1" }));
            // A profile without an attendance gets an empty string, while a stored null passcode
            // comes back as null.
            Assert.Equal(string.Empty, meeting.GetPasscodeForProfile(new Profile { Id = "a2" }));
        }

        /// <summary>
        /// Each check needs status 422, its own error key and its own code; the same code under the
        /// pin key, or status 400, matches none.
        /// </summary>
        [Theory]
        [InlineData(422, "{\"errors\":{\"meeting\":[{\"code\":6001}]}}", true, false, false)]
        [InlineData(422, "{\"errors\":{\"meeting\":[{\"code\":6002}]}}", false, true, false)]
        [InlineData(422, "{\"errors\":{\"pin\":[{\"code\":6003}]}}", false, false, true)]
        [InlineData(422, "{\"errors\":{\"pin\":[{\"code\":6001}]}}", false, false, false)]
        [InlineData(400, "{\"errors\":{\"meeting\":[{\"code\":6001}]}}", false, false, false)]
        public void JoinErrorsAreToldApartByStatusKeyAndCode(int status, string body, bool notStarted, bool locked, bool otherAttendeesPin)
        {
            var err = new EvmevoRestRepositoryError { Code = status, Message = body };
            Assert.Equal(notStarted, Meeting.IsMeetingNotStartedError(err));
            Assert.Equal(locked, Meeting.IsMeetingLockedByOrganizerError(err));
            Assert.Equal(otherAttendeesPin, Meeting.IsMeetingPINAnotherAttendeesError(err));
        }
    }
}
