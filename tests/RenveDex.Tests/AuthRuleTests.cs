using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using Xunit;

namespace RenveDex.Tests
{
    public class AuthRuleTests
    {
        private readonly LocalServer server = LocalServer.Instance;

        public AuthRuleTests()
        {
            SessionTests.SignedOut(server);
        }

        private static Task<IEvmevoRepositoryError> Failure(Action<Action<IEvmevoRepositoryError>> call)
        {
            var done = new TaskCompletionSource<IEvmevoRepositoryError>();
            call(err => done.TrySetResult(err));
            return done.Task;
        }

        // A 401 refreshes the token once and retries with the new one; the retry's 401 is reported, not looped,
        // and without a session the 401 itself is reported.
        [Fact]
        public void UnauthorizedRequestRefreshesTokenOnceAndRetries()
        {
            UserManager.Instance.IdentitySession = new IdentitySession { SessionId = "sess-1" };
            RestRequestManager.Instance.Init("jwt-old");
            server.Answer("GET", "/features", 401, "{}");
            server.Answer("POST", "/tokens", 200, "{\"SessionToken\":\"jwt-new\"}");
            var failed = Failure(err => EvmevoRepository<FeatureCollection>.Instance.Get(null, null, ok => { }, err));

            Assert.Contains("session_token=jwt-old", server.Next("GET", "/features").Headers["Cookie"]);
            server.Next("POST", "/tokens");
            Assert.Contains("session_token=jwt-new", server.Next("GET", "/features").Headers["Cookie"]);
            Assert.True(failed.Wait(5000));
            Assert.Equal(401, failed.Result.Code);
            Assert.Equal("jwt-new", CredentialsManager.Instance.GetCredentials());
            Assert.Throws<TimeoutException>(() => server.Next("GET", "/features"));

            // With no session there is nothing to refresh: the caller's failure gets the 401.
            UserManager.Instance.IdentitySession = null;
            failed = Failure(err => EvmevoRepository<FeatureCollection>.Instance.Get(null, null, ok => { }, err));
            server.Next("GET", "/features");
            Assert.True(failed.Wait(5000));
            Assert.Equal(401, failed.Result.Code);
        }

        // Refreshes asked for while one is in flight share its single request and its outcome.
        [Fact]
        public void ConcurrentRefreshesShareOneRequest()
        {
            UserManager.Instance.IdentitySession = new IdentitySession { SessionId = "sess-1" };
            RestRequestManager.Instance.Init("jwt-old");
            server.Answer("POST", "/tokens", 500, "{}");
            Task<IEvmevoRepositoryError> first, second;
            // The server answers one request at a time: one whose body is still coming keeps the refresh in flight.
            var local = new Uri(server.BaseUrl);
            using (var held = new TcpClient(local.Host, local.Port))
            {
                var head = Encoding.ASCII.GetBytes("POST /held HTTP/1.1\r\nHost: " + local.Authority + "\r\nContent-Length: 1\r\n\r\n");
                held.GetStream().Write(head, 0, head.Length);
                Thread.Sleep(300);
                first = Failure(err => Token.Refresh(() => { }, err));
                second = Failure(err => Token.Refresh(() => { }, err));
                held.GetStream().WriteByte((byte)'x');
                server.Next("POST", "/held");
            }

            server.Next("POST", "/tokens");
            Assert.True(Task.WaitAll(new Task[] { first, second }, 5000));
            Assert.Equal(500, first.Result.Code);
            Assert.Equal(500, second.Result.Code);
            Assert.Throws<TimeoutException>(() => server.Next("POST", "/tokens"));
        }

        [Fact]
        public void EndpointsComeFromSettingsUntilACompleteServiceConfig()
        {
            RenveDex.Properties.Settings.Default["IdentitySignInUrl"] = server.BaseUrl + "id/";
            RenveDex.Properties.Settings.Default["AnonymousSignInUrl"] = server.BaseUrl + "anon/";
            var endpoints = (IEndpointManager)Activator.CreateInstance(typeof(EndpointManager), true);
            Assert.Equal(new Uri(server.BaseUrl), endpoints.GetUri(Endpoint.DEFAULT));
            Assert.Equal(new Uri(server.BaseUrl + "id/"), endpoints.GetUri(Endpoint.ID));
            Assert.Equal(new Uri(server.BaseUrl + "anon/"), endpoints.GetUri(Endpoint.CCP));
            Assert.Null(endpoints.GetUri(Endpoint.CHAT));

            var config = JsonConvert.DeserializeObject<ServiceConfig>(SessionTests.ConfigFor(server.BaseUrl));
            var presence = config.PresenceConfig;
            config.PresenceConfig = null;
            endpoints.Init(config);
            Assert.Equal(new Uri(server.BaseUrl + "anon/"), endpoints.GetUri(Endpoint.CCP));
            Assert.Null(endpoints.GetUri(Endpoint.CHAT));

            config.PresenceConfig = presence;
            endpoints.Init(config);
            Assert.Equal(new Uri(server.BaseUrl + "ccp/"), endpoints.GetUri(Endpoint.CCP));
            Assert.Equal(new Uri(server.BaseUrl + "chat/"), endpoints.GetUri(Endpoint.CHAT));
            Assert.Equal(new Uri(server.BaseUrl + "push/"), endpoints.GetUri(Endpoint.JUG));
            Assert.Equal(new Uri(server.BaseUrl + "feature/"), endpoints.GetUri(Endpoint.FEATURE));
            Assert.Equal(new Uri(server.BaseUrl + "id/"), endpoints.GetUri(Endpoint.ID));
        }

        // The web app's session carries the permissions claim decoded from the session JWT.
        [Theory]
        [InlineData("{\"sub\":\"p-1\",\"permissions\":\"1f\"}", "0x1f")]
        [InlineData("{\"sub\":\"p-1\"}", "0x")]
        [InlineData("{\"sub\":\"p-1\",\"permissions\":\"1f\",\"roles\":[\"host\"]}", "0x")]
        public void SessionTokenPermissionsReachTheWebAppSession(string payload, string permission)
        {
            Func<string, string> b64 = s => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var jwt = b64("{\"alg\":\"HS256\",\"typ\":\"JWT\"}") + "." + b64(payload) + "." + b64("signature");
            CredentialsManager.Instance.SaveCredentials(new Credentials(jwt));
            UserManager.Instance.IdentitySession = new IdentitySession
            {
                SessionId = "sess-1",
                Profile = new Profile { Id = "p-1", FullName = "Ann Lee" },
                Device = new WindowsDevice { DeviceId = "dev-1" }
            };

            Assert.Equal(payload, JwtTokenDecoder.DecodeJwtToken(LogManager.Instance, jwt));
            var session = UserManager.Instance.GetExpressSession();
            Assert.Contains("\"profileId\":\"p-1\"", session);
            Assert.Contains("\"capabilityPermission\":\"" + permission + "\"", session);
        }

        // A refused sign-in is classified from the status and the codes under errors.base of the body.
        [Theory]
        [InlineData(422, "{\"errors\":{\"base\":[{\"code\":3001,\"email_id\":\"e-7\"}]}}", "verify e-7")]
        [InlineData(422, "{\"errors\":{\"base\":[{\"code\":3004}]}}", "suspended")]
        [InlineData(422, "{\"errors\":{\"base\":[{\"code\":3006}]}}", "device limit")]
        [InlineData(403, "{\"errors\":{\"base\":[{\"code\":3001}]}}", "auth")]
        [InlineData(400, "{\"errors\":{\"base\":[{\"code\":3001}]}}", "other")]
        public void SignInErrorsAreClassifiedFromTheServerBody(int status, string body, string kind)
        {
            server.Answer("POST", "/sessions", status, body);
            var failed = Failure(err => UserManager.Instance.CreateIdentitySession("sso-token", ok => { }, err));

            Assert.True(failed.Wait(5000));
            var e = failed.Result;
            Assert.Equal(status, e.Code);
            Assert.Equal(kind, Session.IsEmailNeedsVerificationError(e) ? "verify " + Session.EmailIdToVerify(e)
                : Session.IsAccountSuspendedError(e) ? "suspended"
                : Session.IsLimitedLoginDevices(e) ? "device limit"
                : e.IsAuthError() ? "auth" : "other");
        }

        // A refused sign-up names a taken address or the failed password rules with their messages.
        [Theory]
        [InlineData(422, "{\"errors\":{\"emails.address\":[{\"code\":1001,\"success\":false}]}}", "taken")]
        [InlineData(422, "{\"errors\":{\"password\":[{\"code\":1001,\"success\":false,\"length\":8,\"message\":\"Too short\"},{\"code\":1002,\"success\":true}]}}", "password Too short, min 8")]
        [InlineData(400, "{\"errors\":{\"emails.address\":[{\"code\":1001,\"success\":false}]}}", "other")]
        public void SignUpErrorsAreClassifiedFromTheServerBody(int status, string body, string kind)
        {
            server.Answer("POST", "/signups", status, body);
            var failed = Failure(err => EvmevoRepository<SignUp>.Instance.Create(new SignUp { Email = "ann@example.com", Password = "short" }, ok => { }, err));

            Assert.True(failed.Wait(5000));
            var e = failed.Result;
            Assert.Equal(kind, e.IsEmailTakenError() ? "taken"
                : e.IsInvalidPassword(out string message) ? "password " + message.Trim() + ", min " + e.GetPasswordMinLength() : "other");
        }
    }
}
