/*
 * Keeps one Socket.IO push connection for channel subscriptions. The Client property creates the
 * connection lazily, and assigning null tears it down. Connect moves the state from disconnected
 * to connecting and opens the socket on a new thread; handlers wired in the Client setter then
 * move it to connected or back to disconnected. Disconnects and errors clear the client and call
 * scheduleReconnect, which arms a one-shot timer whose callback calls Connect again, using
 * randomized exponential delays and switching to a new endpoint after too many attempts. Removing
 * the last subscriber shuts the connection down.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using SocketIOClient;
using SocketIOClient.Messages;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Models;
using Client = SocketIOClient.Client;
using TextMessage = SocketIOClient.Messages.TextMessage;

namespace RenveDex.Managers.Juggernaut
{
    public class Juggernaut : BaseJuggernaut
    {

        #region Constants

        private const long MAX_RECONNECT_INTERVAL_SECONDS = 300; // Max 5 min of waiting between connect attempts
        private const int maxReconnectDelay = 30; // Ensure not to wait any longer than this many seconds
        private const int maxConnectAttempts = 5; // becomes 2^n*1000 for waiting delay for reconnection - for example, it will become 2^4*1000=16s when maxConnectAttempts is 5
        /// <summary>
        /// Used in schedule as base delay seconds = 2 raised to min(attempts, maxConnectAttempts -
        /// 1).
        /// </summary>
        private const int reconnectBase = 2; // base for delay

        #endregion

        #region Fields

        /// <summary>
        /// Generated once per instance and given to every client built here. It is also reported as
        /// SessionUUID, so it stays the same across reconnects of this object.
        /// </summary>
        private readonly string _juggernautUuid = Guid.NewGuid().ToString();
        private JuggernautConnectionState _state;
        /// <summary>
        /// Updated by each timer-driven reconnect and read here only for logging in
        /// scheduleReconnect.
        /// </summary>
        private DateTime lastConnectionAttempt = DateTime.UtcNow;
        private object reconnectTimerLock = new object();
        /// <summary>
        /// Counts timer-driven reconnect attempts and sets the exponential delay. Above
        /// maxConnectAttempts it triggers a request for a new endpoint. ResetReconnectTimer sets it
        /// back to zero, including after a successful connect.
        /// </summary>
        private int connectAttempts;

        /// <summary>
        /// Error counters by type, bumped in the Error handler, reported on the next successful
        /// connect and then zeroed by ResetReconnectTimer.
        /// </summary>
        private int socketHandshakeAttempts;
        private int socketConnectionAttempts;

        /// <summary>
        /// True while the timer is armed for a pending reconnect, so a second scheduleReconnect
        /// does not rearm it. Cleared when the callback fires or the timer is reset.
        /// </summary>
        private bool isScheduledReconnect;
        /// <summary>
        /// Created lazily by scheduleReconnect as a one-shot timer whose period is Infinite.
        /// Disposed only through Dispose.
        /// </summary>
        private Timer reconnectTimer;

        /// <summary>
        /// Stamped by the State setter when leaving connected. The connect handler reports the time
        /// since then as DisconnectedTime in milliseconds.
        /// </summary>
        private DateTime disconnectedTime = DateTime.UtcNow;
        #endregion

        #region Public Constructors

        public Juggernaut() : base()
        {

            LogManager.Instance.LogInfo("Create instance of Juggernaut");
            // This is to just to make sure the Headers variable is references and a new one is created otherwise, if it is null 
            // it will never be constructed. This is what Mobile client does 
            Headers = new NameValueCollection();
            // Starting as disconnected lets the first Connect proceed, since Connect ignores calls
            // in any other state.
            State = JuggernautConnectionState.disconnected;

            // Both registrations are removed by UnregisterAll in Dispose.
            EventManager.Instance.Register<NetworkAvailabilityChangedEvent>(this, OnNetworkAvailabilityChanged);
            EventManager.Instance.Register<TokenRefreshedEvent>(this, OnTokenRefreshed);

        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Copied into a new collection each time a client is built, and the cookie and
        /// push-capability headers are added only to the copy, so this collection does not
        /// accumulate them.
        /// </summary>
        public NameValueCollection Headers { get; set; }

        public string Host { get; private set; }

        public int Port { get; private set; }

        public bool Secure { get; private set; }

        public string JuggernautUri { get; private set; }

        #endregion

        #region Event Handlers

        //Handle connection state on network availability
        //If connection is available and state is not connected, try to reconnect.
        //If connection is not available and status is not disconnected, disconnect.
        private void OnNetworkAvailabilityChanged(NetworkAvailabilityChangedEvent evt)
        {
            // Any state but connected, including connecting, asks for a reconnect.
            // scheduleReconnect itself does nothing unless the state is disconnected.
            if (evt.IsAvailable && State != JuggernautConnectionState.connected)
            {
                scheduleReconnect();
            }
            else if (!evt.IsAvailable && State != JuggernautConnectionState.disconnected) // change to not available        
            {
                // Leaving connected here stamps disconnectedTime in the State setter, so the next
                // successful connect reports the whole outage.
                State = JuggernautConnectionState.disconnected;

                LogManager.Instance.LogError("socketioclient errored");

                // We can't publish an event since we're disconnected. So instead we should dispatch the Disconnect event.
                LogManager.Instance.LogInfo("Send juggernaut disconnected event");
                EventManager.Instance.Send(new JuggernautDisconnectedEvent());
                var customEvents = new List<KeyValuePair<String, String>>()
                    {
                        new KeyValuePair<String, String>("Reason", "NetworkFailure")
                    };
                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.PushDisconnect, customEvents);

                // Let's not schedule a reconnect since we don't have network connectivity anyway
                Client = null; // Close the connection since we already logged reason
            }
        }

        private void OnTokenRefreshed(TokenRefreshedEvent evt)
        {
            // With force false, Reconnect returns unless the state is disconnected, so a live
            // connection is kept across a token refresh.
            Reconnect(false); // Don't need to force here, we just got a new token
        }

        #endregion
                                   
        #region Public Methods
        /// <summary>
        /// These message helpers build a JuggernautSerializationMessage for an action and one or
        /// more channels, then wrap its compact JSON in a Socket.IO text message.
        /// </summary>
        private object channelTypeObject(string type, string channel)
        {
            return new JuggernautSerializationMessage(type, channel);
        }
        private object channelsTypeObject(string type, string[] channels)
        {
            return new JuggernautSerializationMessage(type, channels);
        }
        private IMessage channelMessage(string action, string channel)
        {
            return new TextMessage(JsonConvert.SerializeObject(channelTypeObject(action, channel), Formatting.None));
        }
        private IMessage channelMessage(string action, string[] channels)
        {
            return new TextMessage(JsonConvert.SerializeObject(channelsTypeObject(action, channels), Formatting.None));
        }
        private IMessage subscribeMessage(string channel)
        {
            return channelMessage("subscribe", channel);
        }
        private IMessage resubscribeMessage(string[] channels)
        {
            return channelMessage("resubscribe", channels);
        }
        private IMessage unsubscribeMessage(string channel)
        {
            return channelMessage("unsubscribe", channel);
        }

        /// <summary>
        /// The subscriber count is checked before adding, so only the first handler triggers
        /// Connect. Connect has no effect unless the state is disconnected.
        /// </summary>
        public override object AddChannelAction(string channel, Action<string, string, string, Profile> action) 
        {
            if (subscribers.Count == 0)
            {
                // base.AddChannelAction will take care of subscribing to this channel after we connect.
                Connect();
            }
            return base.AddChannelAction(channel, action);
        }

        public override object AddChannelActionRaw(string channel, Action<string> action)
        {
            if (subscribers.Count == 0)
            {
                // base.AddChannelAction will take care of subscribing to this channel after we connect.
                Connect();
            }
            return base.AddChannelActionRaw(channel, action);
        }

        protected override void SubscribeToChannel(string channel, IJuggernautEventHandler handler)
        {
            // Sends only while connected. Channels added while connecting or disconnected are
            // covered by ResubscribeAllChannels in the connect handler.
            if ( State == JuggernautConnectionState.connected && !string.IsNullOrWhiteSpace(channel) ) {
                
                Client.Send(subscribeMessage(channel));
            }
        }

        private void ResubscribeAllChannels()
        {
            // Holding the subscribers lock keeps the key set stable while the array is built.
            // Empty channel names are left out of the single resubscribe message.
            lock (subscribers) {
                IClient client = Client;
                var channels = subscribers.Keys.Where(x => !string.IsNullOrEmpty(x)).ToArray();
                LogManager.Instance.LogInfo("(re)subscribing to " + channels);
                client.Send(resubscribeMessage(channels));
            }
        }

        public override void RemoveChannelAction(object handle)
        {
            base.RemoveChannelAction(handle);

            // Removing the last handler stops any pending reconnect and clears the client, which
            // closes an existing socket and sets the state to disconnected. The two overrides
            // below do the same.
            if (subscribers.Count == 0)
            {
                ResetReconnectTimer();
                Client = null;
            }
        }

        public override void RemoveConnectionAction(object handle)
        {
            base.RemoveConnectionAction(handle);

            if (subscribers.Count == 0)
            {
                ResetReconnectTimer();
                Client = null;
            }
        }

        public override void RemoveDisconnectionAction(object handle)
        {
            base.RemoveDisconnectionAction(handle);

            if (subscribers.Count == 0)
            {
                ResetReconnectTimer();
                Client = null;
            }
        }

        protected override void UnsubscribeFromChannel(string channel, IJuggernautEventHandler handler)
        {
            IClient client = Client;

            // Reading Client builds a new client when none exists and Host is set, so this null
            // check fails only before UpdateSettings has supplied a host.
            if (client != null && !string.IsNullOrWhiteSpace(channel) )
            {
                client.Send(unsubscribeMessage(channel));
            }
            else LogManager.Instance.LogInfo("RemoveEventHandler:: Jugg Client is null or channel is empty");

        }

        /// <summary>
        /// Clears every handler and shuts the connection down the same way as removing the last
        /// subscriber.
        /// </summary>
        public override void RemoveAllHandlers()
        {
            base.RemoveAllHandlers();
            ResetReconnectTimer();
            Client = null;
        }

        #endregion

        private object clientLock = new object();

        #region Private Properties

        private object stateLock = new object();
        /// <summary>
        /// The getter lazily builds a client under clientLock with double-checked locking once Host
        /// is known. The setter swaps the client, closes the previous one and wires all event
        /// handlers on the new one.
        /// </summary>
        public IClient Client
        {
            get
            {
                if (_client == null) // double-checked locking
                {
                    lock (clientLock)
                    {
                        if (_client == null)
                        {
                            // Headers are rebuilt for each new client, so the current AuthToken is
                            // sent whenever the client is recreated after being cleared.
                            NameValueCollection headers = new NameValueCollection(Headers);

                            // Pass along token cookie
                            headers.Add("Cookie", ConfigManager.AppSettings.TokenCookieName + "=" + RestRequestManager.Instance.AuthToken);

                            // Inform server which push features client supports
                            var clientPushCapabilities = SystemHelper.Instance.GetClientPushCapabilities();
                            headers.Add("X-Push-Capabilities", clientPushCapabilities.ToString());
                            // Without a host the getter returns null. Connect's thread then
                            // catches the resulting exception and returns the state to
                            // disconnected.
                            if (!String.IsNullOrEmpty(Host))
                            {
                                LogManager.Instance.LogInfo("Instantiating SocketIO client with BaseUri: " + BaseUriString);
                                SocketIOClient.Client client = new SocketIOClient.Client(BaseUriString, headers);
                                client.JuggernautUri = JuggernautUri;
                                client.JuggernautUuid = _juggernautUuid;
                                client.UserAgent = SystemHelper.Instance.UserAgent;
                                // The library's own retries are turned off because reconnection is
                                // driven here through scheduleReconnect.
                                client.RetryConnectionAttempts = 0;

                                // assign proxy to the client
                                client.ClientWebProxy = (WebProxy)ProxyHelper.GetWebProxy(new Uri(BaseUriString));
                                // Assigning through the setter attaches the handlers. The setter's
                                // lock on clientLock re-enters on the same thread, so it does not
                                // deadlock while the getter holds it.
                                Client = client;
                            }
                            else
                            {
                                LogManager.Instance.LogError("Failed to instantiate SocketIO client. Host is empby because Juggernaut updateSettings has been called yet by sign in process");
                            }
                        }
                    }
                }
                return _client;
            }
            set
            {
                IClient previousClient;

                lock (clientLock)
                {
                    previousClient = _client;
                    _client = value;
                }

                // Closing happens outside clientLock. Only a different, non-null previous client
                // is closed, and that forces the state to disconnected.
                if (previousClient != null && previousClient != value)
                {
                    previousClient.Close();
                    State = JuggernautConnectionState.disconnected;
                }
                if (value != null)
                {   // This only happens when the client is nil or received a null instance.

                    value.On("connect", fn =>
                    {
                        State = JuggernautConnectionState.connected;
                        // Measured from disconnectedTime; for example, a drop followed by a
                        // reconnect 12 seconds later reports 12000.
                        double triedReconnectTime = (DateTime.UtcNow - disconnectedTime).TotalMilliseconds;

                        LogManager.Instance.LogInfo("Juggernaut: socketioclient connected");
                        var customEvents = new List<KeyValuePair<String, String>>()
                                                     {
                                                         new KeyValuePair<String, String>("SessionUUID", _juggernautUuid)
                                                     };
                        var customValues = new List<KeyValuePair<String, Double>>()
                                                     {
                                                         new KeyValuePair<String, Double>("NumRetries", connectAttempts),
                                                         new KeyValuePair<String, Double>("NumHandshakeError", socketHandshakeAttempts),
                                                         new KeyValuePair<String, Double>("NumWebSocketUpgradeError", socketConnectionAttempts),
                                                         new KeyValuePair<String, Double>("NumGetPushEndPointFailure", JuggHelper.GetNumOfRetries()),
                                                         new KeyValuePair<String, Double>("DisconnectedTime", triedReconnectTime)
                                                     };
                        MetricsManager.Instance.SendCustomEvent(
                                MetricsManagerEventType.PushConnectSuccess, customEvents,
                                customValues);

                        // Order matters here. Channels are resubscribed on the new socket before
                        // connect listeners run. The timer reset comes last, so attempt and error
                        // counters are zeroed only after they were reported above.
                        ResubscribeAllChannels();
                        DispatchConnect();

                        LogManager.Instance.LogInfo("Send juggernaut reconnected event");
                        EventManager.Instance.Send(new JuggernautReconnectedEvent());
                        // Joinable-meeting pushes missed while disconnected are made up by one poll.
                        EventManager.Instance.Send(new PollJoinableMeetingsEvent());

                        ResetReconnectTimer();
                    });

                    // An abnormal close notifies listeners with NetworkFailure, then clears the
                    // client and waits for a timed reconnect.
                    value.SocketConnectionClosed += (evt, args) =>
                    {
                        State = JuggernautConnectionState.disconnected;

                        LogManager.Instance.LogInfo("socketioclient abnormally disconnected");
                        DispatchDisconnect(DisconnectionReason.NetworkFailure);

                        // We can't publish an event since we're disconnected. So instead we should dispatch the Disconnect event.						
                        LogManager.Instance.LogInfo("Send juggernaut disconnected event");
                        EventManager.Instance.Send(new JuggernautDisconnectedEvent());

                        NullifyClientAndScheduleReconnect("Waiting for reconnect for disconnect");
                    };

                    // Handles transport errors. It counts each one; on the first error while not
                    // disconnected it notifies listeners, sends a metric for websocket-upgrade or
                    // server errors, and then either refreshes the token on a 401 or clears the
                    // client and schedules a reconnect.
                    value.Error += (evt, args) =>
                    {
                        SocketErrorType errorType = args.ErrorType;
                        if (errorType == SocketErrorType.WebSocketError)
                        {
                            socketConnectionAttempts++;
                        }
                        else if (errorType == SocketErrorType.HandShakeError)
                        {
                            socketHandshakeAttempts++;
                        }

                        // Only the first error while not disconnected is acted on. Later errors
                        // just bump the counters above.
                        if (State != JuggernautConnectionState.disconnected)
                        {
                            State = JuggernautConnectionState.disconnected;

                            string message = (args == null) ? string.Empty : args.Message;
                            LogManager.Instance.LogError("socketioclient errored=" + message);

                            // We can't publish an event since we're disconnected. So instead we should dispatch the Disconnect event.
                            LogManager.Instance.LogInfo("Send juggernaut disconnected event");
                            EventManager.Instance.Send(new JuggernautDisconnectedEvent());

                            if (errorType == SocketErrorType.WebSocketError)
                            {
                                // upgrade to websocket protocol error
                                var customEvents = new List<KeyValuePair<String, String>>()
                                                     {
                                                         new KeyValuePair<String, String>("SessionUUID", _juggernautUuid)
                                                     };
                                MetricsManager.Instance.SendCustomEvent(
                                MetricsManagerEventType.WebSocketUpgradeFailure, customEvents);
                            }
                            else if (errorType == SocketErrorType.ServerError)
                            {
                                // graceful disconnect on server side
                                var customEvents = new List<KeyValuePair<String, String>>()
                                                     {
                                                         new KeyValuePair<String, String>("Reason", "ServerError")
                                                     };
                                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.PushDisconnect, customEvents);
                            }

                            // Check the error is not an internal error caused by malformed text message
                            //  *note: cannot catch exception thrown by "IO.immediateFailure" in DecryptMessage function of SocketIOClient.cs 
                            //  because another thread handles the message (Message.Init -> Message.PrepareMessage ->Message.Read), but TextMessageDecoder.DecodeFromResponse is 
                            // called directly from this thread (Message.DecodeMessage -> MessageDecoder.DecodeFromResponse -> TextMessageDecoder.DecodeFromResponse). 

                            var webEx = args.Exception as WebException;
                            // A protocol error with HTTP 401 clears the client and refreshes the
                            // token. The success callback only logs, and the failure callback
                            // schedules a timed reconnect.
                            if (webEx != null && webEx.Status == WebExceptionStatus.ProtocolError)
                            {
                                // Bad authentication token
                                var webResp = webEx.Response as HttpWebResponse;
                                if (webResp != null && webResp.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    LogManager.Instance.LogInfo("refreshing token");

                                    Client = null;

                                    Token.Refresh(
                                        () =>
                                        {
                                            // Your on your own - reconnect when ready! But hide this from schedule reconnect since it already waits with X seconds
                                            LogManager.Instance.LogInfo("Refreshed token for Juggernaut");
                                        },
                                        err =>
                                        {
                                            LogManager.Instance.LogError("Error refreshing token for Juggernaut: " + err.Message);

                                            // Can't reset state here, because HandshakeComplete may have already
                                            // succeeded in hooking up the final events once the refresh succeeds, which will reconnect.
                                            scheduleReconnect();
                                            LogManager.Instance.LogInfo("Waiting for reconnect for error");
                                        }
                                    );
                                    // Returning here skips the NullifyClientAndScheduleReconnect
                                    // call below for the 401 case.
                                    return;
                                }
                                else
                                {
                                    if(webResp != null)
                                    {
                                        LogManager.Instance.LogInfo("HttpWebResponse is not null and webResp.StatusCode = " + webResp.StatusCode);
                                    }
                                    else
                                    {
                                        LogManager.Instance.LogInfo("HttpWebResponse is null");
                                    }
                                }
                                // schedule reconnect when it didn't happen
                                NullifyClientAndScheduleReconnect("Waiting for reconnect for error");
                            }
                            else
                            {
                                if (webEx != null)
                                {
                                    LogManager.Instance.LogInfo("WebException is not null and webEx.Status = " + webEx.Status);
                                }
                                else if (args.Exception == null)
                                {
                                    LogManager.Instance.LogInfo("args.Exception is null");
                                }
                                else
                                {
                                    LogManager.Instance.LogInfo("WebException is null. Exception type=" + args.Exception.GetType().ToString() + ", Msg=" + args.Exception.Message);
                                }

                                NullifyClientAndScheduleReconnect("Waiting for reconnect for error");
                            }
                        }
                    };

                    // A server-initiated disconnect follows the same path as an abnormal close,
                    // but it notifies listeners with ServerDisconnected and records a
                    // PushDisconnect metric.
                    value.On("disconnect", fn =>
                    {
                        State = JuggernautConnectionState.disconnected;

                        LogManager.Instance.LogInfo("Juggernaut: socketioclient disconnected by server");
                        DispatchDisconnect(DisconnectionReason.ServerDisconnected);
                        // We can't publish an event since we're disconnected. So instead we should dispatch the Disconnect event.						
                        LogManager.Instance.LogInfo("Send juggernaut disconnected event");
                        EventManager.Instance.Send(new JuggernautDisconnectedEvent());
                        // set to null in order to schedule reconnect
                        NullifyClientAndScheduleReconnect("Waiting for reconnect for server disconnect");

                        // track graceful socket disconnect
                        var customEvents = new List<KeyValuePair<String, String>>()
                                                     {
                                                         new KeyValuePair<String, String>("Reason", "ServerDisconnected")
                                                     };
                        MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.PushDisconnect, customEvents);
                    });

                    value.On("message", data =>
                    {
                        LogManager.Instance.LogInfo(string.Format("Jug data... {0}", data.MessageText), inDebugOnly: true);
                        DispatchMessage(data.MessageText);
                    });

                    value.On("error", data =>
                    {
                        LogManager.Instance.LogError(string.Format("Juggernaut: received remote error: Ack ID: {0} - Event: {1}", data.AckId, data.Event));
                    });
                }
            }
        }


        private IClient _client;
        #endregion

        #region Connect/Reconnect


        //Dispose timer if needed to prevent enless loop
        private void ResetReconnectTimer(bool dispose=false)
        {
            LogManager.Instance.LogInfo("ResetReconnectTimer: try to acquire reconnectTimerLock");
            lock (reconnectTimerLock)
            {
                // The reset runs after each successful connect, on shutdown and from the endpoint
                // callback, so the next failure sequence starts again at the shortest delay.
                connectAttempts = 0;
                socketConnectionAttempts = 0;
                socketHandshakeAttempts = 0;
                if (reconnectTimer != null)
                {
                    // Changing to Infinite disarms the timer without disposing it, so
                    // scheduleReconnect can reuse it. Only Dispose passes dispose as true.
                    reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    LogManager.Instance.LogInfo("ResetReconnectTimer: reset to infinite");
                    if (dispose == true)
                    {
                        reconnectTimer.Dispose();
                        reconnectTimer = null;
                        LogManager.Instance.LogInfo("ResetReconnectTimer: disposed reconnectTimer");

                    }
                }
                else
                {
                    LogManager.Instance.LogInfo("ResetReconnectTimer: reconnectTimer already disposed");
                }

                isScheduledReconnect = false;
            }
        }

        private void NullifyClientAndScheduleReconnect(string log)
        {
            // Clearing first sets the state to disconnected through the setter when a client
            // existed, and scheduleReconnect requires that state.
            Client = null;
            scheduleReconnect();
            LogManager.Instance.LogInfo(log);
        }

        #endregion


        #region Publish Methods

        public override void PublishMessage(String channel, String data) 
        {
            try  
            {
                // Reading Client may create a client. Only SocketException is caught, so other
                // exceptions reach the caller.
                Client.Send(new TextMessage(data));
            }
            catch (SocketException ex)
            {
                LogManager.Instance.LogError("Juggernaut: send message error:" + ex);
            }
        }

        public override void PublishMessage<T>(String channel, String type) 
        {
            try 
            {
                var message = new JuggernautSerializationMessage(type, channel)
                                  {
                                      Except = Client.HandShake.SID,
                                      Data = new JuggernautSerializationMessage.JuggernautSerializationMessageData()
                                      {
                                          ClassName = typeof(T).Name
                                      }
                                  };
                Client.Send(new TextMessage(JsonConvert.SerializeObject(message)));
            }
            catch (SocketException ex)
            {
                LogManager.Instance.LogError("Juggernaut: send message error:" + ex);
            }
        }

        #endregion


        /// <summary>
        /// Runs on a thread-pool thread. Counters change under reconnectTimerLock so
        /// scheduleReconnect sees the new attempt count, and Connect is called outside the lock.
        /// </summary>
        private void reconnectCallback(object state)
        {
            LogManager.Instance.LogInfo("Reconnect timer elapsed");
            lock (reconnectTimerLock)
            {
                lastConnectionAttempt = DateTime.UtcNow;
                isScheduledReconnect = false;
                connectAttempts++;
            }
            EventManager.Instance.Send(new JuggernautReconnectingEvent());
            Connect();
        }

        internal virtual void scheduleReconnect()  //Virtual so it could be overwritten for unit tests
        {
            // State is checked under stateLock and the timer under reconnectTimerLock, as two
            // separate steps.
            lock (stateLock)
            {
                if (State != JuggernautConnectionState.disconnected)
                {
                    LogManager.Instance.LogInfo("scheduleReconnect() while state not disconnected (" + State + "), ignoring");
                    return;
                }
            }
            lock (reconnectTimerLock)
            {
                // A new timer starts disarmed, and schedule arms it. A freshly created timer skips
                // the isScheduledReconnect check.
                if (reconnectTimer == null) reconnectTimer = new Timer(reconnectCallback, null, Timeout.Infinite, Timeout.Infinite);
                else if (isScheduledReconnect)
                {
                    LogManager.Instance.LogInfo("Already scheduled reconnect, ignore this one");
                    return;
                }

                LogManager.Instance.LogInfo($"Connection attempt: {connectAttempts}, Last connection attempt at {lastConnectionAttempt}.");

                // From the sixth attempt on, a new endpoint is requested. The first callback
                // resets counters and disarms the timer without scheduling, and the second arms
                // the usual delay.
                if (connectAttempts > maxConnectAttempts)
                {
                    LogManager.Instance.LogInfo("Juggernaut: get next endpoint");
                    JuggernautManager.Instance.GetEndpoint(
                        s =>
                        {
                            ResetReconnectTimer();
                        },
                        s =>
                        {
                            schedule();

                        });
                    return;
                }

                schedule();

            }
        }

        private void schedule()
        {
            // exponentially scale waiting time for reconnection by base 2 after max retries
            int attemptNumber = Math.Min(maxConnectAttempts - 1, connectAttempts);
            int delayMilliseconds = (int)Math.Pow(reconnectBase, attemptNumber) * 1000;

            // add random buffer to avoid spike of client's reconnect process after ALB cycling
            Random random = new Random(Guid.NewGuid().GetHashCode());
            // Adds 0 to twice the base, so the total falls between one and three times the base;
            // for example, a base of 4000 ms gives 4000 to 12000 ms.
            int milliseconds = random.Next(2 * delayMilliseconds + 1);
            long reconnectIntervalMillSeconds = delayMilliseconds + milliseconds;


            LogManager.Instance.LogInfo("Waiting for reconnect with " + reconnectIntervalMillSeconds + "ms delay");

            // One-shot with period Infinite, so each firing needs a new schedule call to fire
            // again.
            reconnectTimer.Change(reconnectIntervalMillSeconds, Timeout.Infinite);
            isScheduledReconnect = true;
        }

        private String BaseUriString
        {
            get
            {

                return string.Format("{0}://{1}:{2}/", Secure ? "https" : "http", Host, Port);

            }
        }

        public override void UpdateSettings(string host, ushort port, bool secure, string juggUri, bool connect = true)
        {
            LogManager.Instance.LogInfo("Juggernaut updatesettings");
            Host = host;
            Port = port;
            Secure = secure;
            JuggernautUri = juggUri;

            if (connect) // See scenarios call of first load.... 
            {
                // A forced reconnect drops any current client, even a connected one, so the new
                // host and URI take effect.
                Reconnect(true);
            }
        }

        public override JuggernautConnectionState State
        {
            get
            {
                return _state;
            }
            protected set
            {
                // Only a move out of connected stamps the time. Connected to disconnected records
                // now, while disconnected to connecting leaves the stamp alone.
                if (_state == JuggernautConnectionState.connected && value != _state)
                {
                    disconnectedTime = DateTime.UtcNow;
                }

                _state = value;
            }
        }

        private void Connect()
        {
            lock (stateLock)
            {
                // The check and the move to connecting happen together under stateLock, so two
                // racing Connect calls cannot both pass.
                if (State != JuggernautConnectionState.disconnected)
                {
                    LogManager.Instance.LogInfo("Connect() while state not disconnected (" + State + "), ignoring");
                    return;
                }

                State = JuggernautConnectionState.connecting;
            }

            // The blocking Client.Connect runs on its own thread, and success is reported by the
            // connect handler. A thrown exception returns the state to disconnected without
            // scheduling a reconnect.
            new Thread(() =>
            {
                try
                {
                    LogManager.Instance.LogInfo("Connecting");
                    Client.Connect();
                }
                catch (Exception exception)
                {
                    State = JuggernautConnectionState.disconnected;
                    LogManager.Instance.LogError("Exception thrown in SocketIOClient.Connect:" + exception);
                }

            }).Start();
        }

        private void Reconnect(bool force=true)
        {
            if (!force)
            {
                lock (stateLock)
                {
                    if (State != JuggernautConnectionState.disconnected)
                    {
                        LogManager.Instance.LogInfo("Reconnect() while state not disconnected (" + State + "), ignoring");
                        return;
                    }
                }
            }

            // Clearing closes an existing client and sets the state to disconnected, so the
            // following Connect is not ignored and builds a fresh client with the current token.
            Client = null; // Reset in case it had failed
            Connect();
        }


        private void Dispose(Boolean disposing)
        {
            // Only managed cleanup happens here, so the finalizer's false call does nothing.
            if (disposing)
            {
                EventManager.Instance.UnregisterAll(this);
                ResetReconnectTimer(dispose: true);

                // The field is checked rather than the property so that disposal does not build a
                // new client through the getter.
                if (_client != null)
                {
                    Client.Dispose();
                    Client = null;
                    LogManager.Instance.LogInfo("Disposing Juggernaut. set client to null");
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose(); // Don't Remove pls
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Juggernaut()
        {
            Dispose(false);
        }

        #region BaseJuggernaut implementation
        public override string SessionID
        {
            get {
                var client = Client;
                // Returns null rather than throwing when there is no client or no handshake yet,
                // though reading Client may build a client.
                return (client == null) ? null : (client.HandShake == null) ? null : client.HandShake.SID;
            }
        }

        #endregion

        public enum JuggernautConnectionState
        {
            connecting = 0,
            connected = 1,
            disconnecting = 2,
            disconnected = 3
        }

    }
}
