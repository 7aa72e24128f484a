/*
 * Tests sign-in, guest join, sign-out, sign-up and verification mail against the local server.
 * SignedOut runs before each test: it clears the stored session and credentials, resets the
 * UserManager and RestRequestManager mocks and the local server, and sets two settings. ConfigFor
 * builds a ServiceConfig JSON that places every service under a path of the given base URL. The
 * sign-in tests embed it in the session reply, then take the session POST, the features GET and
 * the push handshake in that order.
 */
using System;
using System.Threading.Tasks;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Managers.Juggernaut;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using Xunit;

namespace RenveDex.Tests
{
    public class SessionTests
    {
        private readonly LocalServer server = LocalServer.Instance;

        public SessionTests()
        {
            SignedOut(server);
        }

        /// <summary>No session, no token, endpoints at the local server; the native (not the browser-hosted) mode.</summary>
        internal static void SignedOut(LocalServer server)
        {
            CredentialsManager.Instance.ClearSession();
            CredentialsManager.Instance.ResetCredentials();
            UserManager.ResetMock();
            server.Reset();
            server.PointEndpoints();
            // Settings are set by string key through the settings indexer.
            RenveDex.Properties.Settings.Default["TokenCookieName"] = "session_token";
            RenveDex.Properties.Settings.Default["DesktopExpressEnabled"] = "false";
            RestRequestManager.ResetMock();
        }

        /// <summary>The service config a session carries: every service under its own path of the local server.</summary>
        internal static string ConfigFor(string b) => string.Format("{{\"Push\":{{\"WebsocketUrl\":\"{0}push/\",\"ReachabilityUrl\":\"{0}reach/\"}},"
            + "\"Messaging\":{{\"RestUrl\":\"{0}chat/\"}},\"Conference\":{{\"RestUrl\":\"{0}ccp/\"}},\"Contacts\":{{\"RestUrl\":\"{0}contacts/\"}},"
            + "\"Presence\":{{\"RestUrl\":\"{0}presence/\"}},\"Profile\":{{\"RestUrl\":\"{0}profile/\"}},\"Feature\":{{\"RestUrl\":\"{0}feature/\"}}}}", b);

        private string Config => ConfigFor(server.BaseUrl);

        // The answer carries no device, so Init ends before the native client start (absent under Mono).
        [Fact]
        public void SsoTokenCreatesSessionStoresItAndSwitchesEndpoints()
        {
            // Profile and ServiceConfig sit inside Session, and the asserts read both back from
            // the stored session.
            server.Answer("POST", "/sessions", 200, "{\"Session\":{\"SessionId\":\"sess-1\",\"SessionToken\":\"jwt-1\",\"Profile\":{\"id\":\"p-1\",\"email\":\"ann@example.com\"},\"ServiceConfig\":" + Config + "}}");
            UserManager.Instance.CreateIdentitySession("sso-token", ok => { }, err => { });

            var request = server.Next("POST", "/sessions");
            // The SSO token goes in the query, and a DeviceToken field in the body.
            Assert.Contains("Token=sso-token", request.Query);
            Assert.Contains("\"DeviceToken\"", request.Body);
            // After the session comes a features GET and then a push handshake.
            server.Next("GET", "/feature/features");
            Assert.Equal(new Uri(server.BaseUrl + "ccp/"), EndpointManager.Instance.GetUri(Endpoint.CCP));
            Assert.Equal("jwt-1", CredentialsManager.Instance.GetCredentials());
            Assert.True(CredentialsManager.Instance.TryGetSession(out IdentitySession saved));
            Assert.Equal("sess-1", saved.SessionId);
            Assert.Equal("p-1", saved.Profile.Id);
            Assert.Equal(server.BaseUrl + "chat/", saved.ServiceConfig.MessagingConfig.RestUrl);
            Assert.Equal("sess-1", UserManager.Instance.IdentitySession.SessionId);
            server.Next("GET", "/push/socket.io/1/");
            // Stops the push client that sign-in started, so it does not reach later tests.
            JuggernautManager.Instance.Cleanup();
        }

        [Fact]
        public void AutomaticSignInWithoutSavedCredentialsCannotSignIn()
        {
            string reason = null;
            LoginHelper.TryLogin(() => reason = "signed in", err => reason = err);

            Assert.Equal("Credential is invalid", reason);
            // Next throws TimeoutException when no matching request comes, showing that no session
            // was asked for.
            Assert.Throws<TimeoutException>(() => server.Next("POST", "/sessions"));
        }

        // A saved token without a stored session: the token opens a new session.
        [Fact]
        public void AutomaticSignInWithSavedTokenCreatesSession()
        {
            CredentialsManager.Instance.SaveCredentials(new Credentials("saved-jwt"));
            server.Answer("POST", "/sessions", 200, "{\"Session\":{\"SessionId\":\"sess-3\",\"SessionToken\":\"jwt-3\",\"ServiceConfig\":" + Config + "}}");
            LoginHelper.TryLogin(() => { }, err => { });

            Assert.Contains("Token=saved-jwt", server.Next("POST", "/sessions").Query);
            server.Next("GET", "/feature/features");
            Assert.True(CredentialsManager.Instance.TryGetSession(out IdentitySession saved));
            Assert.Equal("sess-3", saved.SessionId);
            Assert.Equal("jwt-3", CredentialsManager.Instance.GetCredentials());
            server.Next("GET", "/push/socket.io/1/");
            JuggernautManager.Instance.Cleanup();
        }

        // A stored session without a device: sign-in goes on to the endpoints, features and push.
        [Fact]
        public void AutomaticSignInWithStoredSessionWithoutDevice()
        {
            CredentialsManager.Instance.SaveCredentials(new Credentials("saved-jwt"));
            CredentialsManager.Instance.SaveSession(IdentitySession.GetSession("{\"SessionId\":\"sess-4\",\"ServiceConfig\":" + Config + "}"));
            LoginHelper.TryLogin(() => { }, err => { });

            // No POST /sessions is taken here, because the stored session is used as it is.
            server.Next("GET", "/feature/features");
            Assert.Equal(new Uri(server.BaseUrl + "ccp/"), EndpointManager.Instance.GetUri(Endpoint.CCP));
            server.Next("GET", "/push/socket.io/1/");
            JuggernautManager.Instance.Cleanup();
        }

        // Guest join: the session the server hands back is refused while the meeting cannot be joined.
        [Theory]
        [InlineData("{}", 10001)]
        [InlineData("{\"call\":{\"participations\":[]},\"ended_at\":\"2026-01-01T00:00:00Z\"}", 10002)]
        public void GuestJoinByPinPostsToConferenceEndpoint(string meeting, int code)
        {
            // The reply nests Session inside Session.
            server.Answer("POST", "/ccp/anonymous_sessions", 200, "{\"Session\":{\"Session\":{\"SessionId\":\"anon-1\",\"SessionToken\":\"jwt-a\"}},"
                + "\"principal\":{\"id\":\"p-9\"},\"meeting\":" + meeting + "}");
            // The CCP endpoint is set directly because no session config was loaded.
            EndpointManager.Instance.UpdateEndpoint(Endpoint.CCP, server.BaseUrl + "ccp/");
            var done = new TaskCompletionSource<IEvmevoRepositoryError>();
            // Success sets an exception, so a join that goes through fails the test.
            UserManager.Instance.AnonymousLogin("1234567890", "Guest", ok => done.SetException(new Exception("joined")), err => done.SetResult(err));

            var body = server.Next("POST", "/ccp/anonymous_sessions").Body;
            Assert.Contains("\"passcode\":\"1234567890\"", body);
            Assert.Contains("\"full_name\":\"Guest\"", body);
            Assert.Contains("\"device_platform\":\"windows\"", body);
            Assert.True(done.Task.Wait(5000));
            Assert.Equal(code, done.Task.Result.Code);
            // A refused join leaves the user not anonymous.
            Assert.False(UserManager.Instance.IsAnonymous);
        }

        // Sign-out success goes on to close windows (WPF); the refused delete is what runs here.
        [Fact]
        public void SignOutSendsDeleteAndKeepsSessionWhenRefused()
        {
            // The session is set first so the test can check it survives the refusal.
            UserManager.Instance.IdentitySession = new IdentitySession { SessionId = "sess-2" };
            server.Answer("DELETE", "/sessions", 500, "{}");
            var done = new TaskCompletionSource<IEvmevoRepositoryError>();
            // The false argument is sent as all=false in the query.
            UserManager.Instance.Logout(false, () => done.SetException(new Exception("signed out")), err => done.SetResult(err));

            Assert.Contains("all=false", server.Next("DELETE", "/sessions").Query);
            Assert.True(done.Task.Wait(5000));
            Assert.Equal(500, done.Task.Result.Code);
            // A 500 reply leaves the session in place.
            Assert.Equal("sess-2", UserManager.Instance.IdentitySession.SessionId);
        }

        [Fact]
        public void CreateAccountPostsSignUp()
        {
            server.Answer("POST", "/signups", 201, "{}");
            var done = new TaskCompletionSource<SignUp>();
            // The body carries each field under a lower-case name.
            EvmevoRepository<SignUp>.Instance.Create(new SignUp { Email = "ann@example.com", FirstName = "Ann", LastName = "Lee", Terms = "1", Password = "Secret#1" },
                ok => done.SetResult(ok), err => done.SetException(new Exception(err.Message)));

            var body = server.Next("POST", "/signups").Body;
            Assert.Contains("\"email\":\"ann@example.com\"", body);
            Assert.Contains("\"terms\":\"1\"", body);
            Assert.Contains("\"password\":\"Secret#1\"", body);
            Assert.True(done.Task.Wait(5000));
        }

        [Fact] // resending the verification posts to the address's verification messages
        public void VerificationMailIsResentForTheAddress()
        {
            server.Answer("POST", "/emails/e-7/verification_messages", 201, "{}");
            var done = new TaskCompletionSource<EmailPrivateVerfication>();
            // EmailId fills the path segment between emails/ and verification_messages.
            EvmevoRepository<EmailPrivateVerfication>.Instance.Create(new EmailPrivateVerfication { EmailId = "e-7" },
                ok => done.SetResult(ok), err => done.SetException(new Exception(err.Message)));

            server.Next("POST", "/emails/e-7/verification_messages");
            Assert.True(done.Task.Wait(5000));
        }
    }
}
