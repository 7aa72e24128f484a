using System.Collections.Generic;
using System.Threading.Tasks;
using CalnoVel.Helpers;
using CalnoVel.Managers;
using CalnoVel.Models;
using Xunit;

namespace RenveDex.Tests
{
    public class AddinTests
    {
        private readonly LocalServer server = LocalServer.Instance;

        public AddinTests()
        {
            server.Reset();
            var settings = (System.Configuration.SettingsBase)typeof(MeetingPinHelper).Assembly.GetType("CalnoVel.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["RelayUrl"] = server.BaseUrl;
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

            MeetingPinHelper.GetMeetingInformation("p-42", showDialIns, false, dialIns, oneTime, (text, to) => { addresses = to; done.SetResult(text); }, err => done.SetResult("error " + err));

            var request = server.Next("POST", "/templates/conference_invite");
            Assert.Contains("\"OrganizerProfileId\":\"p-42\"", request.Body);
            Assert.Contains("\"ConferencePinType\":\"" + pinType + "\"", request.Body);
            Assert.Equal(showDialIns, request.Body.Contains("+1 555 0100"));
            Assert.True(done.Task.Wait(5000));
            Assert.Equal("Join the meeting", done.Task.Result);
            Assert.Equal(new[] { "pin+123@meet.example" }, addresses);
        }

        [Fact]
        public void DefaultDialInsAreTheUsTollAndTollFreeNumbers()
        {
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
