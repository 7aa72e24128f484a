using RenveDex.Video;

namespace RenveDex.Events
{
    /// <summary>
    /// The video capture device was changed in the settings.
    /// </summary>
    public class VideoDeviceSetEvent : EvmevoBaseEvent
    {
        public VideoCaptureDevice VideoDevice { get; set; }
    }
}
