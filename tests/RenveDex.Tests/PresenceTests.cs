/*
 * Tests that manual presence and device states reach the local server over REST. The constructor
 * resets the shared LocalServer and points the endpoints at it. Each test queues a reply with
 * Answer, starts the call, takes the recorded request with Next to check its JSON body, then waits
 * on the callback result.
 */
using System.Linq;
using System.Threading.Tasks;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using Xunit;

namespace RenveDex.Tests
{
    public class PresenceTests
    {
        private readonly LocalServer server = LocalServer.Instance;

        public PresenceTests()
        {
            server.Reset();
            server.PointEndpoints();
        }

        [Fact]
        public void ManualPresenceIsPostedAndReadBack()
        {
            // The reply nests the value under a PresenceSettings object, and the created model is
            // read back from it.
            server.Answer("POST", "/presencesettings", 200, "{\"PresenceSettings\":{\"ManualAvailability\":\"Busy\"}}");
            var done = new TaskCompletionSource<PresenceSettings>();
            EvmevoRepository<PresenceSettings>.Instance.Create(new PresenceSettings(Profile.ManualAvailabilityEnum.Busy),
                ok => done.SetResult(ok), err => done.SetException(new System.Exception(err.Message)));

            var request = server.Next("POST", "/presencesettings");
            Assert.Contains("\"ManualAvailability\":\"Busy\"", request.Body);
            Assert.True(done.Task.Wait(5000));
            Assert.Equal(Profile.ManualAvailabilityEnum.Busy, done.Task.Result.ManualAvailabilityEnum);
        }

        [Fact] // idle, locked and back-at-the-desk are put to the device status resource
        public void DeviceStatesArePutToDeviceStatus()
        {
            server.Answer("PUT", "/devicestatus", 200, "{}");
            var device = new WindowsDevice();
            var done = new TaskCompletionSource<bool>();
            // An idle time of 300 is expected in the body as a seconds field next to Status Idle.
            // The 200 reply must reach the success callback.
            device.SetIdle(300, () => done.SetResult(true), () => done.SetResult(false));
            var idle = server.Next("PUT", "/devicestatus").Body;
            Assert.Contains("\"Status\":\"Idle\"", idle);
            Assert.Contains("\"seconds\":300", idle);
            Assert.True(done.Task.Wait(5000) && done.Task.Result);

            // Called without callbacks, SetLocked and SetAvailable still each send one PUT.
            device.SetLocked();
            Assert.Contains("\"Status\":\"Locked\"", server.Next("PUT", "/devicestatus").Body);
            device.SetAvailable();
            var active = server.Next("PUT", "/devicestatus").Body;
            Assert.Contains("\"Status\":\"Active\"", active);
            // Unlike Idle, Active carries no seconds field.
            Assert.DoesNotContain("seconds", active);
        }

        [Fact] // a refused status is tried three times in all, then reported once
        public void RefusedDeviceStatusIsRetriedThenReported()
        {
            // Every PUT gets 503, so every try fails.
            server.Answer("PUT", "/devicestatus", 503, "{}");
            int errors = 0, successes = 0;
            var reported = new TaskCompletionSource<bool>();
            new WindowsDevice().SetLocked(() => successes++, () => { errors++; reported.TrySetResult(true); });

            // Takes exactly three requests. The check at the end shows no fourth one arrived.
            for (int i = 0; i < 3; i++)
            {
                server.Next("PUT", "/devicestatus");
            }
            Assert.True(reported.Task.Wait(5000));
            // Gives a late extra try or a second report time to show up before the counts are
            // checked.
            System.Threading.Thread.Sleep(300);
            Assert.Equal(1, errors);
            Assert.Equal(0, successes);
            // No /devicestatus request may remain recorded after the three were taken.
            Assert.False(server.Requests.Any(r => r.Path == "/devicestatus"));
        }
    }
}
