/*
 * Routes native AudioClient log lines into LogManager and tags each line with the current Win32
 * thread id.
 */
using System;
using System.Runtime.InteropServices;

using RenveDex.Managers;
using RenveDex.Helpers;

namespace RenveDex.AudioSingleton
{
    public sealed class Logger
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void log_callback_t(loglevel_t level, string msg, IntPtr ctx);

        /// <summary>
        /// Six native levels fold into three: trace, debug and info log as info, warning logs as
        /// warning, and error and fatal log as error. Any other level value is dropped.
        /// </summary>
        private static void Callback(loglevel_t level, string msg, IntPtr ctx)
        {
            var adjustedStr = $"AudioClient ({NativeHelper.GetCurrentWin32ThreadId()})::{msg}";
            switch (level)
            {
                case loglevel_t.LOGGER_TRACE:
                case loglevel_t.LOGGER_DEBUG:
                case loglevel_t.LOGGER_INFO:
                    LogManager.Instance.LogInfo(adjustedStr);
                    break;

                case loglevel_t.LOGGER_WARNING:
                    LogManager.Instance.LogWarning(adjustedStr);
                    break;

                case loglevel_t.LOGGER_ERROR:
                case loglevel_t.LOGGER_FATAL:
                    LogManager.Instance.LogError(adjustedStr);
                    break;
            }
        }

        /// <summary>
        /// Each call creates a new delegate from the method group, so the caller must keep the
        /// returned instance alive while native code holds its pointer.
        /// </summary>
        internal static log_callback_t GetNativeLogCallback()
        {
            return Callback;
        }
    }
}
