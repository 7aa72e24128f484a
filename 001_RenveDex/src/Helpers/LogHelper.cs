/*
 * Gathers the client's diagnostic logs. The .log files in a logs folder beside the executing
 * assembly are pruned by age, listed newest first, and used to find the active log or its last
 * lines. CollectClientLog reads the tails of the newest log files within the configured size limit
 * and adds hardware information and the setup and helper logs, each sanitized line by line. It
 * compresses the result into one byte array, or returns null on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using RenveDex.Managers;
using Microsoft.VisualBasic.Logging;

namespace RenveDex.Helpers
{
    public static class LogHelper
    {
        /// <summary>
        /// The folder comes from the assembly's location, so it does not depend on the working
        /// directory; the setup and helper logs below are looked up in the working directory
        /// instead.
        /// </summary>
        public static string GetLogFolder()
        {
            string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(folderPath, "logs");
        }

        public static void RemoveOutOfDateLogs()
        {
            var timeUtcNow = DateTime.UtcNow;

            var dirInfo = new DirectoryInfo(LogHelper.GetLogFolder());
            // A file's age is measured from its UTC creation time and must exceed 14 days: a file
            // created 15 days ago is deleted, and one created exactly 14 days ago is kept. A
            // failed delete is logged, and the loop goes on to the next file.
            foreach (var info in dirInfo.EnumerateFiles("*.log", SearchOption.TopDirectoryOnly).Where(info => timeUtcNow - info.CreationTimeUtc > TimeSpan.FromDays(14)))
            {
                try
                {
                    info.Delete();
                }
                catch (Exception ex)
                {
                    LogManager.Instance.LogError("Failed to delete log file. " + ex.Message);
                }
            }
        }

        public static IEnumerable<FileInfo> GetLatestLogFiles(int number)
        {
            var dirInfo = new DirectoryInfo(GetLogFolder());
            IEnumerable<FileInfo> files = dirInfo.EnumerateFiles("*.log", SearchOption.TopDirectoryOnly);
            // Files are ordered newest first by local last-write time. The result is lazy, so each
            // enumeration lists the folder again; if fewer than number files exist, fewer are
            // returned.
            return files.OrderByDescending(x => x.LastWriteTime).Take<FileInfo>(number);
        }

        public static string GetCurrentLogFile()
        {
            FileLogTraceListener fileLogTraceListener = null;

            // If several file listeners are registered, the last one in the list wins.
            foreach (var listener in LogManager.Instance.GetListeners())
            {
                if (listener is FileLogTraceListener)
                {
                    fileLogTraceListener = listener as FileLogTraceListener;
                }
            }

            if (fileLogTraceListener != null && !string.IsNullOrEmpty(fileLogTraceListener.FullLogFileName))
            {
                return fileLogTraceListener.FullLogFileName;
            }

            // This fallback runs when no file listener has a file name: it picks the newest .log
            // file, or an empty string if there is none.
            var latestLogFile = string.Empty;
            var latestFiles = GetLatestLogFiles(1);
            if (latestFiles.Count() == 1)
            {
                latestLogFile = latestFiles.First().FullName;
            }
            return latestLogFile;
        }

        public static byte[] GetHardWareInfo()
        {
            // Values are visited in the order Enum.GetValues returns them, and their strings are
            // joined with no separator before UTF-8 encoding.
            Array values = Enum.GetValues(typeof(HardwareKeyEnum));
            var buffer = string.Empty;
            foreach (HardwareKeyEnum enumVal in values)
                buffer = buffer + SystemHelper.Instance.GetHardwareInformation(enumVal);

            return Encoding.UTF8.GetBytes(buffer);
        }

        public static Task<byte[]> CollectClientLogsAsync()
        {
            return Task.Run(() =>
            {
                return CollectClientLog();
            });
        }

        public static byte[] CollectClientLog()
        {
            var ms = new MemoryStream();

            try
            {
                // maxSize bounds only the log tails plus the hardware info; the install logs
                // appended later are not counted against it.
                var maxSize = ConfigManager.AppSettings.MaxLogSize;

                LogManager.Instance.LogInfo("Start getting hardware information...");
                var appInfo = GetHardWareInfo();

                var latestLogFiles = GetLatestLogFiles(10);
                if (latestLogFiles.Count() > 0)
                {
                    foreach (var fileInfo in latestLogFiles)
                    {
                        byte[] buffer;
                        int readSize;
                        int fileLength;
                        using (var logFile = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            fileLength = (int)logFile.Length;
                            LogManager.Instance.LogInfo(string.Format("Start reading log file; stream length: {0}", fileLength));
                            // When the stream, the hardware info and this file together would
                            // exceed maxSize, only the remaining budget is read. Example: maxSize
                            // 1000, hardware info 100, stream 600 and a 500-byte file give 1200 >
                            // 1000, so readSize is 300.
                            readSize = ms.Length + appInfo.Length + fileLength > maxSize
                                ? maxSize - appInfo.Length - (int)ms.Length
                                : fileLength;
                            buffer = new byte[readSize];
                            // Starting at fileLength - readSize keeps the end of the file, which
                            // holds the newest entries; in the example, reading starts at byte
                            // 200.
                            logFile.Position = fileLength - readSize;
                            logFile.Read(buffer, 0, readSize);
                        }
                        // PrependToStream returns the stream to use next, so ms is reassigned
                        // rather than written to directly.
                        ms = StreamHelper.PrependToStream(ms, buffer);
                        // A truncated file means the budget is used up, so older files are not
                        // read.
                        if (readSize < fileLength)
                        {
                            break;
                        }
                    }
                }

                LogManager.Instance.LogInfo(string.Format("Writing hardware info contents to stream {0} bytes", appInfo.Length));
                ms.Write(appInfo, 0, appInfo.Length);

                GetAllInstallLogs(ms);

                LogManager.Instance.LogInfo(string.Format("Pre-compressed file content is {0} bytes", ms.Length));

                // Any exception during collection is logged and leads to the null return below;
                // the finally block disposes the current stream either way.
                byte[] res = CompressionHelper.Compress(ms.ToArray());
                ms.Dispose();
                LogManager.Instance.LogInfo(string.Format("Total compressed contents {0} bytes", res.Length));
                return res;
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError(
                    string.Format("Exception collecting client log files.  Exception: {0}.", ex.Message));
            }
            finally
            {
                ms.Dispose();
            }

            return null;
        }

        /// <summary>
        /// Appends the newest setup log, then PluginHelper.log, then InstallHelper.log, skipping
        /// any that is missing or empty. An exception stops the remaining ones, but bytes already
        /// written stay in target.
        /// </summary>
        private static void GetAllInstallLogs(MemoryStream target)
        {
            try
            {
                var installLogContents = GetEvmevoInstallLog();
                if (installLogContents != null && installLogContents.Length > 0)
                {
                    target.Write(installLogContents, 0, installLogContents.Length);
                }

                var pluginLogContents = GetPluginHelperLog();
                if (pluginLogContents != null && pluginLogContents.Length > 0)
                {
                    target.Write(pluginLogContents, 0, pluginLogContents.Length);
                }

                var helperLogContents = GetInstallHelperLog();
                if (helperLogContents != null && helperLogContents.Length > 0)
                {
                    target.Write(helperLogContents, 0, helperLogContents.Length);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError(string.Format("Exception while getting all install logs: {0}.", ex.Message));                
            }
        }

        private static byte[] GetPluginHelperLog()
        {
            byte[] pluginHelperLogContents = null;
            var pluginHelperLog = @"PluginHelper.log";
            // The file is looked up in the current working directory, which can differ from the
            // assembly folder used for the .log files.
            string pluginHelperLogPath = Path.Combine(Directory.GetCurrentDirectory(), pluginHelperLog);
            if (File.Exists(pluginHelperLogPath))
            {
                FileInfo pluginHelperLogInfo = new FileInfo(pluginHelperLogPath);
                LogManager.Instance.LogInfo("Start reading log file: " + pluginHelperLog);
                pluginHelperLogContents = SanitizeFile(pluginHelperLogPath);                
            }

            return pluginHelperLogContents;
        }

        private static byte[] GetInstallHelperLog()
        {
            byte[] helperLogContents = null;
            var helperLog = @"InstallHelper.log";
            string helperLogPath = Path.Combine(Directory.GetCurrentDirectory(), helperLog);
            if (File.Exists(helperLogPath))
            {
                FileInfo helperLogInfo = new FileInfo(helperLogPath);
                LogManager.Instance.LogInfo("Start reading log file: " + helperLog);
                helperLogContents = SanitizeFile(helperLogPath);
            }

            return helperLogContents;
        }

        /// <summary>
        /// Lines are rejoined with AppendLine, so line endings become Environment.NewLine, and
        /// ASCII encoding turns any non-ASCII character into a question mark.
        /// </summary>
        private static byte[] SanitizeFile(string filePath)
        {
            using (var sr = new StreamReader(filePath))
            {
                var sanitizedTxt = new StringBuilder();
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    line = ChimeTraceListener.Sanitize(line);
                    sanitizedTxt.AppendLine(line);
                }

                return Encoding.ASCII.GetBytes(sanitizedTxt.ToString());
            }
        }

        private static byte[] GetEvmevoInstallLog()
        {
            byte[] evmevoLogContents = null;

            var tempPath = Path.GetTempPath();
            var tempDir = new DirectoryInfo(tempPath);
            // Picks the most recently written file matching Setup*.txt in the user's temp folder,
            // or null if none exists.
            var evmevoInstallLog = tempDir.GetFiles("Setup*.txt")
                .OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
            if (evmevoInstallLog != null)
            {
                LogManager.Instance.LogInfo("Start reading log file: install log");
                evmevoLogContents = SanitizeFile(evmevoInstallLog.FullName);
            }
            return evmevoLogContents;
        }

        /// <summary>
        /// Get client's local last few log lines for the diagnoser module.
        /// </summary>
        public static string[] GetLastFewLines(int lineCount = 50)
        {
            string logPath = GetCurrentLogFile();
            var rst = new List<string>();
            if (!string.IsNullOrEmpty(logPath))
            {
                var file = new FileInfo(logPath);
                // FileShare.ReadWrite lets the file open while the logger still writes to it; the
                // whole file is read into memory before the tail is taken.
                using (var fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sr = new StreamReader(fileStream))
                {
                    while (!sr.EndOfStream)
                    {
                        var logline = sr.ReadLine();
                        rst.Add(logline);
                    }
                }
            }
            if (rst.Count > 0)
                return rst.Skip(rst.Count - lineCount).ToArray();
            else
                return new string[1] { "empty" };
        }

        /// <summary>
        /// Frames text between two lines of dashes as long as the text, joined with CRLF: "abc"
        /// becomes "---\r\nabc\r\n---".
        /// </summary>
        private static string GenerateFormatText(string text)
        {
            var length = text.Length;
            var magicQuotes = string.Empty;
            for (var i = 0; i < length; i++)
            {
                magicQuotes += "-";
            }

            return magicQuotes + "\r\n" + text + "\r\n" + magicQuotes;
        }
    }
}
