/*
 * Wraps one audio device reported by the native library as an immutable managed object holding its
 * name, id and flag bits. Native devices are read through xal_device_t, a table of function
 * pointers that are each called with the device pointer itself. GetAudioDevicesFromNativeList
 * turns a native list of device pointers into an array. The direction, default and built-in
 * properties each test one bit of the flags.
 */
using System;
using System.Runtime.InteropServices;

using RenveDex.Managers;

namespace RenveDex.AudioSingleton
{
    public sealed class AudioDevice : IEquatable<AudioDevice>
    {
        private int flags = 0;
        private string name = null;
        private string id = null;

        internal AudioDevice(string name, string id, int flags)
        {
            this.name = name;
            this.id = id;
            this.flags = flags;
            LogManager.Instance.LogInfo($"Audio device Name:{name} has flags {flags}.");
        }

        /// <summary>
        /// Reads the function table stored at device_self and calls Name, Id and Flags on that same
        /// pointer. The returned ANSI strings are copied into managed strings.
        /// </summary>
        internal AudioDevice(IntPtr device_self)
        {
            var device = (xal_device_t)Marshal.PtrToStructure(device_self, typeof(xal_device_t));
            var name_ptr = device.Name(device_self);
            this.name = Marshal.PtrToStringAnsi(name_ptr);
            var id_ptr = device.Id(device_self);
            this.id = Marshal.PtrToStringAnsi(id_ptr);
            this.flags = device.Flags(device_self);
            LogManager.Instance.LogInfo($"Audio device Name:{name} has flags {flags}.");
        }

        public xal_flag_t Flags
        {
            get { return (xal_flag_t)this.flags; }
        }

        public string Name
        {
            get { return this.name; }
        }

        public string Id
        {
            get { return this.id; }
        }

        public bool IsInputDevice
        {
            get { return (Flags & xal_flag_t.XAL_DEVICE_DIRECTION_IN) != 0; }
        }

        public bool IsOutputDevice
        {
            get { return (Flags & xal_flag_t.XAL_DEVICE_DIRECTION_OUT) != 0; }
        }

        public bool IsSystemDefaultDevice
        {
            get { return (Flags & xal_flag_t.XAL_DEVICE_SYSTEM_DEFAULT) != 0; }
        }
        public bool IsBuiltInDevice
        {
            get { return (Flags & xal_flag_t.XAL_DEVICE_BUILT_IN) != 0; }
        }

        /// <summary>
        /// Name is not compared, so two devices with the same id and flags are equal even if their
        /// names differ.
        /// </summary>
        public bool Equals(AudioDevice other)
        {
            return other != null
                && Id == other.Id && Flags == other.Flags;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AudioDevice);
        }

        /// <summary>
        /// The list struct holds a pointer to an array of device pointers, plus a count. Example: a
        /// count of 2 in a 64-bit process reads slots at offsets 0 and 8 and builds two devices. A
        /// count of 0 or less yields an empty array.
        /// </summary>
        internal static AudioDevice[] GetAudioDevicesFromNativeList(IntPtr devices)
        {
            var set = new System.Collections.Generic.List<AudioDevice>();
            var device_list = (xal_device_list_t)Marshal.PtrToStructure(devices, typeof(xal_device_list_t));
            var device_iter = device_list.devices;
            for (int i = 0; i < device_list.count; ++i)
            {
                var device_self = (IntPtr)Marshal.PtrToStructure(device_iter, typeof(IntPtr));
                set.Add(new AudioDevice(device_self));
                device_iter = IntPtr.Add(device_iter, Marshal.SizeOf(typeof(IntPtr)));
            }
            return set.ToArray();
        }

        /// <summary>
        /// Field order must match the native table (destroy, flags, id, name), and each entry is
        /// marshaled into a Cdecl delegate.
        /// </summary>
        internal struct xal_device_t
        {
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public DeviceDestroy Destroy;
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public DeviceFlags Flags;
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public DeviceId Id;
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public DeviceName Name;
        }

        internal struct xal_device_list_t
        {
            public IntPtr devices;
            public int count;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeviceDestroy(IntPtr device);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int DeviceFlags(IntPtr device);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr DeviceId(IntPtr device);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr DeviceName(IntPtr device);
    }
}
