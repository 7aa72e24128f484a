using System.Linq;
using System.Net;
using RenveDex.Helpers;
using RenveDex.Models;
using Xunit;

namespace RenveDex.Tests
{
    public class MessageTests
    {
        public MessageTests()
        {
            LocalServer.Instance.Reset();
        }

        [Theory]
        [InlineData(2, "Ann & Bob", "")]
        [InlineData(3, "Ann, Bob, Cat", "")]
        [InlineData(5, "Ann, Bob, Cat", " + 2")]
        public void GroupConversationIsNamedAfterItsReceivers(int count, string expectedName, string expectedInfo)
        {
            var names = new[] { "Bob", "Ann", "Cat", "Dan", "Eve" };
            var conversation = new TextConversation
            {
                Profiles = names.Take(count).Select((n, i) => new Profile { Id = "p" + i, FullName = n }).ToList()
            };
            string name = null, info = null;

            MessageNameHelper.GetGroupMessageName(conversation, ref name, ref info);

            Assert.Equal(expectedName, name);
            Assert.Equal(expectedInfo, info);
        }

        [Theory]
        [InlineData("wss://push.example/socket", false, ProxyHelper.Scheme.PROXY_SCHEME_HTTP, "proxy.test")]
        [InlineData("ws://push.example/socket", true, ProxyHelper.Scheme.PROXY_SCHEME_DIRECT, null)]
        [InlineData("https://api.example/", true, ProxyHelper.Scheme.PROXY_SCHEME_HTTP, "proxy.test")]
        public void ProxyInfoFollowsTheSystemProxy(string url, bool bypassed, ProxyHelper.Scheme scheme, string server)
        {
            var saved = WebRequest.DefaultWebProxy;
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
    }
}
