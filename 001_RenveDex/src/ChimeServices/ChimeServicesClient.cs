/*
 * Wraps the native Chime client library. Construction fills static delegate fields, packs them
 * with a service configuration into unmanaged structures, and passes them to chime_client_init.
 * The resulting handle and function table are shared with the chat, meeting and optional bot
 * clients. Native code calls back into the static Juggernaut methods to subscribe, unsubscribe,
 * publish and read the session ID, and juggHandles maps each subscribed channel to the handler
 * registered with the Juggernaut. Native log lines are queued onto a dedicated dispatcher thread.
 * All handles and clients are static, so every instance shares them, and Dispose tears them down
 * under a lock.
 */
using RenveDex.Bot;
using RenveDex.Chat;
using RenveDex.Helpers;
using RenveDex.Instrumentation;
using RenveDex.Managers;
using RenveDex.Managers.Juggernaut;
using RenveDex.Meetings;
using RenveDex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using System.Threading;
using System.Windows.Threading;

// Chime Services API Class.
// Handles general API interfacing with other ChimeSDK modules
namespace RenveDex.ChimeServices
{
    public class ChimeServicesClient
    {
        /// <summary>
        /// Delegates handed to native code are kept in static fields so they stay reachable, and
        /// are not garbage collected, for as long as native code can still call them.
        /// </summary>
        private static RenveDex.Helpers.ProxyHelper.proxy_params_for_url_func proxyParamsForUrlCallback;
        private static RenveDex.Helpers.ProxyHelper.proxy_params_for_url_func_free proxyParamsForUrlFuncFreeCallback;

        /// <summary>
        /// Filled by chime_client_init; Dispose sets it back to IntPtr.Zero before destroying the
        /// native client.
        /// </summary>
        static IntPtr _clientHandle;
        static IntPtr _juggHandle;
        static IntPtr _configHandle;
        static IntPtr _chime_events_callback;
        static RenveDex.Chat.ChatClient _chatClient;
        static RenveDex.Meetings.MeetingClient _meetingClient;
        static RenveDex.Bot.BotClient _botClient;
        static JuggernautSubscribe juggSub;
        static JuggernautUnsubscribe juggUnsub;
        static JuggernautSendRawMessage juggPub;
        static JuggernautGetSessionId juggGetSessionId;
        static JuggernautDestroy juggDestroy;
        static log_callback_t loggingCallback;
        static Instrumentation.InstrumentationClient instrumentation;
        /// <summary>
        /// Both timeouts are copied into the native configuration in milliseconds.
        /// </summary>
        private const int REQUEST_TIMEOUT_MS = 15000;
        private const int CONNECT_TIMEOUT_MS = 5000;
        [DllImport("amazon.chime.client.dll", EntryPoint = "chime_client_init", CallingConvention = CallingConvention.Cdecl)]
        private static extern int chime_client_init(ref IntPtr handle, IntPtr juggernaut, IntPtr config, IntPtr chime_event_callbacks);


        // Public Properties.
        internal IntPtr ClientHandle { get { return _clientHandle; } }
        internal IntPtr ConfigHandle { get { return _configHandle; } }

        /// <summary>
        /// Function table read from the native client handle in Init; its members are called with
        /// _clientHandle, so they act on whatever handle is current at the time of the call.
        /// </summary>
        static chime_client_t client;

        /// <summary>
        /// Gets the Chat Client.
        /// </summary>
        /// <value>The chat client.</value>
        public ChatClient ChatClient
        {
            get { return _chatClient; }
        }

        public MeetingClient MeetingClient
        {
            get { return _meetingClient; }
        }

        public BotClient BotClient
        {
            get { return _botClient; }
        }

        /// <summary>
        /// Serialises Dispose. disposed is static and Init resets it to false, so a client built
        /// after an earlier one was disposed can be disposed again.
        /// </summary>
        private static readonly Object _lockClientHandle = new Object();
        private static volatile bool disposed = false;

        #region CONSTRUCTORS
        // Initialise the Chime ServicesManager
        public ChimeServicesClient(string config, bool initBotClient)
        {
            Init(config, initBotClient);
            LogManager.Instance.LogInfo(string.Format("ChimeServicesClient:: created and inited"));
        }

        private void Init(string config, bool initBotClient)
        {
            loggingCallback = ChimeClientLogCallback;
            juggSub = ChimeClientJuggSubscribe;
            juggUnsub = ChimeClientJuggUnSubscribe;
            juggPub = ChimeClientJuggPublish;
            juggGetSessionId = ChimeClientJuggGetSessionId;
            juggDestroy = ChimeClientJuggDestroy;
            proxyParamsForUrlCallback = ProxyManager.loggingWrapper;
            proxyParamsForUrlFuncFreeCallback = ProxyManager.loggingWraperFree;
            // The delegate fields above must be set first, because GetJuggHandle and
            // GetConfigHandle copy them into the unmanaged structures, which would otherwise carry
            // null callbacks.
            _juggHandle = GetJuggHandle();
            _configHandle = GetConfigHandle(config);
            _chime_events_callback = GetCallacksHandle();
            int result = chime_client_init(ref _clientHandle, _juggHandle, _configHandle, _chime_events_callback);
            // Throws ApplicationException on any code other than OK or NOT_IMPLEMENTED, so no
            // sub-client is created after a failed init.
            HandleResult(result);

            // Reads the native chime_client_t structure at the handle; the chat, meeting and bot
            // clients each receive this structure together with both handles.
            client = (chime_client_t)Marshal.PtrToStructure(_clientHandle, typeof(chime_client_t));
            _chatClient = new RenveDex.Chat.ChatClient(client, _clientHandle, _configHandle);
            _meetingClient = new RenveDex.Meetings.MeetingClient(client, _clientHandle, _configHandle);
            if (initBotClient)
            {
                _botClient = new BotClient(client, _clientHandle, _configHandle);
            }
            disposed = false;
        }
        #endregion

        #region Juggernaut Methods
        static readonly object _lockJuggDict = new object();
        /// <summary>
        /// Maps each subscribed channel to the handler object returned by AddChannelActionRaw;
        /// guarded by _lockJuggDict because the subscribe, unsubscribe and destroy callbacks all
        /// read and change it.
        /// </summary>
        static Dictionary<string, object> juggHandles = new Dictionary<string, object>();

        /// <summary>
        /// Writes the session ID as ASCII bytes into the native buffer and returns its byte length,
        /// or 0 when there is no session ID. If the buffer is too small, nothing is copied but the
        /// needed length is still returned: a 40-byte ID with max_size 32 returns 40 and leaves the
        /// buffer untouched. No terminating zero byte is added.
        /// </summary>
        static int ChimeClientJuggGetSessionId(IntPtr juggernaut, IntPtr session_Id, uint max_size)
        {
            string sessionId = JuggernautManager.Instance.SessionID;

            if (string.IsNullOrWhiteSpace(sessionId))
            {
                LogManager.Instance.LogError("ChimeServicesClient::ChimeClientJuggGetSessionId : JuggernautManager.Instance.SessionID is null");
                return 0;
            }

            byte[] ptr = System.Text.Encoding.ASCII.GetBytes(sessionId);
            int len = ptr.Length;
            if (max_size < len)
            {
                LogManager.Instance.LogError(string.Format("ChimeServicesClient::ChimeClientJuggGetSessionId : session ID exceeds unmanaged max_size of {0}", max_size.ToString()));
                return len;
            }
            Marshal.Copy(ptr, 0, session_Id, ptr.Length);
            LogManager.Instance.LogInfo("ChimeServicesClient::ChimeClientJuggGetSessionId : Session ID set.");
            return len;
        }

        /// <summary>
        /// Forwards a native publish request to the Juggernaut, and returns 0 whether or not a
        /// Juggernaut was available.
        /// </summary>
        static int ChimeClientJuggPublish(IntPtr juggernaut, string channel, string message)
        {
            LogManager.Instance.LogInfo("ChimeServicesClient::ChimeClientJuggPublish - channel ", channel);
            IJuggernaut jugg;
            if (JuggernautManager.Instance.TryGetJuggernaut(out jugg))
            {
                jugg.PublishMessage(channel, message);
            }
            return 0;
        }
        #endregion

        // result handler
        void HandleResult(int result, Action<string, int> failure = null)
        {
            // NOT_IMPLEMENTED counts as success alongside OK. Any other code is logged, then
            // passed to failure when one is given, and otherwise thrown as ApplicationException;
            // the message carries both the number and the enum name.
            CHIME_RESULT result_enum = (CHIME_RESULT)result;
            switch (result_enum)
            {
                case CHIME_RESULT.CHIME_ERROR_OK:
                case CHIME_RESULT.CHIME_ERROR_NOT_IMPLEMENTED:
                    return;
                default:
                    {
                        var desc = String.Format("Error while executing Chime Client call... Error Code {0} - {1}.",
                            result.ToString(), result_enum);
                        LogManager.Instance.LogError(desc);
                        if (failure != null)
                        {
                            failure(desc, result);
                            return;
                        }
                        throw new ApplicationException(desc);
                    }
            }
        }


        #region Dispose

        public void Dispose()
        {
            LogManager.Instance.LogInfo("Disposing ChimeServicesClient explicitly...");
            // Explicit disposal passes true, so the chat, bot and meeting clients are disposed as
            // well.
            Dispose(true);

            //Suppress the finaliser which will be called to clean up resources! 
            //Maked garbage collection more efficient.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {

            // Runs under the lock, and does nothing further once disposed is set, until Init
            // resets it.
            lock (_lockClientHandle)
            {
                LogManager.Instance.LogInfo("ChimeServicesClient:: acquired lock");
                // Check to see if Dispose has already been called.
                if (disposed)
                {
                    LogManager.Instance.LogInfo("ChimeServicesClient:: already disposed, do nothing");
                    return;
                }

                if (_clientHandle != IntPtr.Zero)
                {
                    // The handle is cleared before DestroyChimeServicesClient runs, so
                    // IsFeatureEnabled and SetSessionToken pass IntPtr.Zero from then on instead
                    // of the destroyed handle.
                    var temp = _clientHandle;
                    _clientHandle = IntPtr.Zero;
                    LogManager.Instance.LogInfo("ChimeServicesClient:: about to destory");
                    client.DestroyChimeServicesClient(temp);
                }
                // Instrumentation is disposed on both paths; the managed sub-clients below only
                // when disposing is true, since the finalizer passes false.
                if (instrumentation != null)
                {
                    instrumentation.Dispose();
                }

                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                // Dispose any other managed resources.

                if (disposing)
                {
                    if (_chatClient != null)
                        _chatClient.Dispose();

                    if (_botClient != null)
                        _botClient.Dispose();

                    if (_meetingClient != null)
                        _meetingClient.Dispose();
                }

                // Note disposing has been done.
                disposed = true;
                LogManager.Instance.LogInfo("ChimeServicesClient:: finish setting disposed to true and _clientHandle to IntPtr.Zero");
            }
        }

        public bool IsFeatureEnabled(chime_client_feature_t feature)
        {
            // Queries the native client through the function table with the current handle.
            return client.IsFeatureEnabled(_clientHandle, feature);

        }

        public bool IsBotFeatureEnabled()
        {
            // Bot support is judged solely by the INCOMING_WEBHOOK feature flag.
            return IsFeatureEnabled(chime_client_feature_t.INCOMING_WEBHOOK);
        }

        public void SetSessionToken(string token)
        {
            LogManager.Instance.LogInfo(String.Format("ChimeServicesClient::SetSessionToken"));
            string cookieName = string.Format("{0}=", ConfigManager.AppSettings.TokenCookieName);
            // Adds the cookie-name prefix only when it is missing. With cookie name tok, the token
            // abc becomes tok=abc, while tok=abc is passed through unchanged.
            if (!token.StartsWith(cookieName))
            {
                token = string.Format("{0}{1}", cookieName, token);
            }
            client.SetSessionToken(_clientHandle, token);
        }

        IntPtr GetJuggHandle()
        {
            // Packs the five Juggernaut delegates into a juggernaut_t and returns the pointer
            // NativeHelper.ConvertStructToPtr makes from it. The delegate fields must already be
            // assigned, which Init ensures.
            var jugg = new juggernaut_t();
            jugg.Subscribe = juggSub;
            jugg.Unsubscribe = juggUnsub;
            jugg.SendRawMessage = juggPub;
            jugg.GetSessionId = juggGetSessionId;
            jugg.Destroy = juggDestroy;
            return NativeHelper.ConvertStructToPtr(typeof(juggernaut_t), jugg);
        }

        static IntPtr GetConfigHandle(string config)
        {
            // A signed-in user with a device gets profile, channel, token and device fields;
            // without both, the anonymous branch sets those fields to empty strings. A signed-in
            // user with no chat endpoint URI makes this return IntPtr.Zero, before any
            // instrumentation is created.
            var clientConfig = new client_config_t();

            string version = Environment.OSVersion.VersionString;
            string appVersion = SystemHelper.AppVersion;
            // Joins the OS version string and the app version after a Windows_ prefix.
            clientConfig.user_agent = String.Format("Windows_{0}_{1}", version, appVersion);
            clientConfig.service_configuration = config;
            clientConfig.log_callback = loggingCallback;
            clientConfig.verify_ssl = 1;
            clientConfig.thread_pool_size = 5;

            var device = UserManager.Instance.GetDevice();
            var user = UserManager.Instance.GetUser();

            if (user != null && device != null)
            {
                if (EndpointManager.Instance.GetUri(Endpoint.CHAT) == null)
                {
                    LogManager.Instance.LogError("ChimeServicesClient::GetConfigHandle, Failed to get chat endpoint");
                    return IntPtr.Zero;
                }

                clientConfig.profile_id = user.Id;

                // For a user ID u1 the profile channel is profile!u1.
                clientConfig.profile_channel = String.Format("profile!{0}", user.Id);
                // Token uses the same cookie-name=value form that SetSessionToken produces.
                clientConfig.token = string.Format("{0}={1}", ConfigManager.AppSettings.TokenCookieName, CredentialsManager.Instance.GetCredentials());
                clientConfig.device_id = device.Id;
                clientConfig.device_channel = device.Channel;
            }
            else
            {
                LogManager.Instance.LogInfo("ChimeServicesClient: AnonymousChatURI=", ConfigManager.AppSettings.AnonymousChatURI);
                // Constructing the Uri throws if AnonymousChatURI is not a valid absolute URI,
                // which stops client setup at this point.
                var uri = new Uri(ConfigManager.AppSettings.AnonymousChatURI);
                clientConfig.device_channel = "";
                clientConfig.device_id = "";
                clientConfig.profile_id = "";
                clientConfig.token = "";
            }
            clientConfig.end_marker = 0xDEADBEEF;

            clientConfig.proxy_host = ProxyHelper.ProxyServer;
            clientConfig.proxy_port = (uint)ProxyHelper.ProxyPortNumber;


            clientConfig.request_timeout_ms = REQUEST_TIMEOUT_MS;
            clientConfig.connect_tmeout_ms = CONNECT_TIMEOUT_MS;

            // A new InstrumentationClient is created on every call and stored in the static field
            // that Dispose later disposes; its native handle goes into the configuration.
            instrumentation = new InstrumentationClient("AudioClient.dll", "messaging");
            clientConfig.instrumentation_client = instrumentation.instrumentation_client_handle;
            // The proxy lookup and free delegates were stored in static fields by Init, which
            // keeps them reachable while native code holds them.
            clientConfig.proxy_cb = proxyParamsForUrlCallback;
            clientConfig.proxy_free_cb = proxyParamsForUrlFuncFreeCallback;
            clientConfig.send_low_level_request_metrics = 1;
            return NativeHelper.ConvertStructToPtr(typeof(client_config_t), clientConfig);

        }

        static void ChimeClientJuggDestroy(IntPtr juggernaut)
        {
            
            LogManager.Instance.LogInfo("ChimeServicesClient:: about to unsubscribe orphan channels");
            // Keys are copied to a list so entries can be removed while looping. Each key is
            // looked up again under the lock, because an unsubscribe may have removed it in the
            // meantime. If no Juggernaut is available, the handlers stay in the dictionary.
            var keys = juggHandles.Keys.ToList();
            if (keys != null && keys.Count > 0)
            {
                if (JuggernautManager.Instance.TryGetJuggernaut(out IJuggernaut jugg))
                {
                    foreach (string channel in keys)
                    {
                        LogManager.Instance.LogInfo("ChimeServicesClient::ChimeClientJuggUnSubscribe channel ", channel);
                        object action = null;
                        lock (_lockJuggDict)
                        {
                            if (juggHandles.TryGetValue(channel, out action))
                            {
                                LogManager.Instance.LogInfo("ChimeServicesClient::ChimeClientJuggUnSubscribe removing jugg event handler");
                                jugg.RemoveChannelAction(action);
                                juggHandles.Remove(channel);
                            }

                        }
                    }
                }
            }

        }

        /// <summary>
        /// Removes the handler stored for the channel. The callback and context are only logged,
        /// since handlers are keyed by channel alone. Returns 0 even when the channel was not
        /// subscribed.
        /// </summary>
        static int ChimeClientJuggUnSubscribe(IntPtr juggernaut, string channel, IntPtr callback, IntPtr context)
        {
            LogManager.Instance.LogInfo("ChimeServicesClient::ChimeClientJuggUnSubscribe channel ", channel, ", callback ptr ", callback.ToString(), ", context ptr ", context.ToString());
            IJuggernaut jugg;
            if (JuggernautManager.Instance.TryGetJuggernaut(out jugg))
            {
                object action = null;
                lock (_lockJuggDict)
                {
                    if (juggHandles.TryGetValue(channel, out action))
                    {
                        LogManager.Instance.LogInfo("ChimeServicesClient::ChimeClientJuggUnSubscribe removing jugg event handler with context ", context.ToString());

                        jugg.RemoveChannelAction((IJuggernautEventHandler)action);
                        juggHandles.Remove(channel);
                    }

                }
            }
            return 0;
        }

        /// <summary>
        /// Rejects blank channels with CHIME_ERROR_INVALID_JUGGERNAUT_EVENT. A channel already in
        /// juggHandles is only logged, so a second subscription with a different callback keeps the
        /// first one. Returns OK also when no Juggernaut is available, in which case nothing is
        /// registered.
        /// </summary>
        static int ChimeClientJuggSubscribe(IntPtr juggernaut, string channel, IntPtr callback, IntPtr context)
        {
            if (string.IsNullOrWhiteSpace(channel))
            {
                LogManager.Instance.LogWarning("ChimeServicesClient::ChimeClientJuggSubscribe - Provided channel is invalid, skip subscribing...");
                return (int)CHIME_RESULT.CHIME_ERROR_INVALID_JUGGERNAUT_EVENT;

            }
            lock (_lockJuggDict)
            {
                if (!juggHandles.ContainsKey(channel))
                {
                    LogManager.Instance.LogInfo("ChimeServicesClient::ChimeClientJuggSubscribe channel ", channel, ", callback ptr ", callback.ToString(), ", context ptr ", context.ToString());

                    IJuggernaut jugg;
                    if (JuggernautManager.Instance.TryGetJuggernaut(out jugg))
                    {
                        var action = jugg.AddChannelActionRaw(channel, (message) =>
                        {
                            // Each message is copied to a native UTF-8 buffer and the native
                            // function pointer is wrapped as push_message_callback_t. The buffer
                            // is freed right after the call returns, so native code must not keep
                            // message_ptr beyond the callback.
                            IntPtr message_ptr = NativeHelper.NativeUtf8FromString(message);
                            push_message_callback_t callm = (push_message_callback_t)Marshal.GetDelegateForFunctionPointer(callback, typeof(push_message_callback_t));

                            callm(channel, message_ptr, context);
                            Marshal.FreeHGlobal(message_ptr);
                        });
                        juggHandles.Add(channel, action);

                    }
                }
                else
                {
                    LogManager.Instance.LogWarning("ChimeServicesClient::ChimeClientJuggSubscribe channel already exists - ", channel);
                }
            }
            return (int)CHIME_RESULT.CHIME_ERROR_OK;
        }

        public static void ChimeClientLogCallback(int verbosity, string mess)
        {
            // The Win32 thread ID of the native calling thread is captured before queuing.
            var message = string.Format("ChimeSDK ({0})::{1}", NativeHelper.GetCurrentWin32ThreadId(), mess);
            chime_loglevel_t level = (chime_loglevel_t)verbosity;
            // BeginInvoke queues the write on loggingDispatchThread without waiting, so the native
            // caller returns before LogManager runs. FATAL is written as an error, and any
            // verbosity outside the four handled levels is dropped.
            loggingDispatchThread.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                switch (level)
                {
                    case chime_loglevel_t.CHIME_LOGGER_INFO:
                        LogManager.Instance.LogInfo(message);
                        break;
                    case chime_loglevel_t.CHIME_LOGGER_WARNING:
                        LogManager.Instance.LogWarning(message);
                        break;
                    case chime_loglevel_t.CHIME_LOGGER_ERROR:
                        LogManager.Instance.LogError(message);
                        break;
                    case chime_loglevel_t.CHIME_LOGGER_FATAL:
                        LogManager.Instance.LogError(message);
                        break;
                }
            }));

        }

        /// <summary>
        /// A single dispatcher thread shared by all instances, created when the class is first
        /// used.
        /// </summary>
        static EvmevoDispatcherThread loggingDispatchThread = new EvmevoDispatcherThread("LoggingDispatchThread", System.Threading.ThreadPriority.Normal);

        private void ChimeEventsDetroy(IntPtr handle)
        {
            // do nothing
        }

        private static IntPtr GetCallacksHandle()
        {
            // Sets the status handler on the shared static callbacks structure, which keeps the
            // delegate referenced, and returns the pointer made from it.
            callbacks.status_handler = ChimeStatusHandler;
            return NativeHelper.ConvertStructToPtr(typeof(chime_event_callbacks_t), callbacks);
        }

        static chime_event_callbacks_t callbacks = new chime_event_callbacks_t();


        private static void ChimeStatusHandler(int result, string status_message, IntPtr context)
        {
            // Every status change is logged, but only result 300 triggers Token.Refresh, with no
            // retry action or failure handler.
            LogManager.Instance.LogInfo("ChimeServicesClient::StatusHandler; Status change notification: ", result, " - ", status_message);
            // refresh client token
            if (result == 300)
            {
                Token.Refresh(null, null);
            }
        }

        #endregion

        #region Destructor
        ///<summary>
        ///Class Destructor.
        ///</summary>
        ~ChimeServicesClient()
        {
            // Passes false, so only the native handle and instrumentation are released, not the
            // managed sub-clients.
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Pairs a retryable call with its failure handler, an ID and a client UUID string.
        /// </summary>
        private class ChimeServicesActionCallBackBase
        {
            public Func<int> Action;
            public Action<string, int> Failure;
            public System.Guid Id;
            public string ClientUUID;

            public ChimeServicesActionCallBackBase(Action<string, int> failure, Guid guid, string clientUUID)
            {
                Action = null;
                Failure = failure;
                Id = guid;
                ClientUUID = clientUUID;
            }

            public bool CheckForRefresh(CHIME_RESULT status)
            {
                // On an invalid session token with a pending action, both the action and the
                // failure handler go to Token.Refresh. Action is then cleared, so a second
                // invalid-token result returns false instead of refreshing again.
                if (status == CHIME_RESULT.CHIME_ERROR_INVALID_SESSION_TOKEN && Action != null)
                {
                    Models.Token.Refresh(Action, Failure);
                    Action = null;
                    return true;
                }
                return false;
            }
            public static int GetArgsHashCode(params object[] argsArray)
            {
                // Returns -1 for a null or empty array. Null items are skipped, so (null, x)
                // hashes like (x) and an all-null array gives 17. For items hashing to 1 and 2:
                // 17*23+1=392, then 392*23+2=9018; unchecked lets large values wrap instead of
                // throwing.
                if (argsArray == null || argsArray.Length == 0)
                {
                    return -1;
                }

                unchecked
                {
                    int hash = 17;
                    for (int index = 0; index < argsArray.Length; index++)
                    {
                        object item = argsArray[index];
                        if (item == null)
                        {
                            continue;
                        }
                        hash = hash * 23 + item.GetHashCode();
                    }

                    return hash;
                }
            }
        }
    }
}
