using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Managers.Juggernaut;
using RenveDex.Models;
using Xunit;

namespace RenveDex.Tests
{
    public class PushTests : IDisposable
    {
        private readonly LocalServer server = LocalServer.Instance;
        private readonly List<Tuple<string, Profile>> received = new List<Tuple<string, Profile>>();
        private readonly TaskCompletionSource<bool> disconnected = new TaskCompletionSource<bool>();
        private readonly TaskCompletionSource<bool> reconnecting = new TaskCompletionSource<bool>();

        public PushTests()
        {
            server.Reset();
            server.PointEndpoints();
            JuggernautManager.Instance.Cleanup();
        }

        public void Dispose()
        {
            EventManager.Instance.UnregisterAll(this);
            JuggernautManager.Instance.Cleanup();
        }

        private static string Message(string channel, string type, string klass) =>
            "{\"channel\":\"" + channel + "\",\"data\":{\"type\":\"" + type + "\",\"klass\":\"" + klass +
            "\",\"record\":{\"full_name\":\"Ann Lee\"}},\"from\":{\"full_name\":\"Server\"}}";

        [Fact]
        public void ReceivedMessageReachesTheChannelAction()
        {
            JuggernautManager.Instance.InitAsync("token", true).Wait();
            JuggernautManager.Instance.AddChannelAction<Profile>("profiles/7", (type, p) => received.Add(Tuple.Create(type, p)));

            new PushCallback().ProcessPushMessage(Message("profiles/7", "update", "Profile"));

            var only = Assert.Single(received);
            Assert.Equal("update", only.Item1);
            Assert.Equal("Ann Lee", only.Item2.FullName);
        }

        [Theory]
        [InlineData("profiles/8", "update", "Profile")]
        [InlineData("profiles/7", "typing", "Profile")]
        [InlineData("profiles/7", "update", "NoSuchModel")]
        public void OtherChannelsTypesAndClassesAreNotDispatched(string channel, string type, string klass)
        {
            JuggernautManager.Instance.InitAsync("token", true).Wait();
            JuggernautManager.Instance.AddChannelAction<Profile>("profiles/7", (t, p) => received.Add(Tuple.Create(t, p)));

            JuggernautManager.Instance.ProcessReceivedMessage(Message(channel, type, klass));

            Assert.Empty(received);
        }

        [Fact]
        public void DestroyWithoutRecordStillReachesTheAction()
        {
            JuggernautManager.Instance.InitAsync("token", true).Wait();
            JuggernautManager.Instance.AddChannelAction<Profile>("profiles/7", (t, p) => received.Add(Tuple.Create(t, p)));

            JuggernautManager.Instance.ProcessReceivedMessage("{\"channel\":\"profiles/7\",\"data\":{\"type\":\"destroy\",\"klass\":\"Profile\"}}");

            var only = Assert.Single(received);
            Assert.Equal("destroy", only.Item1);
            Assert.Null(only.Item2.FullName);
        }

        [Fact]
        public void RemovedChannelActionGetsNothing()
        {
            JuggernautManager.Instance.InitAsync("token", true).Wait();
            var handle = JuggernautManager.Instance.AddChannelAction<Profile>("profiles/7", (t, p) => received.Add(Tuple.Create(t, p)));

            JuggernautManager.Instance.RemoveChannelAction(handle);
            JuggernautManager.Instance.ProcessReceivedMessage(Message("profiles/7", "update", "Profile"));

            Assert.Empty(received);
        }

        [Fact]
        public void FailedHandshakeReportsDisconnectedThenReconnecting()
        {
            EventManager.Instance.Register<JuggernautDisconnectedEvent>(this, e => disconnected.TrySetResult(true));
            EventManager.Instance.Register<JuggernautReconnectingEvent>(this, e => reconnecting.TrySetResult(true));

            JuggernautManager.Instance.InitAsync("token", false).Wait(5000);

            var handshake = server.Next("GET", "/socket.io/1/");
            Assert.Contains("uuid=", handshake.Query);
            Assert.True(disconnected.Task.Wait(5000));
            Assert.True(reconnecting.Task.Wait(8000));
        }
    }
}
