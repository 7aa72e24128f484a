/*
 * Tests the push client: dispatch of received messages to channel actions, a pushed mention
 * raising its event, handshake-failure events, network changes, push reachability and diagnostics
 * text. Both the constructor and Dispose call JuggernautManager.Cleanup, so no channel action or
 * client state carries between tests. The dispatch tests register a Profile action on profiles/7
 * and feed JSON to ProcessReceivedMessage. They then check the (type, record) pairs collected in
 * received.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Managers.Juggernaut;
using RenveDex.Managers.Reachability;
using RenveDex.Models;
using Xunit;

namespace RenveDex.Tests
{
    public class PushTests : IDisposable
    {
        private readonly LocalServer server = LocalServer.Instance;
        /// <summary>
        /// Holds pairs of message type and record, added by the channel actions.
        /// </summary>
        private readonly List<Tuple<string, Profile>> received = new List<Tuple<string, Profile>>();
        /// <summary>
        /// Completed by the event handlers in the handshake test.
        /// </summary>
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
            // Drops every handler this instance registered with EventManager.
            EventManager.Instance.UnregisterAll(this);
            JuggernautManager.Instance.Cleanup();
        }

        /// <summary>
        /// Builds a push message with a channel, a data object holding type, klass and a record
        /// with full_name set, and a from object.
        /// </summary>
        private static string Message(string channel, string type, string klass) =>
            "{\"channel\":\"" + channel + "\",\"data\":{\"type\":\"" + type + "\",\"klass\":\"" + klass +
            "\",\"record\":{\"full_name\":\"Ann Lee\"}},\"from\":{\"full_name\":\"Server\"}}";

        [Fact]
        public void ReceivedMessageReachesTheChannelAction()
        {
            JuggernautManager.Instance.InitAsync("token", true).Wait();
            JuggernautManager.Instance.AddChannelAction<Profile>("profiles/7", (type, p) => received.Add(Tuple.Create(type, p)));

            // Enters through PushCallback.ProcessPushMessage, so the callback's path into the
            // manager is covered too.
            new PushCallback().ProcessPushMessage(Message("profiles/7", "update", "Profile"));

            var only = Assert.Single(received);
            Assert.Equal("update", only.Item1);
            Assert.Equal("Ann Lee", only.Item2.FullName);
        }

        /// <summary>
        /// Each row changes one thing from the matching message: another channel, a type of typing,
        /// or a class with no model. None of them may reach the action.
        /// </summary>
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

            // The message has no record object, yet the action still gets a Profile, whose
            // FullName is null.
            JuggernautManager.Instance.ProcessReceivedMessage("{\"channel\":\"profiles/7\",\"data\":{\"type\":\"destroy\",\"klass\":\"Profile\"}}");

            var only = Assert.Single(received);
            Assert.Equal("destroy", only.Item1);
            Assert.Null(only.Item2.FullName);
        }

        [Fact]
        public void SubtypeRecordReachesTheActionAsItsOwnClass()
        {
            JuggernautManager.Instance.InitAsync("token", true).Wait();
            JuggernautManager.Instance.AddChannelAction<Profile>("profiles/7", (t, p) => received.Add(Tuple.Create(t, p)));

            // klass names SuggestedContact on a Profile action. The record is built as that class,
            // which IsType shows is assignable to Profile.
            JuggernautManager.Instance.ProcessReceivedMessage(Message("profiles/7", "update", "SuggestedContact"));

            var only = Assert.Single(received);
            Assert.IsType<SuggestedContact>(only.Item2);
            Assert.Equal("Ann Lee", only.Item2.FullName);
        }

        [Fact]
        public void RemovedChannelActionGetsNothing()
        {
            JuggernautManager.Instance.InitAsync("token", true).Wait();
            // The handle returned by AddChannelAction is what RemoveChannelAction takes.
            var handle = JuggernautManager.Instance.AddChannelAction<Profile>("profiles/7", (t, p) => received.Add(Tuple.Create(t, p)));

            JuggernautManager.Instance.RemoveChannelAction(handle);
            JuggernautManager.Instance.ProcessReceivedMessage(Message("profiles/7", "update", "Profile"));

            Assert.Empty(received);
        }

        [Fact] // a mention pushed on the signed-in device's channel raises the incoming-mention event with its room, from chat_room where chat_room_id is absent
        public void PushedMentionOnTheDeviceChannelRaisesTheIncomingMention()
        {
            JuggernautManager.Instance.InitAsync("token", true).Wait();
            var mentioned = new TaskCompletionSource<ChatRoomMention>();
            Action<IncomingMentionEvent> handler = e => mentioned.TrySetResult(e.ReceivedMention);
            EventManager.Instance.Register(this, handler);
            // Sign-in sets the device just before it starts the native client, which Mono lacks; the test sets it as sign-in does.
            typeof(UserManager).GetField("_currentDevice", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(UserManager.Instance, new WindowsDevice { Channel = "devices/d-1" });
            // The session supplies the current profile id, p-1.
            UserManager.Instance.IdentitySession = new IdentitySession { SessionId = "sess-1", Profile = new Profile { Id = "p-1" } };
            try
            {
                // Runs after the device and session are set and before the message is processed.
                UserManager.Instance.AcquireHandles();
                // The record has a chat_room object but no chat_room_id. The asserts expect RoomID
                // and the message's RoomId to come from chat_room.id, and ChatRoomName from its
                // name.
                JuggernautManager.Instance.ProcessReceivedMessage("{\"channel\":\"devices/d-1\",\"data\":{\"type\":\"create\",\"klass\":\"ChatRoomMention\",\"record\":{\"id\":\"mn-1\",\"offset\":4,\"length\":3,\"chat_room\":{\"id\":\"r-1\",\"name\":\"Design\"},\"chat_room_message\":{\"id\":\"m-1\"}}}}");

                GC.KeepAlive(handler);
                Assert.True(mentioned.Task.Wait(5000));
                Assert.Equal("mn-1", mentioned.Task.Result.Id);
                Assert.Equal(4, mentioned.Task.Result.Offset);
                Assert.Equal("r-1", mentioned.Task.Result.RoomID);
                var message = mentioned.Task.Result.ChatRoomMessage;
                Assert.Equal("r-1", message.RoomId);
                Assert.Equal("Design", message.ChatRoomName);
                Assert.True(message.IsCurrentMentioned);
            }
            finally
            {
                // In finally, so a failed assert still resets UserManager for later tests.
                UserManager.ResetMock();
            }
        }

        [Fact]
        public void FailedHandshakeReportsDisconnectedThenReconnecting()
        {
            // Handlers are registered before InitAsync so neither event can be missed.
            EventManager.Instance.Register<JuggernautDisconnectedEvent>(this, e => disconnected.TrySetResult(true));
            EventManager.Instance.Register<JuggernautReconnectingEvent>(this, e => reconnecting.TrySetResult(true));

            // No reply is queued for the handshake path. The test expects a disconnected event and
            // then a reconnecting one.
            JuggernautManager.Instance.InitAsync("token", false).Wait(5000);

            var handshake = server.Next("GET", "/socket.io/1/");
            // The handshake query carries a uuid parameter.
            Assert.Contains("uuid=", handshake.Query);
            Assert.True(disconnected.Task.Wait(5000));
            // The reconnecting event comes after the disconnect, hence the longer wait.
            Assert.True(reconnecting.Task.Wait(8000));
        }

        [Fact]
        public void NetworkAvailableKeepsAConnectedClient()
        {
            // State is set through reflection, so no connection is made.
            var jugg = new Juggernaut();
            typeof(Juggernaut).GetProperty("State").SetValue(jugg, Juggernaut.JuggernautConnectionState.connected);

            // A network-available event must leave a connected client's state unchanged.
            EventManager.Instance.Send(new NetworkAvailabilityChangedEvent(true));

            Assert.Equal(Juggernaut.JuggernautConnectionState.connected, jugg.State);
            // Removes any EventManager registrations held for the client.
            EventManager.Instance.UnregisterAll(jugg);
        }

        [Fact] // the push test shakes hands with each push host, its token in a header; a refused host is unreachable
        public void PushReachabilitySendsTheTokenAndReportsARefusedHost()
        {
            // With no reachability config, the push test returns false.
            UserManager.Instance.ReachabilityConfig = null;
            Assert.False(ReachabilityManager.Instance.executeTestJuggPush());
            // The token is a query parameter of the configured URL. The asserts expect it moved
            // into the X-Reachability-Token header and dropped from the query.
            UserManager.Instance.ReachabilityConfig = new ReachabilityConfig { PushReachability = new List<string> { server.BaseUrl + "reach/?reachability_token=t-1" } };

            Assert.False(ReachabilityManager.Instance.executeTestJuggPush());

            // The handshake path is the configured path with socket.io/1/ appended.
            var handshake = server.Next("GET", "/reach/socket.io/1/");
            Assert.Equal("t-1", handshake.Headers["X-Reachability-Token"]);
            Assert.DoesNotContain("reachability_token", handshake.Query);
        }

        [Fact] // a diagnostics row's result names its service and, when failed, the cause
        public void DiagnosticResultTextNamesTheServiceAndAFailuresCause()
        {
            // Success appends " Ok" to the host name. Failure appends a colon and the unreachable
            // message.
            Assert.Equal("push.example Ok", new JuggernautResult("push.example", true).isSuccessStr);
            Assert.Equal("push.example: Evmevo Messaging server unreachable.", new JuggernautResult("push.example", false).isSuccessStr);
        }
    }
}
