/*
 * Plain data types exchanged with the audio client: cue and connection-event codes, and structs
 * carrying per-stream volume and quality reports, audio metrics and the settings used to start a
 * session. The message structs carry fixed-size marshaling attributes, so their layout can be
 * copied to and from native memory.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static RenveDex.Audio.AudioClient;

namespace RenveDex.Audio
{
    public enum AudioCue
    {
        AudioCueOthersJoined = 0,
        AudioCueOthersLeft = 1,
        AudioCueReconnecting = 2,
        AudioCueReconnected = 3,
        AudioCueReconnectFailed = 4,
        AudioCueLowSignalStrength = 5,
        AudioCueFirstCaller = 6,
        AudioCueRemoteMuted = 7,
        AudioCueCallWaiting = 8,
        AudioCueRingBack = 9,
        AudioCueDiagnostic = 10,
        AudioCueFirstCallerBeep = 11,
    }

    public enum ConnectionEvent
    {
        RECONNECT_START = 1,
        RECONNECT_OK = 2,
        RECONNECT_FAILED = 3,
        RECONNECT_CANCELLED = 4,
        CONNECTION_FAILURE = 5,
        SERVER_HUNGUP = 6,
        SERVER_HUNGUP_CALL_FULL = 7,
        SERVER_HUNGUP_OTHER_DEVICE = 8,
        SERVER_HUNGUP_DISCONNECT_AUDIO = 9,
        PROXY_AUTH_ERROR = 10,
        START_AUDIO = 11,
    }

    public struct AudioMetric
    {
        public float value;
        public bool show_in_ui;
    }

    public struct AudioMetricsMessage
    {
        /// <summary>
        /// Always marshaled as exactly 9 entries, the same number as AUDIO_METRICS_TOTAL in
        /// audio_metric_name_t; metric_count travels alongside the array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public AudioMetric[] metrics;
        public int metric_count;
    }

    public struct AudioSessionInfo
    {
        public string host;
        public int port;
        public string call_uuid;
        public bool micMute;
        public bool spkMute;
        public bool presenter;
        public CodecMode micCodec;
        public CodecMode spkCodec;
        /// <summary>
        /// mic_device_id and spk_device_id are reset to null by AudioSessionManager.StartSession
        /// when the device is missing from the current device list.
        /// </summary>
        public string mic_device_id;
        public string spk_device_id;
        public string ws_url;
        public List<string> features;
        public cvp_module cvp;
        public cvp_pref cvp_pref;
        public bool is_khi_enabled;
    }

    public struct QualityMessage
    {
        public uint stream_id;
        /// <summary>
        /// Marshaled inline as a 64-character buffer, so a longer profile ID does not fit and is
        /// cut short.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string profile_id;
        public int quality;
    }

    public struct VolumeMessage
    {
        public uint stream_id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string profile_id;
        public int volume;
    }
}
