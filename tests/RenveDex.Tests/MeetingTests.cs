/*
 * Drives client requests and events against the shared local HTTP server. The constructor clears
 * the server's answers and recorded requests, points every endpoint at it and signs in a per-test
 * profile; Dispose unregisters this test's handlers and clears the session. Each test sets the
 * replies it needs, starts an action, then reads the sent request with server.Next and waits for
 * callbacks or events through TaskCompletionSource objects that Got waits on for up to five
 * seconds. Event handlers go through Listen, which keeps each delegate in a list for the life of
 * the test.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using Xunit;
using EventManager = RenveDex.Managers.EventManager;

namespace RenveDex.Tests
{
    public class MeetingTests : IDisposable
    {
        /// <summary>
        /// One server serves all tests; Reset drops earlier answers and queued requests so Next
        /// cannot match a leftover request.
        /// </summary>
        private readonly LocalServer server = LocalServer.Instance;
        private readonly Profile me = new Profile { Id = "me", FullName = "Ann Lee" };

        public MeetingTests()
        {
            server.Reset();
            server.PointEndpoints();
            // A signed-in session whose profile is this test's own me; Dispose clears it.
            UserManager.Instance.IdentitySession = new IdentitySession { Profile = me };
        }

        public void Dispose()
        {
            EventManager.Instance.UnregisterAll(this);
            UserManager.Instance.IdentitySession = null;
        }

        /// <summary>
        /// Completes with the first event of type T; TrySetResult lets later events of the same
        /// type arrive without throwing.
        /// </summary>
        private TaskCompletionSource<T> On<T>()
        {
            var seen = new TaskCompletionSource<T>();
            Listen<T>(e => seen.TrySetResult(e));
            return seen;
        }

        // The event bus holds its handlers weakly; the test keeps them alive until it ends.
        private readonly List<Delegate> handlers = new List<Delegate>();

        /// <summary>
        /// The delegate is stored before it is registered, so it stays reachable for the whole
        /// test.
        /// </summary>
        private void Listen<T>(Action<T> handler)
        {
            handlers.Add(handler);
            EventManager.Instance.Register<T>(this, handler);
        }

        /// <summary>
        /// On timeout the assertion reports "nothing arrived"; a task completed with SetException
        /// makes Wait throw an AggregateException carrying the server error's message instead.
        /// </summary>
        private static T Got<T>(TaskCompletionSource<T> source)
        {
            Assert.True(source.Task.Wait(5000), "nothing arrived");
            return source.Task.Result;
        }

        /// <summary>
        /// Fields the constructor or initializers would set stay null or zero, so tests rely only
        /// on Id and Status.
        /// </summary>
        internal static CallParticipation Part(string id)
        {
            // The constructor refreshes a roster tooltip through WPF view models, which Mono cannot load.
            var part = (CallParticipation)FormatterServices.GetUninitializedObject(typeof(CallParticipation));
            part.Id = id;
            return part;
        }

        [Fact]
        public void JoinByPinPostsThePinAndGetsTheMeeting()
        {
            server.Answer("POST", "/pin_joins", 201, "{\"id\":\"j1\",\"meeting\":{\"id\":\"m1\",\"joinable?\":true,\"klass\":\"AdHocMeeting\"}}");
            var joined = new TaskCompletionSource<PinJoins>();
            // The failure callback turns the repository error into an exception on the task, so
            // Got surfaces it.
            EvmevoRepository<PinJoins>.Instance.Create(new PinJoins { Pin = "5551234567" }, j => joined.SetResult(j), err => joined.SetException(new Exception(err.Message)), true);

            // Next takes and discards any request that does not match, so each test must wait for
            // requests in the order the code sends them.
            Assert.Contains("\"pin\":\"5551234567\"", server.Next("POST", "/pin_joins").Body);
            var meeting = Got(joined).Meeting;
            Assert.Equal("m1", meeting.Id);
            Assert.True(meeting.IsJoinable);
            Assert.True(meeting.IsAdhocMeeting);
        }

        [Fact]
        public void JoinableMeetingsAreListed()
        {
            server.Answer("GET", "/joinable_meetings", 200, "[{\"id\":\"m1\",\"summary\":\"Standup\",\"klass\":\"Scheduled\",\"joinable?\":true},{\"id\":\"m2\",\"klass\":\"AdHocMeeting\"}]");
            var listed = new TaskCompletionSource<IList<JoinableMeeting>>();
            new Meeting().GetJoinableMeetings(l => listed.SetResult(l), err => listed.SetException(new Exception(err.Message)));

            server.Next("GET", "/joinable_meetings");
            var meetings = Got(listed);
            // The listed meetings keep the order of the reply's array.
            Assert.Equal(new[] { "m1", "m2" }, new[] { meetings[0].Id, meetings[1].Id });
            Assert.Equal(Meeting.MeetingClass.Scheduled, meetings[0].Class);
        }

        [Fact]
        public void InstantMeetingIsCreatedWithAOneTimePin()
        {
            server.Answer("POST", "/ad_hoc_meetings", 201, "{\"id\":\"m3\",\"klass\":\"AdHocMeeting\",\"joinable?\":true,\"passcode\":\"1234567890\"}");
            var created = new TaskCompletionSource<AdHocMeeting>();
            new AdHocMeeting { IsBridgeLocked = false, P2p = false, CreateBridgePasscode = true, Attendees = new List<Profile> { me } }
                .Create(m => created.SetResult(m), err => created.SetException(new Exception(err.Message)));

            // The body uses snake_case names, and attendee profiles are sent as their ids.
            string body = server.Next("POST", "/ad_hoc_meetings").Body;
            Assert.Contains("\"create_bridge_passcode\":true", body);
            Assert.Contains("\"p2p\":false", body);
            Assert.Contains("\"bridge_locked\":false", body);
            Assert.Contains("\"attendee_ids\":[\"me\"]", body);
            var meeting = Got(created);
            Assert.Equal("m3", meeting.Id);
            Assert.Equal("1234567890", meeting.Passcode);
        }

        [Fact]
        public void CallingOnePersonPostsAnAdHocMeetingAndRingsOut()
        {
            server.Answer("POST", "/ad_hoc_meetings", 201, "{\"id\":\"m4\",\"klass\":\"AdHocMeeting\",\"p2p?\":true}");
            var button = On<RefreshCallButtonStatusEvent>();
            var outgoing = On<OutgoingCallEvent>();

            // A single profile id; the expected body marks the meeting p2p.
            MeetingManager.Instance.StartAdhocMeeting(new[] { "p7" });

            // The first button event disables the call button.
            Assert.False(Got(button).IsEnabled);
            string body = server.Next("POST", "/ad_hoc_meetings").Body;
            Assert.Contains("\"attendee_ids\":[\"p7\"]", body);
            Assert.Contains("\"p2p\":true", body);
            var meeting = Got(outgoing).Meeting;
            Assert.Equal("m4", meeting.Id);
            Assert.True(meeting.P2P);
        }

        [Fact]
        public void FailedCallReenablesTheCallButton()
        {
            server.Answer("POST", "/ad_hoc_meetings", 500, "{}");
            // Collects each button state in arrival order, so the disable and the later re-enable
            // can both be checked.
            var states = new System.Collections.Concurrent.BlockingCollection<bool>();
            Listen<RefreshCallButtonStatusEvent>(e => states.Add(e.IsEnabled));
            var outgoing = On<OutgoingCallEvent>();

            MeetingManager.Instance.StartAdhocMeeting(null, new List<string> { "+12065550100" });

            Assert.Contains("\"phone_numbers\":[\"+12065550100\"]", server.Next("POST", "/ad_hoc_meetings").Body);
            Assert.True(states.TryTake(out bool first, 5000) && !first);
            Assert.True(states.TryTake(out bool second, 5000) && second);
            // By the time the button is enabled again, no outgoing call event has been raised.
            Assert.False(outgoing.Task.IsCompleted);
        }

        [Fact]
        public void ScheduleInfoIsReadForThePersonalPin()
        {
            server.Answer("GET", "/schedule_meeting_support/me/personal_pin_info", 200,
                "{\"scheduling_address\":\"pin+1@meet.example\",\"bridge_passcode\":\"1234567890\",\"toll_dialin\":\"+1 206 555 0100\",\"toll_free_dialin\":\"+1 800 555 0100\",\"international_dialin_info_url\":\"https://meet.example/intl\"}");
            var loaded = new TaskCompletionSource<ScheduleMeetingInfo>();
            // The request path is built from the profile id and the Path value, here me and
            // personal_pin_info.
            EvmevoRepository<ScheduleMeetingInfo>.Instance.Get(new ScheduleMeetingInfo { Profile = me, Path = ScheduleMeetingInfoPath.personal_pin_info }, null,
                i => loaded.SetResult(i), err => loaded.SetException(new Exception(err.Message)), true);

            server.Next("GET", "/schedule_meeting_support/me/personal_pin_info");
            var info = Got(loaded);
            Assert.Equal("pin+1@meet.example", info.SchedulingAddress);
            Assert.Equal("1234567890", info.BridgePasscode);
            // The test expects HasPremiumPotsEnabled to be true for a reply carrying both dial-ins
            // and an international link.
            Assert.True(info.HasPremiumPotsEnabled);
        }

        [Fact]
        public void IncomingRingFetchesTheMeetingAndRings()
        {
            server.Answer("GET", "/meetings/m5", 200, "{\"id\":\"m5\",\"klass\":\"Scheduled\",\"noisy?\":true,\"summary\":\"Review\"}");
            var incoming = On<IncomingCallEvent>();

            // A noisy scheduled meeting with ForceRing set is a case the ringing rules accept, so
            // an IncomingCallEvent is expected.
            MeetingManager.Instance.RetrieveMeeting(new ExpressRing { MeetingID = "m5", ForceRing = true });

            server.Next("GET", "/meetings/m5");
            var meeting = Got(incoming).Meeting;
            Assert.Equal("m5", meeting.Id);
            Assert.Equal("Review", meeting.Summary);
        }

        [Fact]
        public void RunningLateReloadsTheCallAndPostsTheDelay()
        {
            server.Answer("GET", "/calls/c1", 200, "{\"id\":\"c1\",\"present_count\":2}");
            server.Answer("POST", "/calls/c1/running_late_actions", 201, "{}");

            new Call { Id = "c1" }.SendRunningLate(300);

            // The call is reloaded before the delay is posted; waiting in the other order would
            // let Next discard the GET.
            server.Next("GET", "/calls/c1");
            Assert.Contains("\"ring_in\":300", server.Next("POST", "/calls/c1/running_late_actions").Body);
            // SendRunningLate reports nothing back; let its replies finish before the run may end.
            System.Threading.Thread.Sleep(500);
        }

        [Fact]
        public void MuteIsPostedForMyParticipation()
        {
            server.Answer("POST", "/call_participations/p1/mute", 200, "{}");
            var muted = new TaskCompletionSource<bool>();

            // Only the success callback is given; the error callback is null.
            Part("p1").SendMuteToServer(() => muted.SetResult(true), null);

            server.Next("POST", "/call_participations/p1/mute");
            Assert.True(Got(muted));
        }

        [Fact]
        public void FailedMuteReachesTheCallerAndCanBeRetried()
        {
            server.Answer("POST", "/call_participations/p1/mute", 500, "{}");
            var part = Part("p1");
            // The failure callback gets the repository error, whose Code is the HTTP status.
            var failed = new TaskCompletionSource<IEvmevoRepositoryError>();
            part.SendMuteToServer(null, err => failed.SetResult(err));
            Assert.Equal(500, Got(failed).Code);

            // Replacing the answer makes the next attempts succeed.
            server.Answer("POST", "/call_participations/p1/mute", 200, "{}");
            var muted = new TaskCompletionSource<bool>();
            var deadline = DateTime.UtcNow.AddSeconds(5);
            // The failure is reported just before the sending flag is cleared, so the retry may need a moment.
            do
            {
                // TrySetResult, since more than one attempt can succeed before the loop sees the
                // task done.
                part.SendMuteToServer(() => muted.TrySetResult(true), null);
            }
            while (!muted.Task.Wait(100) && DateTime.UtcNow < deadline);
            Assert.True(Got(muted));
        }

        [Fact]
        public void HostMutesEveryoneAndRemovesAParticipant()
        {
            server.Answer("POST", "/calls/c1/mute_all", 200, "{}");
            server.Answer("POST", "/call_participations/p2/remove", 200, "{}");
            var all = new TaskCompletionSource<CallMuteAllAction>();
            new Call { Id = "c1" }.SendMuteAll(a => all.SetResult(a));
            server.Next("POST", "/calls/c1/mute_all");
            Assert.NotNull(Got(all));

            var removed = new TaskCompletionSource<bool>();
            Part("p2").SendRemoveParticipantToServer(() => removed.SetResult(true), null);
            server.Next("POST", "/call_participations/p2/remove");
            Assert.True(Got(removed));
        }

        [Fact]
        public void EndingTheMeetingAndHangingUpArePosted()
        {
            server.Answer("POST", "/meetings/m1/end", 200, "{\"id\":\"m1\",\"ending?\":true}");
            server.Answer("POST", "/call_participations/p1/hung_up", 200, "{}");
            var meeting = new Meeting { Id = "m1" };
            var ended = new TaskCompletionSource<Meeting>();
            // The callback is expected to get the very instance End was called on, not a new
            // meeting built from the reply.
            meeting.End(m => ended.SetResult(m), null);
            server.Next("POST", "/meetings/m1/end");
            Assert.Same(meeting, Got(ended));

            var left = new TaskCompletionSource<CallParticipationAction>();
            // The posted path is built from the participation id and the action name, here p1 and
            // hung_up.
            EvmevoRepository<CallParticipationAction>.Instance.Create(new CallParticipationAction(Part("p1"), ParticipationAction.hung_up),
                a => left.SetResult(a), err => left.SetException(new Exception(err.Message)));
            server.Next("POST", "/call_participations/p1/hung_up");
            Assert.NotNull(Got(left));
        }

        [Fact]
        public void TonesArePostedToTheCall()
        {
            server.Answer("POST", "/calls/c1/dtmf", 200, "{\"id\":\"c1\",\"present_count\":3}");
            var sent = new TaskCompletionSource<DtmfSend>();
            EvmevoRepository<DtmfSend>.Instance.Create(new DtmfSend { Call = new Call { Id = "c1" }, Dtmf = "12#" },
                s => sent.SetResult(s), err => sent.SetException(new Exception(err.Message)));

            Assert.Contains("\"dtmf\":\"12#\"", server.Next("POST", "/calls/c1/dtmf").Body);
            // The reply's present_count of 3 is expected to land on the Call of the returned
            // DtmfSend.
            Assert.Equal(3, Got(sent).Call.PresentCount);
        }

        [Fact]
        public void MeetingInformationHoldsPinDialInsAndLink()
        {
            // xUnit makes a new instance per test, so these changes to the me field do not reach
            // other tests.
            me.TollDialIn = "+1 206 555 0100";
            me.TollFreeDialIn = "+1 800 555 0100";
            me.InternationalDialInInfoUrl = "https://meet.example/intl";
            me.VanityName = new VanityName { Passcode = "1234567890", MeetingJoinUrl = "https://meet.example/ann" };

            string text = MeetingPinHelper.GetMeetingInformation(me);

            foreach (var part in new[] { "Ann Lee", "+1 206 555 0100", "1234567890", "https://meet.example/ann", "+1 800 555 0100", "https://meet.example/intl" })
            {
                Assert.Contains(part, text);
            }
            // A profile with none of these fields set yields an empty string.
            Assert.Equal(string.Empty, MeetingPinHelper.GetMeetingInformation(new Profile { Id = "x" }));
        }

        // A session whose native stop reports an error.
        private class StopFailsSession : Audio.IAudioSession
        {
            public bool Muted { get; set; }
            public void SetCvpFlags(Audio.AudioClient.cvp_module module_flag, Audio.AudioClient.cvp_pref pref_flag) { }
            /// <summary>
            /// Starting always succeeds at once by calling ok.
            /// </summary>
            public void StartSession(string currentUserId, Audio.AudioSessionInfo info, Action ok, Action<Audio.AudioClient.audio_client_session_failure_code, string> error) => ok();
            /// <summary>
            /// Stopping always reports the error "busy" and never calls ok.
            /// </summary>
            public void StopSession(Action ok, Action<string> error) => error("busy");
            public void SetRemoteMute() { }
            public void StopAudioRecord() { }
            public void PlayAudioCue(Audio.AudioCue cueId, bool loop) { }
            public void StopAudioCue(Audio.AudioCue cueId) { }
            public Audio.AudioSessionInfo GetSessionInfo() => default(Audio.AudioSessionInfo);
            public Audio.AudioDevice[] GetAudioDevices() => new Audio.AudioDevice[0];
        }

        [Fact]
        public void AudioCanStartAgainAfterItsStopReportedAnError()
        {
            var audio = new Audio.AudioSessionManager();
            audio.SetMockSession(new StopFailsSession());
            int started = 0;
            string stopError = null;
            // Only the success callback counts starts; the error callback ignores failures, so a
            // failed start shows up only as a lower count.
            Action start = () => audio.StartSession("me", new Audio.AudioSessionInfo(), null, null, null, null, () => started++, (code, message) => { }, null, null);

            start();
            audio.StopSession(() => { }, error => stopError = error);
            // started reaches 2 only if this second start still runs through to ok after the stop
            // reported its error.
            start();

            Assert.Equal("busy", stopError);
            Assert.Equal(2, started);
        }
    }
}
