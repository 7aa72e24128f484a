/*
 * Writes timestamped info, warning and error messages to one static trace source through a lazily
 * created singleton that tests can replace via SetMock and ResetMock. On first creation the
 * constructor points every file-log listener of that source at a logs folder under the roaming
 * application-data folder. It then logs any setup problem it found. Each log call flattens its
 * arguments with string.Concat and prefixes the thread id and UTC time. It then emits a trace
 * event with id 0, 1 or 2 for info, warning or error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using ILogManager = RenveDex.Managers.ILogManager;

namespace CalnoVel.Managers
{
    public class LogManager : ILogManager
    {
        static private ILogManager instance = null;
        static public ILogManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once an instance exists,
                // and the inner one stops two threads that both saw null from each creating a
                // LogManager.
                if (LogManager.instance == null)
                {
                    lock (lockObject)
                    {
                        if (LogManager.instance == null)
                        {
                            LogManager.instance = new LogManager();
                        }
                    }
                }
                return LogManager.instance;
            }
        }

        private static readonly TraceSource ts = new TraceSource("ChimePluginSource");
        private static readonly string LOG_FORMAT = "[{0}] {1:MM/dd/yyyy H:mm:ss.ffffff}: {2}";
        private LogManager()
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                if (ts.Listeners == null)
                {
                    builder.AppendLine("No trace listeners");
                }
                else
                {
                    // Tracks whether at least one file-log listener was redirected, so a
                    // configuration without one is reported.
                    bool listenerChanged = false;
                    foreach (var v in ts.Listeners)
                    {
                        var listener = v as Microsoft.VisualBasic.Logging.FileLogTraceListener;
                        if (listener != null)
                        {
                            // Keep the log file out of the weeds
                            listener.CustomLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Chime\\logs");
                            listenerChanged = true;
                        }
                    }
                    if (listenerChanged == false)
                    {
                        builder.AppendLine("No FileLogTraceListener");
                    }
                }
            }
            catch (Exception e)
            {
                builder.AppendLine(e.Message);
            }
            // Setup notes are written only when something was found, and only after redirection,
            // so any file listener already uses the new folder.
            if (builder.Length > 0)
            {
                LogInfo(builder.ToString(), false);
            }
        }

        public static void SetMock(ILogManager mock)
        {
            instance = mock;
        }

        public static void ResetMock()
        {
            // Clearing the field makes the next Instance access build a fresh LogManager.
            instance = null;
        }

        public void LogInfo(string message, bool inDebugOnly = false)
        {
            // Messages flagged debug-only are dropped here, and no build setting is consulted.
            if (inDebugOnly) return;
            ts.TraceEvent(TraceEventType.Information, 0, ConstructMessage(message));
        }

        public void LogInfo(object arg0, object arg1, bool inDebugOnly = false)
        {
            // string.Concat turns null arguments into empty text, so LogInfo("id=", null) logs
            // "id=".
            LogInfo(string.Concat(arg0, arg1), inDebugOnly);
        }

        public void LogInfo(object arg0, object arg1, object arg2, bool inDebugOnly = false)
        {
            LogInfo(string.Concat(arg0, arg1, arg2), inDebugOnly);
        }

        public void LogInfo(params object[] args)
        {
            LogInfo(string.Concat(args));
        }

        public void LogWarning(string message)
        {
            ts.TraceEvent(TraceEventType.Warning, 1, ConstructMessage(message));
        }

        public void LogWarning(object arg0, object arg1)
        {
            LogWarning(string.Concat(arg0, arg1));
        }

        public void LogWarning(object arg0, object arg1, object arg2)
        {
            LogWarning(string.Concat(arg0, arg1, arg2));
        }

        public void LogWarning(params object[] args)
        {
            LogWarning(string.Concat(args));
        }

        public void LogError(string message)
        {
            ts.TraceEvent(TraceEventType.Error, 2, ConstructMessage(message));
        }

        public void LogError(object arg0, object arg1)
        {
            LogError(string.Concat(arg0, arg1));
        }

        public void LogError(object arg0, object arg1, object arg2)
        {
            LogError(string.Concat(arg0, arg1, arg2));
        }

        public void LogError(params object[] args)
        {
            LogError(string.Concat(args));
        }

        public void Assert(bool condition)
        {
        }

        public void Flush()
        {
            ts.Flush();
        }

        public TraceListenerCollection GetListeners()
        {
            return ts.Listeners;
        }

        private string ConstructMessage(string message)
        {
            // Produces text shaped like "[12] MM/dd/yyyy H:mm:ss.ffffff: text": the managed thread
            // id, then UTC time in 24-hour form with six fractional-second digits, then the
            // message. Trailing whitespace and newlines are removed from the message, which strips
            // the final newline that AppendLine leaves in the constructor's notes.
            return string.Format(LOG_FORMAT,
                System.Threading.Thread.CurrentThread.ManagedThreadId,
                DateTime.UtcNow,
                message.TrimEnd());
        }

        private static object lockObject = new object();
    }
}
