/*
 * Holds one video capture device's name, id and flags, either from given values or read from
 * native memory. The native constructor calls the accessor delegates on video_capture_device_t
 * with the device pointer and converts the returned ANSI strings to managed strings. Both
 * constructors log the name and flags. Equality depends only on Id, and the built-in flag bit adds
 * a resource suffix to the display name.
 */
using System;
using System.Runtime.InteropServices;
using RenveDex.Helpers;
using RenveDex.Managers;

namespace RenveDex.Video
{
    public class VideoCaptureDevice : IEquatable<VideoCaptureDevice>
    {
        public VideoCaptureDevice(String name, String id, video_client_capture_device_flag_t flags)
        {
            Name = name;
            Id = id;
            Flags = flags;
            LogManager.Instance.LogInfo(String.Format("Video capture device Name: {0} has flags {1}.", this.Name, this.Flags));
        }

        /// <summary>
        /// Name and Id come back from the struct's accessors as pointers to ANSI text and are
        /// copied into managed strings. A zero pointer gives a null string.
        /// </summary>
        public VideoCaptureDevice(video_capture_device_t deviceStruct, IntPtr device)
        {
            var name = deviceStruct.Name(device);
            Name = Marshal.PtrToStringAnsi(name);
            var id = deviceStruct.Id(device);
            Id = Marshal.PtrToStringAnsi(id);
            Flags = deviceStruct.Flags(device);
            LogManager.Instance.LogInfo(String.Format("Video capture device Name: {0} has flags {1}.", this.Name, this.Flags));
        }

        public video_client_capture_device_flag_t Flags { get; private set; }
        public String Name { get; private set; }
        public String Id { get; private set; }
        /// <summary>
        /// Only built-in devices get the localized suffix appended. Any other device shows its
        /// plain Name.
        /// </summary>
        public String DisplayName { get { return IsBuiltInDevice ? Name + RenveDex.Properties.Resources.VideoCaptureDevice_DisplayName___Built_in_ : Name; } }
        /// <summary>
        /// This is a bit test. With flags 0 the result is false, and with the built-in bit set,
        /// alone or with other bits, it is true.
        /// </summary>
        public Boolean IsBuiltInDevice { get { return (Flags & video_client_capture_device_flag_t.VIDEO_CLIENT_CAPTURE_DEVICE_BUILT_IN) != 0; } }

        public Boolean Equals(VideoCaptureDevice other)
        {
            // Only Id is compared, so two devices with different names or flags but the same Id
            // are equal. A null argument gives false.
            return other != null && this.Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            // An object that is not a VideoCaptureDevice becomes null through the as cast, so the
            // result is false.
            return this.Equals(obj as VideoCaptureDevice);
        }
    }
}
