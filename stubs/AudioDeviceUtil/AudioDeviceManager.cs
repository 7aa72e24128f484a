// Stand-in for the AudioDeviceUtil audio-device notification library: only the members this project calls. Device
// notifications come from the audio hardware, which is not watched here, so AudioDeviceEvent is never raised.
using System;

namespace AudioDeviceUtil
{
    public class AudioDeviceManager
    {
        public bool RegisterForNotification { get; set; }

        public event EventHandler<AudioDeviceNotificationEventArgs> AudioDeviceEvent;
    }

    public class AudioDeviceNotificationEventArgs : EventArgs
    {
    }
}
