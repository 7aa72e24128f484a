/*
 * Wraps one audio endpoint as a name, an id and a flag word, filled either from plain values or by
 * reading a native device through the function pointers of an xal_device_t. Each constructor logs
 * the name and flags once. The direction, default and built-in properties each test one bit of
 * Flags, and equality compares Id and Flags but not Name.
 */
using System;
using System.Runtime.InteropServices;
using RenveDex.Managers;

namespace RenveDex.Audio
{
    public class AudioDevice: IEquatable<AudioDevice>
    {
        private int flags;
        private string name;
        private string id;

        public AudioDevice(string name, string id, int flags)
        {
            this.name = name;
            this.id = id;
            this.flags = flags;
            LogManager.Instance.LogInfo(string.Format("Audio device Name:{0} has flags {1}.", name, flags));
        }

        /// <summary>
        /// Reads each field by calling through deviceStruct with the device pointer, and turns the
        /// returned ANSI strings into managed strings, so the object holds no native pointer once
        /// construction finishes.
        /// </summary>
        public AudioDevice(xal_device_t deviceStruct, IntPtr device)
        {
            IntPtr namePtr = deviceStruct.Name(device);
            name = Marshal.PtrToStringAnsi(namePtr);

            IntPtr idPtr = deviceStruct.Id(device);
            id = Marshal.PtrToStringAnsi(idPtr);

            flags = deviceStruct.Flags(device);
            LogManager.Instance.LogInfo(string.Format("Audio device Name:{0} has flags {1}.", name, flags));
        }

        public xal_flag_t Flags
        {
            get { return (xal_flag_t)flags; }
        }

        public string Name
        {
            get { return name; }
        }


        public string Id
        {
            get { return id; }
        }

        public bool IsInputDevice
        {
            get
            {
                // A device can report both directions at once, because each property checks its
                // own bit on its own.
                return (Flags & xal_flag_t.XAL_DEVICE_DIRECTION_IN) != 0;
            }
        }

        public bool IsOutputDevice
        {
            get
            {
                return (Flags & xal_flag_t.XAL_DEVICE_DIRECTION_OUT) != 0;
            }
        }

        public bool IsSystemDefaultDevice
        {
            get
            {
                return (Flags & xal_flag_t.XAL_DEVICE_SYSTEM_DEFAULT) != 0;
            }
        }

        public bool IsBuiltInDevice
        {
            get
            {
                return (Flags & xal_flag_t.XAL_DEVICE_BUILT_IN) != 0;
            }
        }

        /// <summary>
        /// Two devices with the same Id but different flags, for example when only the
        /// system-default bit differs, compare unequal.
        /// </summary>
        public bool Equals(AudioDevice other)
        {

            return other != null
                && Id == other.Id
                && Flags == other.Flags;

        }

        public override bool Equals(Object obj)
        {
            return Equals(obj as AudioDevice);
        }
    }
}
