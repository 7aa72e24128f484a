/*
 * Tests for a desktop client's shell helpers: log bundling and masking, crash text, the
 * start-at-login registry entry, and the upgrade check against a local HTTP server. Each test gets
 * a new class instance, so the constructor resets the shared LocalServer and empties the log
 * folder before every test. The two static fields carry upgrade-test state across instances and
 * across both theory cases.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading.Tasks;
using RenveDex.Helpers;
using RenveDex.Managers;
using Microsoft.Win32;
using Xunit;

namespace RenveDex.Tests
{
    public class ShellTests
    {
        /// <summary>
        /// Defined at most once per process (see the ?? at its assignment) and kept in a static
        /// field, so a second theory case reuses it.
        /// </summary>
        private static AssemblyBuilder installed;
        /// <summary>
        /// The upgrade manager is a singleton whose first access makes its own feature query, so
        /// that request is handled only on the first run.
        /// </summary>
        private static bool upgradeManagerStarted;
        private readonly LocalServer server = LocalServer.Instance;
        private readonly string logs = LogHelper.GetLogFolder();

        public ShellTests()
        {
            server.Reset();
            server.PointEndpoints();
            if (Directory.Exists(logs))
                Directory.Delete(logs, true);
            Directory.CreateDirectory(logs);
        }

        /// <summary>
        /// The back-dated write time sets each file's age. For example, 10 minutes ago sorts before
        /// 1 minute ago.
        /// </summary>
        private void WriteLog(string name, string text, int minutesAgo)
        {
            var path = Path.Combine(logs, name);
            File.WriteAllText(path, text);
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(-minutesAgo));
        }

        /// <summary>
        /// Bundles come back compressed, so they are decompressed and then decoded as UTF-8 before
        /// any assertion.
        /// </summary>
        private static string Unpack(byte[] bundle) => Encoding.UTF8.GetString(CompressionHelper.Decompress(bundle));

        [Fact]
        public async Task DiagnosticLogsAreBundledOldestFirst()
        {
            WriteLog("a.log", "older entries\n", 10);
            WriteLog("b.log", "newer entries\n", 1);
            // notes.txt is the newest file but has no .log extension, so it must stay out of the
            // bundle.
            WriteLog("notes.txt", "not a log\n", 0);

            var text = Unpack(await LogHelper.CollectClientLogsAsync());

            Assert.StartsWith("older entries\nnewer entries\n", text);
            Assert.DoesNotContain("not a log", text);
        }

        [Fact]
        public void DiagnosticLogsKeepTheNewestTailWithinTheCap()
        {
            WriteLog("a.log", "skipped older file", 10);
            WriteLog("b.log", new string('x', 600) + "END", 1);
            // The cap is set to the hardware-info length plus 100, which leaves 100 characters for
            // logs. b.log is 603 characters, so only its last 100 fit: 97 x's followed by END. The
            // older a.log gets no room at all.
            int hardware = LogHelper.GetHardWareInfo().Length;
            // The configured cap is saved here and restored in finally, so later tests see the
            // shipped value.
            var shipped = Properties.Settings.Default["MaxLogSize"];
            Properties.Settings.Default["MaxLogSize"] = hardware + 100;
            try
            {
                var text = Unpack(LogHelper.CollectClientLog());

                Assert.Equal(new string('x', 97) + "END", text.Substring(0, 100));
                Assert.DoesNotContain("skipped", text);
            }
            finally { Properties.Settings.Default["MaxLogSize"] = shipped; }
        }

        [Fact]
        public void InstallLogsAreBundledWithTheUserNameMasked()
        {
            Type[] types;
            try { types = typeof(LogHelper).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; } // the WPF-bound types cannot load under Mono
            // Single throws unless exactly one loadable type ends in TraceListener, and that one
            // is instantiated. The test then expects the PluginHelper.log in the working directory
            // to be collected with the user name replaced by ***.
            Activator.CreateInstance(types.Single(t => t != null && t.Name.EndsWith("TraceListener")));
            var plugin = Path.Combine(Directory.GetCurrentDirectory(), "PluginHelper.log");
            File.WriteAllText(plugin, "installed for " + Environment.UserName + "\n");
            try
            {
                var text = Unpack(LogHelper.CollectClientLog());

                Assert.Contains("installed for ***", text);
                Assert.DoesNotContain(Environment.UserName, text);
            }
            finally { File.Delete(plugin); }
        }

        [Fact]
        public void CrashTextPutsTheRootCauseFirst()
        {
            Exception crash;
            try
            {
                try { throw new ArgumentException("root"); }
                catch (Exception inner) { throw new InvalidOperationException("outer", inner); }
            }
            catch (Exception ex) { crash = ex; }

            var text = HockeyAppHelper.StackTraceToString(crash);

            Assert.StartsWith("Caused by System.ArgumentException: root", text);
            // IndexOf returns -1 when the outer message is missing, so this check also fails if
            // the outer exception is absent.
            Assert.True(text.IndexOf("System.InvalidOperationException: outer") > text.IndexOf("root"));
        }

        [Fact]
        public void StartAtLoginWritesTheRunEntry()
        {
            // CreateSubKey opens the per-user Run key, or creates it if it does not exist.
            using (var run = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
            {
                // The value name is the name of the folder that holds the assembly.
                var app = Path.GetFileName(Path.GetDirectoryName(typeof(LogHelper).Assembly.Location));
                // Passing false means no exception is thrown if the value is absent.
                run.DeleteValue(app, false);

                StartAtLoginHelper.UpdateStartAtLogin(true);
                Assert.Equal(typeof(LogHelper).Assembly.Location, run.GetValue(app));
                Assert.True(StartAtLoginHelper.GetStartAtLogin());

                // Disabling is expected to leave an empty string rather than delete the value. The
                // first-time setup must then leave that existing choice alone.
                StartAtLoginHelper.UpdateStartAtLogin(false);
                StartAtLoginHelper.SetStartAtLoginForFirstTime();
                Assert.Equal("", run.GetValue(app));
                Assert.False(StartAtLoginHelper.GetStartAtLogin());

                // With the value removed, the first-time setup is expected to enable start at
                // login.
                run.DeleteValue(app);
                StartAtLoginHelper.SetStartAtLoginForFirstTime();
                Assert.True(StartAtLoginHelper.GetStartAtLogin());
                run.DeleteValue(app);
            }
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void UpgradeIsRequiredForANewerAppcastVersionOnlyWithAutoUpgrade(bool autoUpgrade, bool required)
        {
            // Points the appcast URL setting at the local server.
            Properties.Settings.Default.Properties["SparkleUrl"].DefaultValue = server.BaseUrl + "appcast.xml";
            server.Answer("GET", "/features", 404, "{}");
            if (!upgradeManagerStarted)
            {
                upgradeManagerStarted = true;
                Assert.NotNull(EvmevoUpgradeManager.Instance);
                server.Next("GET", "/features"); // the manager's own first feature query fails before the check
            }
            installed = installed ?? AppDomain.CurrentDomain.DefineDynamicAssembly( // the version the updater compares against
                new AssemblyName(ConfigManager.GetEnvironment().ToString()) { Version = new Version(2, 0, 0, 0) }, AssemblyBuilderAccess.Run);
            // The parameter toggles the DesktopAutoUpgrade feature in the features response.
            server.Answer("GET", "/features", 200, "{\"Features\":[{\"Name\":\"DesktopAutoUpgrade\",\"Enabled\":" + (autoUpgrade ? "true" : "false") + "}]}");
            server.Answer("GET", "/appcast.xml", 200, "<rss xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel><item>" +
                "<enclosure url=\"" + server.BaseUrl + "setup.exe\" sparkle:version=\"2.1.0.0\"/></item></channel></rss>");
            // TrySetResult ignores any callback after the first, and Wait(10000) fails the test if
            // no callback arrives within 10 seconds.
            var done = new TaskCompletionSource<bool>();

            EvmevoUpgradeManager.Instance.CheckIsUpdateRequiredAsync(r => done.TrySetResult(r));

            Assert.True(done.Task.Wait(10000));
            Assert.Equal(required, done.Task.Result);
            // The appcast request is handled only in the auto-upgrade case.
            if (autoUpgrade)
                server.Next("GET", "/appcast.xml");
        }
    }
}
