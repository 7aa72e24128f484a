/*
 * Unit tests for group-conversation naming, the keyed observable collection, proxy lookup and
 * proxy authentication of REST requests, each starting from a reset LocalServer singleton. The
 * proxy-auth test runs a hand-written HTTP proxy on a loopback TcpListener in a background thread
 * and passes its port to the AudioClient library's test_set_proxy. It then sends two GETs through
 * RestRequestManager and counts ProxyAuthErrorEvent deliveries. In finally it clears the native
 * proxy, drops the event registration and restores the saved proxy credentials.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using Xunit;

namespace RenveDex.Tests
{
    public class MessageTests
    {
        public MessageTests()
        {
            // xUnit builds a new instance for each test case, so this reset runs before every
            // test. Without it, state on the shared singleton would carry over.
            LocalServer.Instance.Reset();
        }

        /// <summary>
        /// Two receivers join with " &amp; ", three join with commas, and more than three show only
        /// three names, with the rest in info as " + N". For example, 5 receivers give 5 - 3 = 2,
        /// so info is " + 2".
        /// </summary>
        [Theory]
        [InlineData(2, "Ann & Bob", "")]
        [InlineData(3, "Ann, Bob, Cat", "")]
        [InlineData(5, "Ann, Bob, Cat", " + 2")]
        public void GroupConversationIsNamedAfterItsReceivers(int count, string expectedName, string expectedInfo)
        {
            // The names are not in alphabetical order, but each expected name is sorted, so the
            // helper is expected to sort receivers by name.
            var names = new[] { "Bob", "Ann", "Cat", "Dan", "Eve" };
            var conversation = new TextConversation
            {
                Profiles = names.Take(count).Select((n, i) => new Profile { Id = "p" + i, FullName = n }).ToList()
            };
            // Both outputs start null and go by ref. The asserts show the helper overwrites them,
            // giving info an empty string when all names fit.
            string name = null, info = null;

            MessageNameHelper.GetGroupMessageName(conversation, ref name, ref info);

            Assert.Equal(expectedName, name);
            Assert.Equal(expectedInfo, info);
        }

        [Fact] // a message replaced in the view by one with another id is no longer found by the old id
        public void ReplacedMessageIsNotFoundByItsOldId()
        {
            // The key selector is the identity, so each string is its own key.
            var messages = new KeyedObservableCollection<string, string>(id => id) { "m1", "m2" };

            // Setting by index replaces slot 0. The key index must drop the old key and add the
            // new one, not only change the list.
            messages[0] = "m3";

            Assert.False(messages.ContainsKey("m1"));
            Assert.Equal("m3", messages["m3"]);
            Assert.Equal("m2", messages["m2"]);
        }

        /// <summary>
        /// Only the second and third rows bypass push\.example. A bypassed URL yields DIRECT with
        /// no server and port 0. Every other URL, including a wss one, maps to the HTTP proxy at
        /// port 3128.
        /// </summary>
        [Theory]
        [InlineData("wss://push.example/socket", false, ProxyHelper.Scheme.PROXY_SCHEME_HTTP, "proxy.test")]
        [InlineData("ws://push.example/socket", true, ProxyHelper.Scheme.PROXY_SCHEME_DIRECT, null)]
        [InlineData("https://api.example/", true, ProxyHelper.Scheme.PROXY_SCHEME_HTTP, "proxy.test")]
        public void ProxyInfoFollowsTheSystemProxy(string url, bool bypassed, ProxyHelper.Scheme scheme, string server)
        {
            // DefaultWebProxy is process-wide, so it is saved here and restored in finally.
            var saved = WebRequest.DefaultWebProxy;
            // WebProxy bypass entries are regular expressions, hence the escaped dot.
            WebRequest.DefaultWebProxy = new WebProxy("http://proxy.test:3128", false, bypassed ? new[] { "push\\.example" } : new string[0]);
            try
            {
                var info = ProxyHelper.GetProxyInfo(url);

                Assert.Equal(scheme, info.scheme);
                Assert.Equal(server, info.server);
                Assert.Equal(server == null ? 0 : 3128, info.port);
            }
            finally { WebRequest.DefaultWebProxy = saved; }
        }

        /// <summary>
        /// Takes a host and port. The test clears the setting with an empty host and port 0.
        /// </summary>
        [DllImport("AudioClient")]
        private static extern void test_set_proxy(string server, ushort port);

        // A proxy on 127.0.0.1 (an HttpListener there refuses requests for another host, and loopback
        // addresses bypass a proxy) that refuses requests without credentials and records the ones it gets.
        [Fact]
        public void ProxyRefusalRaisesTheProxyAuthErrorAndSavedCredentialsReachTheNextRequest()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint after
            // Start.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            // Only requests that carried credentials are added, so Take below blocks until such a
            // request has been answered.
            var authorizations = new BlockingCollection<string>();
            new Thread(() =>
            {
                // Stopping the listener ends the accept with a SocketException.
                try
                {
                    // Serves one request per connection: each reply says Connection: close, and
                    // the client is disposed after it.
                    while (true)
                    {
                        using (var client = proxy.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            string line, auth = null;
                            // Reads header lines up to the blank line that ends the head.
                            // IsNullOrEmpty also stops at end of stream, where ReadLine returns
                            // null. No body is read.
                            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                            {
                                // Substring(20) skips the 20 characters of "Proxy-Authorization:"
                                // and keeps the value.
                                if (line.StartsWith("Proxy-Authorization:", StringComparison.OrdinalIgnoreCase)) auth = line.Substring(20).Trim();
                            }
                            // A request with no credentials gets 407 with a Basic challenge. Any
                            // credentials, right or wrong, get 200.
                            string head = auth == null ? "407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"" : "200 OK";
                            // Content-Length 2 matches the two-byte body {}.
                            byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 " + head + "\r\nContent-Type: application/json\r\nContent-Length: 2\r\nConnection: close\r\n\r\n{}");
                            stream.Write(answer, 0, answer.Length);
                            // The credentials are added only after the reply is written, so the
                            // asserting thread sees them only once the answer has gone out.
                            if (auth != null) authorizations.Add(auth);
                        }
                    }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
            test_set_proxy("127.0.0.1", (ushort)((IPEndPoint)proxy.LocalEndpoint).Port);
            string savedUser = ConfigManager.AppSettings.ProtectedProxyUserName, savedPassword = ConfigManager.AppSettings.ProxyPassword;
            int refusals = 0;
            // Counts with Interlocked because the event may be raised on another thread than the
            // test's.
            Action<ProxyAuthErrorEvent> handler = e => Interlocked.Increment(ref refusals);
            EventManager.Instance.Register(this, handler);
            // Runs one GET and waits up to 5 seconds for either callback. Success maps to 200, and
            // failure maps to the status code passed to the error callback.
            Func<int> get = () =>
            {
                var done = new TaskCompletionSource<int>();
                RestRequestManager.Instance.Execute(new Uri("http://api.test/"), "/profiles", RestRequestManager.METHOD_GET, null, null, null,
                    content => done.TrySetResult(200), (code, content) => done.TrySetResult(code));
                Assert.True(done.Task.Wait(5000));
                return done.Task.Result;
            };
            try
            {
                // The first request has no credentials, so the proxy answers 407 and exactly one
                // ProxyAuthErrorEvent is expected.
                Assert.Equal(407, get());
                Assert.Equal(1, refusals);

                // Credentials stored through ProtectedStorageHelper are expected to be used by the
                // very next request.
                ProtectedStorageHelper.ProxyUserName = "ann";
                ProtectedStorageHelper.ProxyPassword = "secret";

                Assert.Equal(200, get());
                // The expected header is "Basic " plus the base64 of user:password. Take blocks
                // until the proxy thread has recorded it.
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("ann:secret")), authorizations.Take());
                // The count stays at one because the second request is not refused.
                Assert.Equal(1, refusals);
                GC.KeepAlive(handler);
            }
            finally
            {
                // Unregisters first so later requests cannot reach this handler. Stopping the
                // listener afterwards also ends the accept thread through its SocketException.
                EventManager.Instance.UnregisterAll(this);
                test_set_proxy(string.Empty, 0);
                proxy.Stop();
                ConfigManager.AppSettings.ProtectedProxyUserName = savedUser;
                ConfigManager.AppSettings.ProxyPassword = savedPassword;
                // Save persists the restored credentials so later tests see the values from before
                // this test.
                ConfigManager.AppSettings.Save();
            }
        }
    }
}
