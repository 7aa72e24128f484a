/*
 * Managed mirrors of the native audio client's C interface: Cdecl callback delegates, status,
 * event, log-level, transport and metric enums, and structs laid out like native device records.
 * xal_device_t holds four function pointers that the marshaler turns into delegates, so a native
 * device is used by calling its own Id, Name, Flags and Destroy entries with the device pointer.
 * Enum values cross to and from native code by number, so each must keep its numeric value.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Audio
{
    /// <summary>
    /// Native code receives this as a function pointer; the delegate instance must stay referenced
    /// (Reachability keeps it in a field) or the garbage collector may free it while native code
    /// can still call it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AudioClientLogCallback(audio_client_loglevel_t level, string msg, IntPtr ctx);

    /// <summary>
    /// Each device delegate takes the raw native device pointer as its only argument.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DeviceDetroy(IntPtr device);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int DeviceFlags(IntPtr device);
    /// <summary>
    /// Returns a raw pointer rather than a string, so the interop layer takes no ownership of the
    /// native text.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr DeviceId(IntPtr device);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr DeviceName(IntPtr device);

    /// <summary>
    /// Called by native code with the peer, the kind of device event, the affected device and a
    /// user data pointer; it returns a status to native code.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate audio_client_status_t Set_devices_event_callback(IntPtr peer, audio_client_event_t type, IntPtr device, IntPtr user_data);

    public enum audio_client_event_t
    {
        AUDIO_CLIENT_EVENT_DEVICE_UNKNOWN = 0,
        AUDIO_CLIENT_EVENT_DEVICE_NOT_AVAILABLE = 1,
        AUDIO_CLIENT_EVENT_DEVICE_AVAILABLE = 2,
        AUDIO_CLIENT_EVENT_DEVICE_DEFAULT_CHANGE = 3,
        AUDIO_CLIENT_DEVICE_END_EVENTS = 4,
    }

    /// <summary>
    /// Values start at 1; a level outside 1 to 6, such as 0, is logged as an error by
    /// Reachability's log callback.
    /// </summary>
    public enum audio_client_loglevel_t
    {
        AUDIO_CLIENT_LOG_LEVEL_TRACE = 1,
        AUDIO_CLIENT_LOG_LEVEL_DEBUG = 2,
        AUDIO_CLIENT_LOG_LEVEL_INFO = 3,
        AUDIO_CLIENT_LOG_LEVEL_WARNING = 4,
        AUDIO_CLIENT_LOG_LEVEL_ERROR = 5,
        AUDIO_CLIENT_LOG_LEVEL_FATAL = 6,
    }

    public enum audio_client_status_t
    {
        /// <summary>
        /// AUDIO_CLIENT_OK and AUDIO_CLIENT_STATUS_OK share the value 0, so either name compares
        /// equal to a success result, and ToString on 0 may print either name.
        /// </summary>
        AUDIO_CLIENT_OK = 0,
        AUDIO_CLIENT_STATUS_OK = 0,
        AUDIO_CLIENT_ERR = 1,
        AUDIO_CLIENT_ERR_NO_MEM = 2,
        AUDIO_CLIENT_ERR_NULL_PTR = 3,
        AUDIO_CLIENT_ERR_XAL_INIT = 4,
        AUDIO_CLIENT_ERR_XAL_OPEN = 5,
        AUDIO_CLIENT_ERR_XAL_START = 6,
        AUDIO_CLIENT_ERR_XAL_DEVICES = 7,
        AUDIO_CLIENT_ERR_XAL_STOP = 8,
        AUDIO_CLIENT_ERR_XAL_SET_PARAM = 9,
        AUDIO_CLIENT_ERR_SET_XAL_CALLBACK_FAILED = 10,
        AUDIO_CLIENT_ERR_CODEC_INIT = 11,
        AUDIO_CLIENT_ERR_RESAMPLER_INIT = 12,
        AUDIO_CLIENT_ERR_SIGBUF_INIT = 13,
        AUDIO_CLIENT_ERR_DEPRECATED = 14,
        AUDIO_CLIENT_ERR_SESSION_ALREADY_STARTED = 15,
        AUDIO_CLIENT_ERR_SESSION_ALREADY_STOPPING = 16,
        AUDIO_CLIENT_ERR_SESSION_NOT_STARTED = 17,
        AUDIO_CLIENT_ERR_MEDIA_STREAM_START = 18,
        AUDIO_CLIENT_ERR_MEDIA_STREAM_STOP = 19,
        AUDIO_CLIENT_ERR_UIBRIDGE_CREATE = 20,
        AUDIO_CLIENT_ERR_UIBRIDGE_START = 21,
        AUDIO_CLIENT_ERR_UIBRIDGE_STOP = 22,
        AUDIO_CLIENT_ERR_UNIMPLEMENTED = 23,
        AUDIO_CLIENT_ERR_MIC_STREAM = 24,
        AUDIO_CLIENT_ERR_NO_MEDIA_STREAM = 25,
        AUDIO_CLIENT_ERR_GET_DEVICES = 26,
        AUDIO_CLIENT_ERR_SET_MIC_DEVICE = 27,
        AUDIO_CLIENT_ERR_SET_SPK_DEVICE = 28,
        AUDIO_CLIENT_ERR_BUFFER_TOO_SMALL = 29,
        AUDIO_CLIENT_ERR_THREAD_CREATE_FAILED = 30,
        AUDIO_CLIENT_ERR_THREAD_JOIN_FAILED = 31,
        AUDIO_CLIENT_ERR_EVENT_INIT = 32,
        AUDIO_CLIENT_ERR_QUEUE_CREATE_FAILED = 33,
        AUDIO_CLIENT_ERR_QUEUE_EOF = 34,
        AUDIO_CLIENT_ERR_QUEUE_POP_FAILED = 35,
        AUDIO_CLIENT_ERR_UNKNOWN_EVENT = 36,
        AUDIO_CLIENT_ERR_INVALID_PARAMETER = 37,
        AUDIO_CLIENT_ERR_QUEUE_PUSH_FAILED = 38,
        AUDIO_CLIENT_ERR_QUEUE_TERMINATE = 39,
        AUDIO_CLIENT_ERR_COND_VAR_CREATE_FAILED = 40,
        AUDIO_CLIENT_ERR_MUTEX_CREATE_FAILED = 41,
        AUDIO_CLIENT_ERR_CALL_BEFORE_XAL_INIT = 42,
        AUDIO_CLIENT_ERR_CALL_BEFORE_EVENT_MANAGER_INIT = 43,
        AUDIO_CLIENT_ERR_MUTEX_DESTROY_FAILED = 44,
        AUDIO_CLIENT_ERR_GATHER_ADDRESSES = 45,
        AUDIO_CLIENT_ERR_NO_POLY_INFO = 46,
        AUDIO_CLIENT_ERR_NO_EVENT_HANDLER = 47,
        AUDIO_CLIENT_ERR_SEMAPHORE_CREATE_FAILED = 48,
        AUDIO_CLIENT_ERR_SEMAPHORE_SIGNAL_FAILED = 49,
        AUDIO_CLIENT_ERR_QUEUE_EMPTY = 50,
        AUDIO_CLIENT_ERR_INTERNAL_STATE = 51,
        AUDIO_CLIENT_ERR_SEMAPHORE_WAIT_FAILED = 52,
        AUDIO_CLIENT_ERR_SYNC_FUNC_WRONG_NUM_PARAM = 53,
        AUDIO_CLIENT_ERR_SYNC_FUNC_TOO_MANY_PARAMS = 54,
        AUDIO_CLIENT_ERR_FAIL_SYNC_FUNC_BECAUSE_CLIENT_EXIT = 55,
        AUDIO_CLIENT_ERR_SEMAPHORE_NOT_AVAILABLE = 56,
        AUDIO_CLIENT_ERR_EVENT_MANAGER_THREAD_DOWN = 57,
        AUDIO_CLIENT_ERR_FAIL_TO_GET_MUTEX = 58,
        AUDIO_CLIENT_STATUS_NETWORK_IS_NOT_GOOD_ENOUGH_FOR_VOIP = 59,
        AUDIO_CLIENT_ERR_SERVER_HUNGUP = 60,
        AUDIO_CLIENT_ERR_JOINED_FROM_ANOTHER_DEVICE = 61,
        AUDIO_CLIENT_ERR_INTERNAL_SERVER_ERROR = 62,
        AUDIO_CLIENT_ERR_AUTH_REJECTED = 63,
        AUDIO_CLIENT_ERR_CALL_AT_CAPACITY = 64,
        AUDIO_CLIENT_ERR_SERVICE_UNAVAILABLE = 65,
        AUDIO_CLIENT_ERR_FAILED_JOINING_POLY = 66,
        AUDIO_CLIENT_ERR_START_AUDIO = 67,
        AUDIO_CLIENT_ERR_SET_SPK_ROUTE = 68,
        AUDIO_CLIENT_ERR_SHOULD_DISCONNECT_AUDIO = 69,
        AUDIO_CLIENT_ERR_POLY_SERVER_CREATE = 70,
        AUDIO_CLIENT_ERR_POLY_SERVER_START = 71,
        AUDIO_CLIENT_ERR_PLAYOUT_DELAY_CREATE = 72,
        AUDIO_CLIENT_ERR_LATCH_CREATE = 73,
        AUDIO_CLIENT_ERR_XTL_TIMEOUT = 74,
        AUDIO_CLIENT_ERR_CALL_ENDED = 75,
        AUDIO_CLIENT_ERR_PROXY_AUTHENTICATION_FAILED = 76,
    }

    /// <summary>
    /// AudioResult casts an XtlTransportMode to this enum by number, so both must agree for the
    /// port lookup to use the right mode.
    /// </summary>
    public enum audio_client_transport_mode_t
    {
        AUDIO_CLIENT_TRANSPORT_UNKNOWN = 0,
        AUDIO_CLIENT_TRANSPORT_WEBSOCKET = 1,
        AUDIO_CLIENT_TRANSPORT_UDP = 2,
        AUDIO_CLIENT_TRANSPORT_DTLS = 3,
        AUDIO_CLIENT_TRANSPORT_WEBSOCKET_SSL = 4,
    }

    /// <summary>
    /// AUDIO_METRICS_TOTAL (9) counts the metrics named 0 to 8 rather than naming one, and matches
    /// the fixed array length in AudioMetricsMessage.
    /// </summary>
    public enum audio_metric_name_t
    {
        AUDIO_CLIENT_MIC_DEVICE_FRAMES_LOST_PRECENT = 0,
        AUDIO_SERVER_PRE_JB_MIC_PACKETS_LOST_PERCENT = 1,
        AUDIO_SERVER_MIC_MAX_JITTER_MS = 2,
        AUDIO_SERVER_POST_JB_MIC_1S_PACKETS_LOST_PERCENT = 3,
        AUDIO_SERVER_POST_JB_MIC_5S_PACKETS_LOST_PERCENT = 4,
        AUDIO_CLIENT_PRE_JB_SPK_PACKETS_LOST_PERCENT = 5,
        AUDIO_CLIENT_SPK_MAX_JITTER_MS = 6,
        AUDIO_CLIENT_POST_JB_SPK_1S_PACKETS_LOST_PERCENT = 7,
        AUDIO_CLIENT_POST_JB_SPK_5S_PACKETS_LOST_PERCENT = 8,
        AUDIO_METRICS_TOTAL = 9,
    }

    /// <summary>
    /// Pairs a native pointer with a count; the memory it points to stays native.
    /// </summary>
    public struct xal_device_list_t
    {
        public IntPtr devices;
        public int count;
    }

    public struct xal_device_t
    {
        /// <summary>
        /// FunctionPtr marshaling turns each native function pointer into a callable delegate when
        /// the struct is read with Marshal.PtrToStructure.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public DeviceDetroy Destroy;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public DeviceFlags Flags;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public DeviceId Id;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public DeviceName Name;
    }
}
