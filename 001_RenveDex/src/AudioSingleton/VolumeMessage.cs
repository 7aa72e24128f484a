/*
 * Converts native arrays of per-stream volume records into a managed list for a callback supplied
 * by the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using RenveDex.Managers;
using RenveDex.Helpers;

namespace RenveDex.AudioSingleton
{
    public sealed class VolumeMessage
    {
        public delegate void Callback(IList<volume_message_t> messages);

        public struct volume_message_t
        {
            public UInt32 stream_id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string profile_id;

            public Int32 volume;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void volume_state_callback_t(IntPtr volumes, int count, IntPtr userData);

        /// <summary>
        /// Returns null when no callback is given. Otherwise the wrapper reads count records
        /// starting at volumes through Helper.nativeArrayToList. Unlike the quality and metrics
        /// wrappers, it returns nothing to native code.
        /// </summary>
        internal static volume_state_callback_t GetNativeVolumeMessageCallback(Callback cb)
        {
            if(cb != null)
            {
                return (volumes, count, userData) =>
                {
                    cb(Helper.nativeArrayToList<volume_message_t>(volumes, count));
                };
            }

            return null;
        }
    }
}
