/*
 * Defines the interop surface of the native services client: the CHIME_RESULT status codes, the
 * Cdecl delegates, and sequential 4-byte-packed structs that mirror native tables. chime_client_t
 * and juggernaut_t are tables of function pointers that take the native handle first.
 * chime_client_t returns messaging, meetings and bot client handles through ref parameters and
 * offers a matching destroy entry for each. client_config_t carries the startup settings in
 * fixed-size inline buffers. chime_event_callbacks_t bundles managed handlers for native code to
 * call back. Any change to field order, type or size shifts every later offset and breaks the
 * native side.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.ChimeServices
{
    /// <summary>
    /// Codes fall into bands. 0 is success, and 1 to 23 are general errors, with 24 to 199 reserved
    /// up to GLOBAL_ERRORS_END. 300 to 302 concern the session and client, 499 to 518 are core
    /// request errors, 519 to 524 are service responses, and 999 closes the common band. 1000, 2000
    /// and 4000 mark where the messaging, meetings and bot ranges begin, and 3000 to 3004 are
    /// utility lookup errors. A number native code returns that is not listed here still casts to
    /// this enum, but as an unnamed value.
    /// </summary>
    public enum CHIME_RESULT
    {
        CHIME_ERROR_OK = 0,
        CHIME_ERROR_FAILED = 1,
        CHIME_ERROR_NOT_IMPLEMENTED = 2,
        CHIME_ERROR_INVALID_ARGUMENT = 3,
        CHIME_ERROR_NULL_HANDLE = 4,
        CHIME_ERROR_CLIENT_UNINITIALIZED = 5,
        CHIME_ERROR_NULL_CALLBACK = 6,
        CHIME_ERROR_INVALID_ARGUMENT_JUGGERNAUT_REQUIRED = 7,
        // Invalid argument provided for client_config_t structure
        CHIME_ERROR_INVALID_ARGUMENT_CLIENT_CONFIG_REQUIRED = 8,
        CHIME_ERROR_INVALID_ARGUMENT_CLIENT_CONFIG_HAS_INVALID_END_MARKER = 9,
        CHIME_ERROR_INVALID_ARGUMENT_DEVICE_CHANNEL_REQUIRED = 10,
        CHIME_ERROR_INVALID_ARGUMENT_PROFILE_ID_REQUIRED = 11,
        CHIME_ERROR_INVALID_ARGUMENT_MESSAGING_ENDPOINT_REQUIRED = 12,
        CHIME_ERROR_INVALID_ARGUMENT_TOKEN_REQUIRED = 13,
        CHIME_ERROR_INVALID_ARGUMENT_INSTRUMENTATION_CLIENT_REQUIRED = 14,
        CHIME_ERROR_SSL_VERIFICATION_REQUIRED = 15,
        CHIME_ERROR_SERVICE_CONFIGURATION_REQUIRED = 16,
        CHIME_ERROR_MEETINGS_CONFIGURATION_REQUIRED = 17,
        CHIME_ERROR_SHUTTING_DOWN = 18,
        // Added for deprecation of messaging endpoint
        CHIME_ERROR_INVALID_ARGUMENT_MESSAGING_ENDPOINT_DEPRECATED = 19,
        // Channel message failed to process because the payload is invalid
        CHIME_ERROR_INVALID_JUGG_PAYLOAD = 20,
        // Channel message failed to process because a callback argument is required to process mobile push messages
        CHIME_ERROR_NULL_MOBILE_PUSH_PAYLOAD = 21,
        // Channel message failed to process because session_id has errors
        CHIME_ERROR_JUGG_SESSION_ID_ERROR = 22,
        CHIME_ERROR_INVALID_JUGGERNAUT_EVENT = 23,
        // Reserved 24-199
        CHIME_ERROR_GLOBAL_ERRORS_END = 199,
        CHIME_ERROR_INVALID_SESSION_TOKEN = 300,
        CHIME_ERROR_AUTHORIZATION = 301,
        CHIME_ERROR_CLIENT_UPGRADE_REQUIRED = 302,
        CHIME_ERROR_CORE_INCOMPLETE_SIGNATURE = 499,
        CHIME_ERROR_CORE_INTERNAL_FAILURE = 500,
        CHIME_ERROR_CORE_INVALID_ACTION = 501,
        CHIME_ERROR_CORE_INVALID_CLIENT_TOKEN_ID = 502,
        CHIME_ERROR_CORE_INVALID_PARAMETER_COMBINATION = 503,
        CHIME_ERROR_CORE_INVALID_QUERY_PARAMETER = 504,
        CHIME_ERROR_CORE_INVALID_PARAMETER_VALUE = 505,
        CHIME_ERROR_CORE_REQUIRED_ACTION = 506,
        CHIME_ERROR_CORE_REQUIRED_AUTHENTICATION_TOKEN = 507,
        CHIME_ERROR_CORE_REQUIRED_PARAMETER = 508,
        CHIME_ERROR_CORE_OPT_IN_REQUIRED = 509,
        CHIME_ERROR_CORE_REQUEST_EXPIRED = 510,
        CHIME_ERROR_CORE_SERVICE_UNAVAILABLE = 511,
        CHIME_ERROR_CORE_THROTTLING = 512,
        CHIME_ERROR_CORE_VALIDATION = 513,
        CHIME_ERROR_CORE_ACCESS_DENIED = 514,
        CHIME_ERROR_CORE_RESOURCE_NOT_FOUND = 515,
        CHIME_ERROR_CORE_UNRECOGNIZED_CLIENT = 516,
        CHIME_ERROR_CORE_MALFORMED_QUERY_STRING = 517,
        CHIME_ERROR_CORE_NETWORK_CONNECTION = 518,
        // Service response codes.
        // note: this does not include response codes for messaging services, which are shared with the messaging api
        CHIME_ERROR_SERVICE_BAD_REQUEST = 519,
        CHIME_ERROR_SERVICE_FORBIDDEN = 520,
        CHIME_ERROR_SERVICE_NOT_FOUND = 521,
        CHIME_ERROR_SERVICE_PAY_LOAD_TOO_LARGE = 522,
        CHIME_ERROR_SERVICE_RESOURCE_ALREADY_EXISTS = 523,
        CHIME_ERROR_SERVICE_UNAUTHORIZED = 524,

        CHIME_ERROR_SERVICE_COMMON_LAST_RESERVED = 999,
        /// <summary>
        /// Numbers from 1000 to 1999 lie between this value and the meetings start at 2000.
        /// </summary>
        CHIME_MESSAGING_ERROR_START = 1000,
        CHIME_MEETINGS_ERROR_START = 2000,
        CHIME_ERROR_UTIL_SRV_RECORD_QUERY_ERROR = 3000,
        CHIME_ERROR_UTIL_SRV_RESOURCE_RECORD_PROCESS_ERROR = 3001,
        CHIME_ERROR_UTIL_SRV_RECORD_NO_RESULTS = 3002,
        CHIME_ERROR_UTIL_GETADDRINFO_FAILED = 3003,
        CHIME_ERROR_UTIL_NO_VALID_REGIONAL_ADDRESS_FOUND = 3004,
        CHIME_BOTS_ERROR_START = 4000,
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChimeServiceGetMessagingClient(IntPtr peer, ref IntPtr meetings_handle, IntPtr meetings_config, IntPtr event_callbacks);

    /// <summary>
    /// This signature is used for the Destroy field of chime_event_callbacks_t and takes a single
    /// handle.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ChimeServicesEventCallbacksDestroy(IntPtr handle);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int DestroyBotClient(IntPtr peer, IntPtr bot_handle);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int DestroyChimeServicesClient(IntPtr peer);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int DestroyMeetingsClient(IntPtr peer, IntPtr meetingClient_handle);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int DestroyMessagingClient(IntPtr peer, IntPtr messaging_handle);

    /// <summary>
    /// A bool return is marshaled by default as a 4-byte value, where any non-zero value reads as
    /// true.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate bool FeatureEnabled(IntPtr peer, chime_client_feature_t feature);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int GetBotClient(IntPtr peer, ref IntPtr bot_handle, IntPtr bot_config, IntPtr bot_event_callbacks);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int GetMeetingsClient(IntPtr peer, ref IntPtr meetingClient_handle, IntPtr meeting_config, IntPtr meeting_event_callbacks);

    /// <summary>
    /// GetMessagingClient, GetMeetingsClient and GetBotClient follow one pattern: peer is the
    /// client handle, the new handle is written back through the ref parameter, and the int return
    /// reports status. Each Get has a Destroy that takes the same peer and the handle it returned.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int GetMessagingClient(IntPtr peer, ref IntPtr messaging_handle, IntPtr messaging_config, IntPtr messaging_event_callbacks);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void JuggernautDestroy(IntPtr juggernaut);

    /// <summary>
    /// The session id is written into a caller-provided buffer at session_Id whose capacity is
    /// max_size bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int JuggernautGetSessionId(IntPtr juggernaut, IntPtr session_Id, uint max_size);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int JuggernautSendRawMessage(IntPtr juggernaut, [MarshalAs(UnmanagedType.LPStr)]string channel, [MarshalAs(UnmanagedType.LPStr)]string message);

    /// <summary>
    /// The callback is passed as a raw pointer, so a managed delegate must be converted with
    /// Marshal.GetFunctionPointerForDelegate and kept referenced while subscribed. Unsubscribe
    /// takes the same channel, callback and context.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int JuggernautSubscribe(IntPtr juggernaut, [MarshalAs(UnmanagedType.LPStr)]string channel, IntPtr callback, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int JuggernautUnsubscribe(IntPtr juggernaut, [MarshalAs(UnmanagedType.LPStr)]string channel, IntPtr callback, IntPtr context);

    /// <summary>
    /// The token is converted to an ANSI string only for the duration of the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int SetSessionToken(IntPtr peer, [MarshalAs(UnmanagedType.LPStr)]string token);

    /// <summary>
    /// CHIME_CLIENT_FEATURE_LAST equals the number of features listed before it, here 1. New
    /// members go before it, and it is renumbered to keep that count.
    /// </summary>
    public enum chime_client_feature_t
    {
        // Server side webhook feature
        INCOMING_WEBHOOK = 0,
        // Internally used to check number of feature, All new features need to be added before this feature.
        CHIME_CLIENT_FEATURE_LAST = 1,
    }

    /// <summary>
    /// Each slot is read by position from the native function table, so the field order must match
    /// it exactly. Each delegate obtained from a slot wraps a native function that takes the client
    /// handle as peer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct chime_client_t
    {
        public GetMessagingClient GetMessagingClient;

        public DestroyMessagingClient DestroyMessagingClient;

        public GetMeetingsClient GetMeetingsClient;

        public DestroyMeetingsClient DestroyMeetingsClient;

        public DestroyChimeServicesClient DestroyChimeServicesClient;

        public SetSessionToken SetSessionToken;

        public GetBotClient GetBotClient;

        public DestroyBotClient DestroyBotClient;

        public FeatureEnabled IsFeatureEnabled;
    }

    /// <summary>
    /// Marshaling this struct does not keep its delegates alive, so each handler must stay
    /// referenced while native code may call it. Every handler type here ends with a context
    /// pointer argument.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct chime_event_callbacks_t
    {
        public IntPtr context;

        public chime_status_handler_t status_handler;

        public ChimeServicesEventCallbacksDestroy Destroy;

        /// Return Type: void
        ///token: char*
        ///context: void*
        public chime_session_token_ready_callback_t session_token_refresh_handler;

        /// <summary>
        /// This reuses the status handler shape, so a failed refresh reports an int code and a
        /// message.
        /// </summary>
        public chime_status_handler_t session_token_refresh_failed_handler;

        public push_connection_status_callback_t connection_status_handler;
    }
    /// <summary>
    /// Values descend with severity. For example, a threshold of level &lt;= 3 keeps FATAL (1),
    /// ERROR (2) and WARNING (3) and drops INFO (4), DEBUG (5) and TRACE (6).
    /// </summary>
    public enum chime_loglevel_t
    {
        CHIME_LOGGER_TRACE = 6,
        CHIME_LOGGER_DEBUG = 5,
        CHIME_LOGGER_INFO = 4,
        CHIME_LOGGER_WARNING = 3,
        CHIME_LOGGER_ERROR = 2,
        CHIME_LOGGER_FATAL = 1
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void chime_session_token_ready_callback_t([MarshalAs(UnmanagedType.LPStr)] string token, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void chime_status_handler_t(int status_code, [MarshalAs(UnmanagedType.LPStr)] string status_message, IntPtr context);

    /// <summary>
    /// Each string is an inline ByValTStr buffer whose SizeConst includes the terminating null.
    /// user_agent therefore holds up to 127 characters, endpoint 254, token 8191 and proxy_password
    /// 63, and longer values are truncated. Because the 8192-byte token sits inline, the struct
    /// spans several kilobytes and is copied whole when marshaled. end_marker comes last, so any
    /// layout mismatch shows up in its offset; CHIME_RESULT has a code named for an invalid end
    /// marker.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct client_config_t
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string user_agent;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string scheme;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string endpoint;

        public uint thread_pool_size;

        /// <summary>
        /// This delegate is marshaled as a bare function pointer, so it must outlive every native
        /// call that might log through it.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public log_callback_t log_callback;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8192)]
        public string token;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        public string profile_id;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        public string profile_channel;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        public string profile_presence_channel;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        public string device_id;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        public string device_channel;

        public uint proxy_port;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string proxy_host;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string proxy_username;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string proxy_password;
        public uint max_connections;
        public Int32 request_timeout_ms;
        public Int32 connect_tmeout_ms;
        public Int32 verify_ssl;
        public Int32 follow_redirects;
        public Int32 max_request_retries;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string ca_path;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string ca_file;
        public IntPtr instrumentation_client;

        /// <summary>
        /// proxy_cb and proxy_free_cb form a pair, and the same lifetime rule applies to both.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public RenveDex.Helpers.ProxyHelper.proxy_params_for_url_func proxy_cb;

        [MarshalAs(UnmanagedType.FunctionPtr)]
        public RenveDex.Helpers.ProxyHelper.proxy_params_for_url_func_free proxy_free_cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string service_configuration;

        /// Return Type: unsigned int
        public uint send_low_level_request_metrics;

        /// Return Type: unsigned int
        public uint websocket_poll_interval_ms;

        /// Return Type: unsigned int
        public uint websocket_ping_pong_interval_ms;

        /// Return Type: unsigned int
        public uint websocket_max_pending_pong;

        /// Return Type: unsigned int
        public uint use_session_token_manager;

        /// Return Type: unsigned int
        public uint end_marker;
    }

    /// <summary>
    /// This holds five function pointers. Each takes the juggernaut handle first, and Destroy
    /// releases that handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct juggernaut_t
    {
        public JuggernautSubscribe Subscribe;

        public JuggernautUnsubscribe Unsubscribe;

        public JuggernautSendRawMessage SendRawMessage;

        public JuggernautGetSessionId GetSessionId;

        public JuggernautDestroy Destroy;
    }

    /// <summary>
    /// verbosity arrives as a plain int. message is copied into a managed string that is valid
    /// beyond the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void log_callback_t(int verbosity, [MarshalAs(UnmanagedType.LPStr)] string message);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void push_connection_status_callback_t(RenveDex.Chat.push_connection_status_t status, string error_message, IntPtr context);

    /// <summary>
    /// The channel name is copied as a string, while the payload stays a raw pointer for the
    /// handler to read.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void push_message_callback_t([MarshalAs(UnmanagedType.LPStr)] string channel, IntPtr message_payload, IntPtr context);
}
