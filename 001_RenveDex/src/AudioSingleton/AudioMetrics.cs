/*
 * Turns native audio metric reports into a managed list for a callback supplied by the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using RenveDex.Managers;
using RenveDex.Helpers;

namespace RenveDex.AudioSingleton
{
    public sealed class AudioMetrics
    {
        public delegate void Callback(IList<audio_metric_t> messages);

        /// <summary>
        /// A bool in a marshaled struct takes four bytes by default, so each entry is a float
        /// followed by a four-byte flag.
        /// </summary>
        public struct audio_metric_t
        {
            public float value;
            public bool show_in_ui;
        }

        public struct audio_metrics_message_t
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public audio_metric_t[] metrics;
            public int metric_count;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int audio_metrics_callback_t(IntPtr audio_metrics_message,
                                                            IntPtr user_data);

        /// <summary>
        /// Returns null when no callback is given. Otherwise the wrapper copies the message struct
        /// out of native memory, passes all nine inline entries to the callback, and returns 0 to
        /// native code.
        /// </summary>
        internal static audio_metrics_callback_t GetNativeAudioMetricCallback(Callback cb)
        {
            if (cb != null)
            {
                return (audio_metrics_message, user_data) =>
                {
                    var metrics = (audio_metrics_message_t)Marshal.PtrToStructure(audio_metrics_message, typeof(audio_metrics_message_t));
                    cb(new System.Collections.Generic.List<audio_metric_t>(metrics.metrics));
                    return 0;
                };
            }
            return null;
        }
    }
}
