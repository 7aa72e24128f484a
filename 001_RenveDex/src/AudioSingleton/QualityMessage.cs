/*
 * Converts native arrays of per-stream signal-strength records into a managed list for a callback
 * supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using RenveDex.Managers;
using RenveDex.Helpers;

namespace RenveDex.AudioSingleton
{
    public sealed class QualityMessage
    {
        public delegate void Callback(IList<quality_message_t> messages);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int quality_callback_t(IntPtr qualities, int count, IntPtr userData);

        /// <summary>
        /// profile_id is a fixed 64-character inline buffer, so the record size stays constant when
        /// arrays of records are read.
        /// </summary>
        public struct quality_message_t
        {
            public UInt32 stream_id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string profile_id;
            public Int32 signal_strength;
        }

        /// <summary>
        /// Returns null when no callback is given. Otherwise the wrapper reads count records
        /// starting at qualities and returns 0 to native code.
        /// </summary>
        internal static quality_callback_t GetNativeQualityMessageCallback(Callback cb)
        {
            if(cb != null)
            {
                return (qualities, count, userData) =>
                {
                    cb(Helper.nativeArrayToList<quality_message_t>(qualities, count));
                    return 0;
                };
            }

            return null;
        }
    }
}
