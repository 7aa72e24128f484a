using System;
using System.Runtime.InteropServices;

namespace RenveDex.Video
{
    public enum video_client_service_type_t
    {
        VIDEO_CLIENT_SERVICE_CAMERA_RECEIVE = 0,
        VIDEO_CLIENT_SERVICE_CAMERA_DUPLEX = 1,
    }

    /// <summary>
    /// NO_PAUSE and PAUSED_NONE are the same value: the track is not paused.
    /// </summary>
    public enum video_client_pause_type_t
    {
        VIDEO_CLIENT_NO_PAUSE = 0,
        VIDEO_CLIENT_PAUSED_NONE = 0,
        VIDEO_CLIENT_LOCAL_PAUSED_BY_USER = 1,
        VIDEO_CLIENT_LOCAL_PAUSED_BY_BAD_NETWORKING = 2,
        VIDEO_CLIENT_REMOTE_PAUSED_BY_USER = 3,
        VIDEO_CLIENT_REMOTE_PAUSED_BY_LOCAL_BAD_NETWORK = 4,
    }

    public enum video_client_capture_device_event_t
    {
        VIDEO_CLIENT_CAPTURE_DEVICE_EVENT_AVAILABLE = 0,
        VIDEO_CLIENT_CAPTURE_DEVICE_EVENT_NOT_AVAILABLE = 1,
    }

    [Flags]
    public enum video_client_capture_device_flag_t
    {
        VIDEO_CLIENT_CAPTURE_DEVICE_BUILT_IN = 0x1,
    }

    /// <summary>
    /// Passed to the render callback for every frame. Field order must match the native struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct video_client_track_info_t
    {
        public int display_id;
        public uint video_id;
        [MarshalAs(UnmanagedType.LPStr)] public string profile_id;
        public video_client_pause_type_t pause_type;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr VideoCaptureDeviceName(IntPtr device);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr VideoCaptureDeviceId(IntPtr device);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate video_client_capture_device_flag_t VideoCaptureDeviceFlags(IntPtr device);

    /// <summary>
    /// Function pointers at the start of a native capture device; each is called with the device
    /// pointer itself. Field order must match the native struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct video_capture_device_t
    {
        public VideoCaptureDeviceName Name;
        public VideoCaptureDeviceId Id;
        public VideoCaptureDeviceFlags Flags;
    }
}
