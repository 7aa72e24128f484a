/*
 * Adapts a managed device-event callback into a Cdecl delegate that native code can call.
 */
using System;
using System.Runtime.InteropServices;

using RenveDex.Managers;

namespace RenveDex.AudioSingleton
{
    public sealed class DeviceEvent
    {
        public delegate audio_client_status_t Callback(audio_client_event_t device_event, AudioDevice device);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate audio_client_status_t audio_client_event_callback_t(IntPtr peer,
                                                           audio_client_event_t type, IntPtr device_self,
                                                           IntPtr user_data);

        /// <summary>
        /// Returns null for a null callback. On each native call the wrapper wraps device_self in a
        /// new AudioDevice, ignores peer and user_data, and returns the callback's status to native
        /// code.
        /// </summary>
        internal static audio_client_event_callback_t GetNativeDeviceEventCallback(Callback cb)
        {
            if(cb != null)
            {
                return (peer, type, device_self, user_data) =>
                {
                    var device = new AudioDevice(device_self);
                    return cb(type, device);
                };
            }
            return null;
        }
    }
}
