/*
 * Tests of the add-in's sign-in, sign-out, invite, error, list-loading and calendar code, run
 * against the shared LocalServer. Each test sets canned answers, calls the client code with
 * success and error callbacks that complete a TaskCompletionSource, then reads back the request
 * the client made with server.Next and waits up to five seconds for the callback. The constructor
 * resets the server and points the add-in's settings and endpoints at it before each test. Tests
 * that change shared singletons (the UserManager session, saved credentials, registered event
 * handlers) undo that in finally blocks, because singletons outlive the per-test class instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalnoVel.Helpers;
using CalnoVel.Managers;
using CalnoVel.Models;
using Xunit;

namespace RenveDex.Tests
{
    public class AddinTests
    {
        /// <summary>
        /// One server serves every test; test parallelization is switched off for the assembly, so
        /// tests never share it at the same time.
        /// </summary>
        private readonly LocalServer server = LocalServer.Instance;

        public AddinTests()
        {
            server.Reset();
            // The add-in's Settings class is reached by reflection through MeetingPinHelper's
            // assembly, and its static Default property is read with a null target.
            var settings = (System.Configuration.SettingsBase)typeof(MeetingPinHelper).Assembly.GetType("CalnoVel.Properties.Settings").GetProperty("Default").GetValue(null);
            foreach (var name in new[] { "IdentitySignInUrl", "RelayUrl", "TokenCookieName" })
            {
                // Writing the default as well as the value means a save-and-reload of the settings
                // keeps the server URL. TokenCookieName gets "session_token"; the two URL settings
                // get the server root.
                settings.Properties[name].DefaultValue = name == "TokenCookieName" ? "session_token" : server.BaseUrl;
                settings[name] = settings.Properties[name].DefaultValue;
            }
            // The conference and profile REST URLs both point at the server root, so the invite
            // request below arrives as /templates/conference_invite.
            EndpointManager.Instance.Init(new IdentitySession
            {
                ServiceConfig = new ServiceConfig { ConferenceConfig = new ConferenceConfig { RestUrl = server.BaseUrl }, ProfileConfig = new ProfileConfig { RestUrl = server.BaseUrl } }
            });
        }

        [Theory]
        [InlineData(false, true, "Personal")]
        [InlineData(true, false, "Conference")]
        public void MeetingInfoTextComesFromTheInviteTemplate(bool oneTime, bool showDialIns, string pinType)
        {
            server.Answer("POST", "/templates/conference_invite", 200, "{\"InviteText\":\"Join the meeting\",\"SchedulingEmailAddresses\":[\"pin+123@meet.example\"]}");
            var dialIns = new List<ConferenceInviteDialin> { new ConferenceInviteDialin { Description = "United States", Number = "+1 555 0100" } };
            var done = new TaskCompletionSource<string>();
            List<string> addresses = null;

            // The error callback also completes the task, so a failure shows up as a mismatched
            // text ("error ...") rather than a five-second timeout.
            MeetingPinHelper.GetMeetingInformation("p-42", showDialIns, false, dialIns, oneTime, (text, to) => { addresses = to; done.SetResult(text); }, err => done.SetResult("error " + err));

            // Next discards any other requests it takes while looking for this one. With oneTime
            // true the body must say "Conference"; with false it must say "Personal".
            var request = server.Next("POST", "/templates/conference_invite");
            Assert.Contains("\"OrganizerProfileId\":\"p-42\"", request.Body);
            Assert.Contains("\"ConferencePinType\":\"" + pinType + "\"", request.Body);
            // The dial-in number appears in the request body exactly when showDialIns is true.
            Assert.Equal(showDialIns, request.Body.Contains("+1 555 0100"));
            Assert.True(done.Task.Wait(5000));
            Assert.Equal("Join the meeting", done.Task.Result);
            Assert.Equal(new[] { "pin+123@meet.example" }, addresses);
        }

        [Fact]
        public void SignInCreatesTheSessionAndLoadsVanityNameAndScheduleInfo()
        {
            // The returned service config puts the conference service under BaseUrl + "ccp/",
            // which is why the two follow-up requests are expected under /ccp/.
            string config = "{\"Conference\":{\"RestUrl\":\"" + server.BaseUrl + "ccp/\"},\"Profile\":{\"RestUrl\":\"" + server.BaseUrl + "\"}}";
            server.Answer("POST", "/sessions", 201, "{\"Session\":{\"SessionId\":\"s-1\",\"SessionToken\":\"jwt-1\",\"Profile\":{\"id\":\"p-1\",\"email\":\"ann@example.com\"},\"ServiceConfig\":" + config + "}}");
            server.Answer("GET", "/ccp/vanity_names", 200, "{\"name\":\"ann\",\"passcode\":\"1234567890\"}");
            server.Answer("GET", "/ccp/schedule_meeting_support/p-1/personal_pin_info", 200, "{\"scheduling_address\":\"pin+1@meet.example\"}");
            var done = new TaskCompletionSource<IdentitySession>();

            UserManager.Instance.CreateIdentitySession("sso-token", s => done.SetResult(s), err => done.SetException(new System.Exception(err)));

            // The SSO token travels in the query string of POST /sessions, not in its body.
            Assert.Contains("Token=sso-token", server.Next("POST", "/sessions").Query);
            // Because Next drops non-matching requests, these two calls also check arrival order.
            // If personal_pin_info came first, it would be discarded here and the next Next would
            // time out.
            server.Next("GET", "/ccp/vanity_names");
            server.Next("GET", "/ccp/schedule_meeting_support/p-1/personal_pin_info");
            Assert.True(done.Task.Wait(5000));
            var profile = done.Task.Result.Profile;
            Assert.Equal("ann", profile.VanityName.Name);
            Assert.Equal("pin+1@meet.example", profile.ScheduleMeetingInfo.SchedulingAddress);
            // The session handed to the callback is the same object that UserManager keeps as the
            // current session.
            Assert.Same(done.Task.Result, UserManager.Instance.IdentitySession);
        }

        [Fact]
        public void SavedSessionWithoutDeviceSignsInFromConfig()
        {
            server.Answer("GET", "/ccp/vanity_names", 200, "{\"name\":\"ann\"}");
            server.Answer("GET", "/ccp/schedule_meeting_support/p-1/personal_pin_info", 200, "{\"scheduling_address\":\"pin+1@meet.example\"}");
            // Saved credentials plus a saved session are what CreateIdentitySessionFromConfig
            // signs in from. No POST /sessions answer is set here.
            CredentialsManager.Instance.SaveCredentials(new RenveDex.Managers.Credentials("jwt-1"));
            CredentialsManager.Instance.SaveSession(new IdentitySession { SessionId = "s-1", Profile = new Profile { Id = "p-1", Email = "ann@example.com" },
                ServiceConfig = new ServiceConfig { ConferenceConfig = new ConferenceConfig { RestUrl = server.BaseUrl + "ccp/" }, ProfileConfig = new ProfileConfig { RestUrl = server.BaseUrl } } });
            var done = new TaskCompletionSource<IdentitySession>();
            try
            {
                UserManager.Instance.CreateIdentitySessionFromConfig(s => done.SetResult(s), err => done.SetException(new System.Exception(err)));

                Assert.True(done.Task.Wait(5000));
                Assert.Equal("pin+1@meet.example", done.Task.Result.Profile.ScheduleMeetingInfo.SchedulingAddress);
            }
            finally
            {
                // Clearing the saved password keeps these credentials from leaking into later
                // tests.
                CredentialsManager.Instance.ClearPassword();
            }
        }

        [Fact]
        public void SignOutDeletesTheSessionAndClearsIt()
        {
            server.Answer("DELETE", "/sessions", 200, "{}");
            UserManager.Instance.IdentitySession = new IdentitySession { SessionId = "s-1" };
            var done = new TaskCompletionSource<bool>();

            UserManager.Instance.Logout(() => done.SetResult(true), err => done.SetException(new System.Exception(err)));

            server.Next("DELETE", "/sessions");
            Assert.True(done.Task.Wait(5000));
            Assert.Null(UserManager.Instance.IdentitySession);
        }

        [Fact]
        public void FailedSignOutReachesTheCallerAndStillClearsTheSession()
        {
            // The server answers 500, so the error callback must get a message containing "500",
            // and the session must still be cleared.
            server.Answer("DELETE", "/sessions", 500, "{}");
            UserManager.Instance.IdentitySession = new IdentitySession { SessionId = "s-1" };
            var failed = new TaskCompletionSource<string>();

            // Both callbacks complete the same task, so a wrongly reported success yields "ok" and
            // fails the Contains check.
            UserManager.Instance.Logout(() => failed.SetResult("ok"), err => failed.SetResult(err));

            server.Next("DELETE", "/sessions");
            Assert.True(failed.Task.Wait(5000));
            Assert.Contains("500", failed.Task.Result);
            Assert.Null(UserManager.Instance.IdentitySession);
        }

        [Fact]
        public void GeneralErrorIsSentAsAnErrorEvent()
        {
            UserManager.Instance.IdentitySession = new IdentitySession { Profile = new Profile { Id = "p-1" } };
            var sent = new List<string>();
            // The handler is held in a local and passed to GC.KeepAlive after the error is shown,
            // so it stays reachable until then.
            System.Action<RenveDex.Events.ErrorEvent> handler = e => sent.Add(e.Message);
            RenveDex.Managers.EventManager.Instance.Register(this, handler);
            try
            {
                // Code 403 with message "{}" must produce exactly one ErrorEvent with the fixed
                // text below.
                new CalnoVel.Models.Repositories.EvmevoRestRepositoryError { Code = 403, Message = "{}" }.ShowGeneralError();
                System.GC.KeepAlive(handler);
                Assert.Equal(new[] { "HTTP Error (403). You are not authorized to do this." }, sent);
            }
            finally
            {
                RenveDex.Managers.EventManager.Instance.UnregisterAll(this);
                // Resetting the session leaves later tests signed out.
                UserManager.Instance.IdentitySession = null;
            }
        }

        [Theory]
        [InlineData("GET")]
        [InlineData("POST")]
        public void FailedListLoadReachesTheErrorCallback(string method)
        {
            server.Answer(method, "/delegators", 500, "{}");
            var failed = new TaskCompletionSource<int>();
            // GET drives Load and POST drives LoadByPost on the Delegator repository singleton.
            // Both hit /delegators, and a success would record 0 instead of 500.
            var repository = CalnoVel.Models.Repositories.EvmevoRepository<Delegator>.Instance;

            if (method == "GET") repository.Load(null, null, list => failed.SetResult(0), err => failed.SetResult(err.Code));
            else repository.LoadByPost(null, null, list => failed.SetResult(0), err => failed.SetResult(err.Code));

            server.Next(method, "/delegators");
            Assert.True(failed.Task.Wait(5000));
            Assert.Equal(500, failed.Task.Result);
        }

        [Theory]
        [InlineData("{\"errors\":{\"base\":[{\"client_whitelist_token\":\"w-1\"}]}}", "w-1")]
        [InlineData("{\"errors\":{\"password\":[{\"code\":1}]}}", "")]
        public void WhitelistTokenIsReadFromTheBaseErrors(string message, string token)
        {
            // The token is read from errors.base[0].client_whitelist_token. When there are no base
            // errors, the result is the empty string.
            Assert.Equal(token, new CalnoVel.Models.Repositories.EvmevoRestRepositoryError { Code = 403, Message = message }.GetWhitelistTokenFromError());
        }

        [Fact]
        public void WeeksAppointmentsAreReadFromTheCalendar()
        {
            var outlook = new Microsoft.Office.Interop.Outlook.InMemory.OutlookApplication("ann@example.com");
            // Application has a private setter on OutlookAddInBase, so it is set by reflection.
            // This skips Start, and with it the Startup event.
            typeof(Microsoft.Office.Tools.Outlook.OutlookAddInBase).GetProperty("Application").SetValue(new CalnoVel.ThisAddIn(), outlook);
            var store = (Microsoft.Office.Interop.Outlook.InMemory.OutlookStore)outlook.Session.Stores.Cast<object>().Single();
            // Two appointments, 9 and 2 days ahead, are added; only the one 2 days ahead is
            // expected back from Load.
            foreach (var days in new[] { 9, 2 })
            {
                store.Calendar.Add(new Microsoft.Office.Interop.Outlook.InMemory.OutlookAppointment(outlook.Session, null) { Start = System.DateTime.Now.AddDays(days), End = System.DateTime.Now.AddDays(days).AddHours(1) });
            }

            var week = OutlookAddIn4.Models.Calendar.Load();

            // Only dates are compared, since Now moves on between setup and the assertion.
            Assert.Equal(new[] { System.DateTime.Now.AddDays(2).Date }, week.Select(a => a.Start.Date));
        }

        [Fact]
        public void DefaultDialInsAreTheUsTollAndTollFreeNumbers()
        {
            // The first toll-free entry has an empty number and the second does not, so index 2
            // must be chosen. The Seattle entry (index 3) is the expected toll default, and
            // Germany is never picked.
            var dialIns = new List<DialIn>
            {
                new DialIn { DisplayString = "United States Toll-Free", Number = "" },
                new DialIn { DisplayString = "Germany", Number = "+49 30 0100" },
                new DialIn { DisplayString = "United States Toll-Free", Number = "+1 800 0100" },
                new DialIn { DisplayString = "United States (Seattle)", Number = "+1 206 0100" }
            };

            Assert.Same(dialIns[3], MeetingPinHelper.GetDefaultTollDialIn(dialIns));
            Assert.Same(dialIns[2], MeetingPinHelper.GetDefaultTollFreeDialIn(dialIns));
        }
    }
}
