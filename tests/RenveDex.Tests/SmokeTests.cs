using RenveDex.Helpers;
using RenveDex.Models;
using Xunit;

namespace RenveDex.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Loads()
        {
            var data = System.Text.Encoding.UTF8.GetBytes("hello");
            Assert.Equal(data, CompressionHelper.Decompress(CompressionHelper.Compress(data)));
            var p = new Profile { FullName = "A B" };
            Assert.Equal("A B", p.FullName);
            var s = RenveDex.Properties.Settings.Default.relay_url;
            var um = RenveDex.Managers.UserManager.Instance;
            Assert.NotNull(um);
        }
    }
}
