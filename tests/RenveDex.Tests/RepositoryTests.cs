/*
 * Tests the serialization layer and the REST repository: wire round trips, ISO 8601 dates,
 * key-path mapping, URL parameter bindings, classification of server errors and the dropping of
 * superseded loads. The constructor resets the shared LocalServer and points endpoints at it.
 * Repository tests queue a reply, run Create or Load with callbacks, take the request with Next
 * and wait on a TaskCompletionSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using Xunit;

namespace RenveDex.Tests
{
    public class RepositoryTests
    {
        private readonly LocalServer server = LocalServer.Instance;

        public RepositoryTests()
        {
            server.Reset();
            server.PointEndpoints();
        }

        [Fact] // the serializer writes, under the wire names, what the deserializer reads back, nested models included
        public void ModelRoundTripsThroughTheWire()
        {
            var relationship = new DelegatorRelationship
            {
                PrincipalProfileId = "p1",
                DelegatorProfileId = "p2",
                DelegatorProfile = new Profile { Email = "del@corp.test" },
                LockVersion = 4
            };
            // The nested profile is written as a JSON object under DelegatorProfile, not
            // flattened.
            string wire = EvmevoSerialization.Instance.ToWire(relationship);
            Assert.Contains("\"DelegatorProfile\":{", wire);

            var back = EvmevoSerialization.Instance.FromWire<DelegatorRelationship>(wire);
            Assert.Equal("p1", back.PrincipalProfileId);
            Assert.Equal("p2", back.DelegatorProfileId);
            Assert.Equal("del@corp.test", back.DelegatorProfile.Email);
            Assert.Equal(4, back.LockVersion);
        }

        [Fact] // the dates sent to the server are ISO 8601 also under a culture with another calendar
        public void DateIsWrittenInIso8601UnderAnyCulture()
        {
            var saved = Thread.CurrentThread.CurrentCulture;
            // th-TH uses the Thai Buddhist calendar by default, where the year number differs. The
            // expected text keeps the Gregorian year.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("th-TH");
            try
            {
                // The DateTime has Kind Unspecified, and the expected text keeps the same hour
                // with .000 milliseconds and a Z suffix.
                Assert.Equal("2026-03-04T05:06:07.000Z", RenveDex.Helpers.DateHelper.ConvertDateTimeToISO8601(new DateTime(2026, 3, 4, 5, 6, 7)));
            }
            finally { Thread.CurrentThread.CurrentCulture = saved; }
        }

        [Fact] // key paths walk nested objects, a missing key leaves the value, a string property takes a number
        public void KeyPathsAreWalkedAndMissingKeysKeepValues()
        {
            // id is a JSON number but Id is a string property, so it reads as "42".
            // ManualAvailability comes from the nested PresenceSettings object.
            var settings = EvmevoSerialization.Instance.FromWire<PresenceSettings>("{\"id\":42,\"PresenceSettings\":{\"ManualAvailability\":\"Busy\",\"PresenceVisibility\":\"All\"}}");
            Assert.Equal("42", settings.Id);
            Assert.Equal("Busy", settings.ManualAvailability);

            // Applies a partial document that holds only ManualAvailability, so PresenceVisibility
            // keeps All.
            EvmevoJsonDeserializer.UpdateEvmevoModel(settings, LitJson.JsonMapper.ToObject("{\"PresenceSettings\":{\"ManualAvailability\":\"Available\"}}"));
            Assert.Equal(Profile.ManualAvailabilityEnum.Available, settings.ManualAvailabilityEnum);
            Assert.Equal("All", settings.PresenceVisibility);
        }

        [Fact]
        public void NullNestedObjectSkipsItsKeyPaths()
        {
            // A null nested object leaves its key-path properties at their defaults.
            var settings = EvmevoSerialization.Instance.FromWire<PresenceSettings>("{\"id\":42,\"PresenceSettings\":null}");
            Assert.Equal("42", settings.Id);
            Assert.Null(settings.ManualAvailability);
        }

        [Fact] // URL parameter bindings fill the path from dotted property paths; a null step is refused before sending
        public void UrlBindingsFillThePath()
        {
            // The conversation id, the message id and the action name fill the path template.
            server.Answer("POST", "/text_conversations/tc1/text_messages/m1/read", 200, "{\"id\":\"m1\"}");
            var message = new TextMessage { Id = "m1", TextConversation = new TextConversation { Id = "tc1" } };
            var done = new TaskCompletionSource<bool>();
            EvmevoRepository<TextMessageAction>.Instance.Create(new TextMessageAction(message, TextMessageAction.MessageAction.read),
                ok => done.SetResult(true), err => done.SetResult(false));
            server.Next("POST", "/text_conversations/tc1/text_messages/m1/read");
            Assert.True(done.Task.Wait(5000) && done.Task.Result);

            // The message has no TextConversation, so the dotted path reaches null and Create
            // throws ArgumentException.
            var orphan = new TextMessageAction(new TextMessage { Id = "m2" }, TextMessageAction.MessageAction.delivered);
            Assert.Throws<ArgumentException>(() => EvmevoRepository<TextMessageAction>.Instance.Create(orphan, null, null));
        }

        /// <summary>
        /// Looks up the check method by name and deserializes the body into its first parameter's
        /// type. It then calls the method with that value and null as the second argument.
        /// </summary>
        private static bool WithParsedBody(EvmevoRestRepositoryError e, string check)
        {
            var method = typeof(EvmevoRestRepositoryError).GetMethod(check);
            var parsed = JsonConvert.DeserializeObject(e.Message, method.GetParameters()[0].ParameterType);
            return (bool)method.Invoke(e, new[] { parsed, null });
        }

        /// <summary>
        /// Each row expects exactly the listed kinds, joined by commas, and an empty string means
        /// none. The status matters as well as the body: BlockedContact gives blocked under 403 but
        /// nothing under 400, and code 5001 gives generic only under 400.
        /// </summary>
        [Theory] // the repository error tells its kind from the status and the server's body
        [InlineData(422, "{\"errors\":{\"attendees\":[{\"code\":10001}]}}", "paywall")]
        [InlineData(422, "{\"errors\":{\"attendees\":[{\"code\":10002}]}}", "paywallHost")]
        [InlineData(400, "{\"errors\":{\"attendees\":[{\"code\":10001}]}}", "")]
        [InlineData(403, "{\"Code\":\"BlockedContact\"}", "blocked")]
        [InlineData(400, "{\"Code\":\"BlockedContact\"}", "")]
        [InlineData(400, "{\"Code\":\"5001\"}", "generic")]
        [InlineData(403, "{\"Code\":\"5001\"}", "")]
        [InlineData(409, "{\"Code\":\"meeting_at_capacity\"}", "capacity")]
        [InlineData(422, "{\"errors\":{\"permissions\":[{\"code\":8001}]}}", "role")]
        [InlineData(422, "{\"errors\":{\"permissions\":[{\"code\":8003}]}}", "attachment")]
        [InlineData(422, "{\"errors\":{\"chat_room_mentions\":[{\"code\":7001}]}}", "roomAll")]
        public void ErrorIsClassifiedFromStatusAndBody(int status, string body, string expected)
        {
            var e = new EvmevoRestRepositoryError { Code = status, Message = body };
            // loginDevices and emailTaken match no row. They check that no other kind claims these
            // bodies.
            var kinds = new Dictionary<string, bool>
            {
                ["paywall"] = e.IsPaywallDisabledError(),
                ["paywallHost"] = e.IsPaywallDisabledForHostError(),
                ["blocked"] = WithParsedBody(e, nameof(e.IsForbiddenAndBlockedContactCode)),
                ["generic"] = WithParsedBody(e, nameof(e.IsBadRequestAndGenericErrorCode)),
                ["capacity"] = e.IsMeetingAtCapacity(),
                ["role"] = e.IsRolePermissionDisabled(),
                ["attachment"] = e.IsAttachmentPermissionDisabled(),
                ["roomAll"] = e.IsRoomTooBigForAllMention(),
                ["loginDevices"] = e.IsLimitedLoginDevices(),
                ["emailTaken"] = e.IsEmailTakenError(),
            };
            Assert.Equal(expected, string.Join(",", kinds.Where(k => k.Value).Select(k => k.Key)));
        }

        /// <summary>
        /// Code 2003 means taken only under the name key and status 422. Under conference_bridge or
        /// status 400, nothing matches.
        /// </summary>
        [Theory] // a refused personalized link is told apart by the code under its key in the server's reply
        [InlineData(422, "name", 2001, "short")]
        [InlineData(422, "name", 2002, "syntax")]
        [InlineData(422, "name", 2003, "taken")]
        [InlineData(422, "conference_bridge", 2004, "bridge")]
        [InlineData(422, "conference_bridge", 2003, "")]
        [InlineData(400, "name", 2003, "")]
        public void VanityNameRefusalIsClassified(int status, string key, int code, string expected)
        {
            server.Answer("POST", "/vanity_names", status, "{\"errors\":{\"" + key + "\":[{\"code\":" + code + "}]}}");
            var failed = new TaskCompletionSource<IEvmevoRepositoryError>();
            // Success sets null, so e.Code below fails the test.
            EvmevoRepository<VanityName>.Instance.Create(new VanityName { Name = "x" }, ok => failed.SetResult(null), err => failed.SetResult(err));
            Assert.True(failed.Task.Wait(5000));
            var e = failed.Task.Result;
            Assert.Equal(status, e.Code);

            var kinds = new Dictionary<string, bool>
            {
                ["short"] = VanityName.IsVanityNameTooShortError(e),
                ["syntax"] = VanityName.IsVanityNameInvalidSyntaxError(e),
                ["taken"] = VanityName.IsVanityNameTakenEror(e),
                ["bridge"] = VanityName.IsVanityNameConferenceBridgeDisabledError(e),
            };
            Assert.Equal(expected, string.Join(",", kinds.Where(k => k.Value).Select(k => k.Key)));
        }

        [Fact] // removePrevious: a load still in flight when a replacing load starts never reaches its caller (a request without its body holds the one-at-a-time server)
        public void RemovePreviousDropsTheStaleLoad()
        {
            server.Answer("GET", "/contacts", 200, "[{\"id\":\"c1\"}]");
            var host = new Uri(server.BaseUrl);
            int stale = 0, fresh = 0;
            // Holds the server on a POST head whose one promised body byte is withheld.
            using (var stall = new TcpClient(host.Host, host.Port))
            {
                var head = Encoding.ASCII.GetBytes("POST /stall HTTP/1.1\r\nHost: " + host.Authority + "\r\nContent-Length: 1\r\n\r\n");
                stall.GetStream().Write(head, 0, head.Length);
                // Gives the server time to take the stalled request before the loads start.
                Thread.Sleep(200);
                EvmevoRepository<Contact>.Instance.Load(null, null, ok => Interlocked.Increment(ref stale), null);
                // The second load, with removePrevious, supersedes the first while both wait
                // behind the stall.
                EvmevoRepository<Contact>.Instance.Load(null, null, ok => Interlocked.Increment(ref fresh), null, removePrevious: true);
                // The missing byte frees the server. Both GETs are then served, yet only the
                // second load's callback may run.
                stall.GetStream().Write(new byte[] { 1 }, 0, 1);
                server.Next("GET", "/contacts");
                server.Next("GET", "/contacts");
            }
            // Waits for any late callback before the counts are checked.
            Thread.Sleep(300);
            Assert.Equal(1, fresh);
            Assert.Equal(0, stale);
        }
    }
}
