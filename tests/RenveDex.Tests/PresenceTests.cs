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
            server.Answer("POST", "/presencesettings", 200, "{\"PresenceSettings\":{\"ManualAvailability\":\"Busy\"}}");
            var done = new TaskCompletionSource<PresenceSettings>();
            EvmevoRepository<PresenceSettings>.Instance.Create(new PresenceSettings(Profile.ManualAvailabilityEnum.Busy),
                ok => done.SetResult(ok), err => done.SetException(new System.Exception(err.Message)));

            var request = server.Next("POST", "/presencesettings");
            Assert.Contains("\"ManualAvailability\":\"Busy\"", request.Body);
            Assert.True(done.Task.Wait(5000));
            Assert.Equal(Profile.ManualAvailabilityEnum.Busy, done.Task.Result.ManualAvailabilityEnum);
        }
    }
}
