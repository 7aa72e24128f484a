/*
 * Declares the managed side of a native audio client: enums whose integer values must match the
 * native codes, Cdecl delegate types for reachability callbacks, a struct that carries two of
 * those delegates as function pointers, and an interface that reports whether a host is reachable
 * over a transport. Values cross the boundary as plain integers, so both sides agree on each
 * member's number, not its name.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.AudioSingleton
{
    #region Native Enums

    /// <summary>
    /// Each member is a single bit, so values combine with |. This copy has no [Flags] attribute,
    /// so ToString on a combined value such as IN | OUT = 3 prints "3". It also adds a bit at 1
    /// &lt;&lt; 16 = 65536.
    /// </summary>
    public enum xal_flag_t
    {
        XAL_DEVICE_DIRECTION_IN = 1 << 0,
        XAL_DEVICE_DIRECTION_OUT = 1 << 1,
        XAL_DEVICE_SYSTEM_DEFAULT = 1 << 2,
        XAL_DEVICE_BUILT_IN = 1 << 3,
        XAL_DEVICE_APPLE_AIRPLAY = 1 << 16
    }

    /// <summary>
    /// Members run from 0 to 4 in the same order as audio_client_transport_mode_t, so an integer
    /// cast between the two pairs matching names; UDP is 2 in both. Reordering one enum without the
    /// other breaks that pairing.
    /// </summary>
    public enum xtl_transport_mode_t
    {
        XTL_TRANSPORT_UNKNOWN = 0,
        XTL_TRANSPORT_WEBSOCKET,
        XTL_TRANSPORT_UDP,
        XTL_TRANSPORT_DTLS,
        XTL_TRANSPORT_WEBSOCKET_SSL
    };

    public enum audio_client_transport_mode_t
    {
        AUDIO_CLIENT_TRANSPORT_UNKNOWN = 0,
        AUDIO_CLIENT_TRANSPORT_WEBSOCKET,
        AUDIO_CLIENT_TRANSPORT_UDP,
        AUDIO_CLIENT_TRANSPORT_DTLS,
        AUDIO_CLIENT_TRANSPORT_WEBSOCKET_SSL
    }

    /// <summary>
    /// Values start at 1, and FULL_DUPLEX is 3, the same number as SPK (1) | MIC (2).
    /// default(xtl_connection_type_t) is 0, which has no name here.
    /// </summary>
    public enum xtl_connection_type_t
    {
        XTL_CONNECTION_TYPE_SPK = 1,
        XTL_CONNECTION_TYPE_MIC = 2,
        XTL_CONNECTION_TYPE_FULL_DUPLEX = 3
    }

    /// <summary>
    /// Values are implicit and consecutive from AUDIO_CLIENT_OK = 0, so each code's number is its
    /// position: AUDIO_CLIENT_ERR_NO_MEM is 2 and AUDIO_CLIENT_ERR_PROXY_AUTHENTICATION_FAILED is
    /// 76. Inserting or removing a member shifts every later value and breaks agreement with the
    /// native codes.
    /// </summary>
    public enum audio_client_status_t
    {
        AUDIO_CLIENT_OK = 0,
        AUDIO_CLIENT_ERR,
        AUDIO_CLIENT_ERR_NO_MEM,
        AUDIO_CLIENT_ERR_NULL_PTR,
        AUDIO_CLIENT_ERR_XAL_INIT,
        AUDIO_CLIENT_ERR_XAL_OPEN,
        AUDIO_CLIENT_ERR_XAL_START,
        AUDIO_CLIENT_ERR_XAL_DEVICES,
        AUDIO_CLIENT_ERR_XAL_STOP,
        AUDIO_CLIENT_ERR_XAL_SET_PARAM,
        AUDIO_CLIENT_ERR_SET_XAL_CALLBACK_FAILED,
        AUDIO_CLIENT_ERR_CODEC_INIT,
        AUDIO_CLIENT_ERR_RESAMPLER_INIT,
        AUDIO_CLIENT_ERR_SIGBUF_INIT,
        AUDIO_CLIENT_ERR_DEPRECATED,
        AUDIO_CLIENT_ERR_SESSION_ALREADY_STARTED,
        AUDIO_CLIENT_ERR_SESSION_ALREADY_STOPPING,
        AUDIO_CLIENT_ERR_SESSION_NOT_STARTED,
        AUDIO_CLIENT_ERR_MEDIA_STREAM_START,
        AUDIO_CLIENT_ERR_MEDIA_STREAM_STOP,
        AUDIO_CLIENT_ERR_UIBRIDGE_CREATE,
        AUDIO_CLIENT_ERR_UIBRIDGE_START,
        AUDIO_CLIENT_ERR_UIBRIDGE_STOP,
        AUDIO_CLIENT_ERR_UNIMPLEMENTED,
        AUDIO_CLIENT_ERR_MIC_STREAM,
        AUDIO_CLIENT_ERR_NO_MEDIA_STREAM,
        AUDIO_CLIENT_ERR_GET_DEVICES,
        AUDIO_CLIENT_ERR_SET_MIC_DEVICE,
        AUDIO_CLIENT_ERR_SET_SPK_DEVICE,
        AUDIO_CLIENT_ERR_BUFFER_TOO_SMALL,
        AUDIO_CLIENT_ERR_THREAD_CREATE_FAILED,
        AUDIO_CLIENT_ERR_THREAD_JOIN_FAILED,
        AUDIO_CLIENT_ERR_EVENT_INIT,
        AUDIO_CLIENT_ERR_QUEUE_CREATE_FAILED,
        AUDIO_CLIENT_ERR_QUEUE_EOF,
        AUDIO_CLIENT_ERR_QUEUE_POP_FAILED,
        AUDIO_CLIENT_ERR_UNKNOWN_EVENT,
        AUDIO_CLIENT_ERR_INVALID_PARAMETER,
        AUDIO_CLIENT_ERR_QUEUE_PUSH_FAILED,
        AUDIO_CLIENT_ERR_QUEUE_TERMINATE,
        AUDIO_CLIENT_ERR_COND_VAR_CREATE_FAILED,
        AUDIO_CLIENT_ERR_MUTEX_CREATE_FAILED,
        AUDIO_CLIENT_ERR_CALL_BEFORE_XAL_INIT,
        AUDIO_CLIENT_ERR_CALL_BEFORE_EVENT_MANAGER_INIT,
        AUDIO_CLIENT_ERR_MUTEX_DESTROY_FAILED,
        AUDIO_CLIENT_ERR_GATHER_ADDRESSES,
        AUDIO_CLIENT_ERR_NO_POLY_INFO,
        AUDIO_CLIENT_ERR_NO_EVENT_HANDLER,
        AUDIO_CLIENT_ERR_SEMAPHORE_CREATE_FAILED,
        AUDIO_CLIENT_ERR_SEMAPHORE_SIGNAL_FAILED,
        AUDIO_CLIENT_ERR_QUEUE_EMPTY,
        AUDIO_CLIENT_ERR_INTERNAL_STATE,
        AUDIO_CLIENT_ERR_SEMAPHORE_WAIT_FAILED,
        AUDIO_CLIENT_ERR_SYNC_FUNC_WRONG_NUM_PARAM,
        AUDIO_CLIENT_ERR_SYNC_FUNC_TOO_MANY_PARAMS,
        AUDIO_CLIENT_ERR_FAIL_SYNC_FUNC_BECAUSE_CLIENT_EXIT,
        AUDIO_CLIENT_ERR_SEMAPHORE_NOT_AVAILABLE,
        AUDIO_CLIENT_ERR_EVENT_MANAGER_THREAD_DOWN,
        AUDIO_CLIENT_ERR_FAIL_TO_GET_MUTEX,
        AUDIO_CLIENT_STATUS_NETWORK_IS_NOT_GOOD_ENOUGH_FOR_VOIP,
        AUDIO_CLIENT_ERR_SERVER_HUNGUP,
        AUDIO_CLIENT_ERR_JOINED_FROM_ANOTHER_DEVICE,
        AUDIO_CLIENT_ERR_INTERNAL_SERVER_ERROR,
        AUDIO_CLIENT_ERR_AUTH_REJECTED,
        AUDIO_CLIENT_ERR_CALL_AT_CAPACITY,
        AUDIO_CLIENT_ERR_SERVICE_UNAVAILABLE,
        AUDIO_CLIENT_ERR_FAILED_JOINING_POLY,
        AUDIO_CLIENT_ERR_START_AUDIO,
        AUDIO_CLIENT_ERR_SET_SPK_ROUTE,
        AUDIO_CLIENT_ERR_SHOULD_DISCONNECT_AUDIO,
        AUDIO_CLIENT_ERR_POLY_SERVER_CREATE,
        AUDIO_CLIENT_ERR_POLY_SERVER_START,
        AUDIO_CLIENT_ERR_PLAYOUT_DELAY_CREATE,
        AUDIO_CLIENT_ERR_LATCH_CREATE,
        AUDIO_CLIENT_ERR_XTL_TIMEOUT,
        AUDIO_CLIENT_ERR_CALL_ENDED,
        AUDIO_CLIENT_ERR_PROXY_AUTHENTICATION_FAILED,

        /// <summary>
        /// One past the last code, 77, and equal to the number of codes above it; an int cast at or
        /// above it names no status.
        /// </summary>
        AUDIO_CLIENT_STATUS_ENUM_END,
    };

    /// <summary>
    /// UNKNOWN is pinned to -1 so that INIT starts at 0 and the rest follow: CONNECTED is 2 and
    /// SERVER_HUNGUP is 8.
    /// </summary>
    public enum audio_client_state_t
    {
        AUDIO_CLIENT_STATE_UNKNOWN = -1,
        AUDIO_CLIENT_STATE_INIT = 0,
        AUDIO_CLIENT_STATE_CONNECTING,
        AUDIO_CLIENT_STATE_CONNECTED,
        AUDIO_CLIENT_STATE_RECONNECTING,
        AUDIO_CLIENT_STATE_FAILED_TO_CONNECT,
        AUDIO_CLIENT_STATE_DISCONNECTING,
        AUDIO_CLIENT_STATE_DISCONNECTED_NORMAL,
        AUDIO_CLIENT_STATE_DISCONNECTED_ABNORMAL,
        AUDIO_CLIENT_STATE_SERVER_HUNGUP,
    };

    public enum audio_client_event_t
    {
        AUDIO_CLIENT_EVENT_UNKNOWN = 0,
        AUDIO_CLIENT_EVENT_DEVICE_NOT_AVAILABLE,
        AUDIO_CLIENT_EVENT_DEVICE_AVAILABLE,
        AUDIO_CLIENT_EVENT_DEVICE_DEFAULT_CHANGE,
        AUDIO_CLIENT_EVENT_MEDIA_STREAM_SERVER_HUNGUP,
        AUDIO_CLIENT_EVENT_MEDIA_STREAM_FAIL_TO_CONNECT,
        AUDIO_CLIENT_EVENT_MEDIA_STREAM_DISCONNECTED_NORMAL,
        AUDIO_CLIENT_EVENT_MEDIA_STREAM_DISCONNECTED_ABNORMAL,
        AUDIO_CLIENT_EVENT_MEDIA_STREAM_RECONNECTING,
        AUDIO_CLIENT_EVENT_MEDIA_STREAM_CONNECTING,
        AUDIO_CLIENT_EVENT_MEDIA_STREAM_CONNECTED,
        AUDIO_CLIENT_EVENT_MEDIA_STREAM_QUALITY,
        /// <summary>
        /// Value 12, one past the last event and equal to the count of events from UNKNOWN onward.
        /// </summary>
        AUDIO_CLIENT_END_EVENTS,
    };

    /// <summary>
    /// continue is 0 and abort is 1; these are the only named results.
    /// </summary>
    public enum audio_client_callback_result_t
    {
        audio_client_continue = 0,
        audio_client_abort,
    };

    public enum audio_client_xal_state_t
    {
        AUDIO_CLIENT_XAL_ACTIVE = 0,
        AUDIO_CLIENT_XAL_BECOMING_INACTIVE,
        AUDIO_CLIENT_XAL_INACTIVE,
        AUDIO_CLIENT_XAL_INTERRUPTED_IOS9,
        AUDIO_CLIENT_XAL_INTERRUPTED_CALLKIT,
        AUDIO_CLIENT_XAL_FAILED
    };

    public enum audio_metric_name_t
    {
        AUDIO_CLIENT_MIC_DEVICE_FRAMES_LOST_PERCENT = 0,
        AUDIO_SERVER_PRE_JB_MIC_PACKETS_LOST_PERCENT,
        AUDIO_SERVER_MIC_MAX_JITTER_MS,
        AUDIO_SERVER_POST_JB_MIC_1S_PACKETS_LOST_PERCENT,
        AUDIO_SERVER_POST_JB_MIC_5S_PACKETS_LOST_PERCENT,
        AUDIO_CLIENT_PRE_JB_SPK_PACKETS_LOST_PERCENT,
        AUDIO_CLIENT_SPK_MAX_JITTER_MS,
        AUDIO_CLIENT_POST_JB_SPK_1S_PACKETS_LOST_PERCENT,
        AUDIO_CLIENT_POST_JB_SPK_5S_PACKETS_LOST_PERCENT,
        /// <summary>
        /// Value 9, the number of metrics before it, so it can size an array indexed by metric.
        /// </summary>
        AUDIO_METRICS_TOTAL
    }

    /// <summary>
    /// Single bits that combine with |, e.g. SUBBAND_AEC | NOISE_SUPPRESSOR = 3; NONE (0) means no
    /// bit is set. Without [Flags], combined values print as numbers.
    /// </summary>
    public enum cvp_module_t
    {
        CVP_MODULE_NONE = 0,
        CVP_MODULE_SUBBAND_AEC = 1 << 0,
        CVP_MODULE_NOISE_SUPPRESSOR = 1 << 1,
        CVP_MODULE_HALF_DUPLEX = 1 << 2,
        CVP_MODULE_GAIN_CONTROL = 1 << 3,
        CVP_MODULE_DELAY_ESTIMATOR_V2 = 1 << 4,
        CVP_MODULE_DEBUG_RECORDING = 1 << 5
    }

    public enum cvp_pref_t
    {
        CVP_PREF_NONE = 0,
        CVP_PREF_AUTOGAIN_OFF = 1 << 0
    }

    public enum audio_cue_id
    {
        kAudioCueOthersJoined = 0,
        kAudioCueOthersLeft,
        kAudioCueReconnecting,
        kAudioCueReconnected,
        kAudioCueReconnectFailed,
        kAudioCueLowSignalStrength,
        kAudioCueFirstCaller,
        kAudioCueRemoteMuted,
        kAudioCueCallWaiting,
        kAudioCueRingBack,
        kAudioCueDiagnostic,
        kAudioCueFirstCallerBeep,
        AUDIO_CUES_MAX_CUES
    }

    /// <summary>
    /// Levels start at 1 and rise to FATAL = 6, so 0, the default of the type, is not a named
    /// level.
    /// </summary>
    public enum loglevel_t
    {
        LOGGER_TRACE = 1,
        LOGGER_DEBUG,
        LOGGER_INFO,
        LOGGER_WARNING,
        LOGGER_ERROR,
        LOGGER_FATAL
    }

    public enum codec_mode_t
    {
        kCodecUnknown = 0,
        kCodecMuLaw16KHz,
        kCodecPCM16KHz16bit,
        kCodecPCM8KHz16bit,
        kCodecSpeexNarrowband,
        kCodecSpeexWideband,
        kCodecOpusLow,
        kCodecOpusMedium,
        kCodecOpusHigh,
        kCodecMuLaw8KHz,
        kCodecG722,
        kCodecOpus48KHz
    }

    /// <summary>
    /// unknown is -1, which puts off at 0 and client at 3.
    /// </summary>
    public enum audio_client_poly_mode_t
    {
        audio_client_poly_mode_unknown = -1,
        audio_client_poly_mode_off = 0,
        audio_client_poly_mode_brain_accept,
        audio_client_poly_mode_brain,
        audio_client_poly_mode_client
    }

    public enum spk_stream_route_t
    {
        spk_stream_route_unknown = -1,
        spk_stream_route_receiver = 0,
        spk_stream_route_headset,
        spk_stream_route_speaker,
        spk_stream_route_bt_audio,
    }
    #endregion

    #region Native Callback Definitions

    /// <summary>
    /// Cdecl callback that receives the reachability peer pointer and returns an int. An instance
    /// handed to native code must stay referenced from managed code while it may be called, or the
    /// garbage collector can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int Reachable(IntPtr reachability_peer);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int Destroy(IntPtr reachability_peer);


    /// <summary>
    /// The two delegate fields marshal as two function pointers in declared order, since struct
    /// layout is sequential by default. Reordering the fields changes which slot each callback
    /// lands in.
    /// </summary>
    struct xtl_reachability_s
    {
        public Reachable reachable;
        public Destroy destroy;
    };

    #endregion

    #region Audio Service Interfaces

    /// <summary>
    /// Implementations return a bool for whether the given host can be reached with the given
    /// transport mode.
    /// </summary>
    public interface IAudioReachability
    {
        bool ReachabilityForHost(string host, xtl_transport_mode_t mode);
    }

    #endregion
}
