using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace RenveDex.Managers
{
    /// <summary>
    /// LogManager is a light-weight wrapper around TraceSource.
    /// 
    /// As part of this wrapper we're also adding Thread ID to all
    /// log messages written. Please note that the thread ID written
    /// is the .NET thread ID which should not be relied upon for
    /// higher level analysis (i.e. naming thread that do X).
    /// </summary>
    public class LogManager : ILogManager
    {

        #region Singleton access methods
        public static ILogManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new LogManager();
                        }
                    }
                }

                return instance;
            }
        }

        private LogManager() { }

        public static void SetMock(ILogManager mock)
        {
            instance = mock;
        }

        public static void ResetMock()
        {
            instance = null;
        }
        #endregion

        #region ILogManager Methods
        /// <summary>
        /// When inDebugOnly is true the message is dropped in every build, not just release.
        /// </summary>
        public void LogInfo(string message, bool inDebugOnly = false)
        {
            if (!inDebugOnly)
            {
                ts.TraceEvent(TraceEventType.Information, 0, ConstructMessage(message));
            }
        }

        public void LogInfo(object arg0, object arg1, bool inDebugOnly = false)
        {
            LogInfo(arg0 + "" + arg1, inDebugOnly);
        }

        public void LogInfo(object arg0, object arg1, object arg2, bool inDebugOnly = false)
        {
            LogInfo(arg0 + "" + arg1 + "" + arg2, inDebugOnly);
        }

        public void LogInfo(params object[] args)
        {
            // This params overload does not take inDebugOnly, so the message is always logged.
            LogInfo(String.Concat(args));
        }

        public void LogWarning(string message)
        {
            ts.TraceEvent(TraceEventType.Warning, 1, ConstructMessage(message));
        }

        public void LogWarning(object arg0, object arg1)
        {
            LogWarning(arg0 + "" + arg1);
        }

        public void LogWarning(object arg0, object arg1, object arg2)
        {
            LogWarning(arg0 + "" + arg1 + "" + arg2);
        }

        public void LogWarning(params object[] args)
        {
            LogWarning(String.Concat(args));
        }

        public void LogError(string message)
        {
            ts.TraceEvent(TraceEventType.Error, 2, ConstructMessage(message));
        }

        public void LogError(object arg0, object arg1)
        {
            LogError(arg0 + "" + arg1);
        }

        public void LogError(object arg0, object arg1, object arg2)
        {
            LogError(arg0 + "" + arg1 + "" + arg2);
        }

        public void LogError(params object[] args)
        {
            LogError(String.Concat(args));
        }

        /// <summary>
        /// Intentionally empty; conditions are not checked or logged.
        /// </summary>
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
        #endregion

        #region helper methods
        /// <summary>
        /// Constructs a log message with the following format:
        /// [Thread ID] LogTimeInUTC: Message
        /// </summary>
        /// <param name="message">Payload of the message</param>
        /// <returns>Message with Thread ID and Time</returns>
        private string ConstructMessage(string message)
        {
            // message must not be null, since TrimEnd is called on it. Trailing whitespace and
            // newlines are removed so each entry stays on one line.
            return String.Format(LOG_FORMAT, Thread.CurrentThread.ManagedThreadId, DateTime.UtcNow, message.TrimEnd());
        }

        #endregion

        #region declarations
        private static readonly TraceSource ts = new TraceSource("EvmevoSource");
        /// <summary>
        /// Example output: "[7] 03/14/2015 9:05:02.123456: text". The time is UTC with microsecond
        /// precision.
        /// </summary>
        private static readonly string LOG_FORMAT = "[{0}] {1:MM/dd/yyyy H:mm:ss.ffffff}: {2}";

        //Singleton logic
        private static object lockObject = new object();
        private static ILogManager instance;

        #endregion
    }
}
