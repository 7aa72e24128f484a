/*
 * Keeps one Socket.IO push connection alive and routes its messages to registered handlers.
 * Callers add handlers through the IJuggernaut action methods. A handler with a channel goes into
 * a per-channel map, and the first channel added starts Connect. A handler without a channel goes
 * into a global list that hears connect and disconnect. The Client property builds the socket
 * client on demand and wires its connect, close, error, disconnect and message callbacks. Those
 * callbacks change State, notify handlers, raise app-wide events and send metrics. After a drop
 * they clear the client and arm a one-shot jittered timer; once attempts pass the limit, that
 * timer asks a resolver for a new push endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenveDex.Events;
using RenveDex.Models;
using RenveDex.Helpers;
using RenveDex.Models.Repositories;
using System.Collections.Specialized;
using SocketIOClient.Messages;
using RenveDex.Resolver;

using Client = SocketIOClient.Client;

namespace RenveDex.Managers
{
    /// <summary>
    /// Shared by the socket client's callback threads, the background connect thread, the reconnect
    /// timer and callers. Separate locks guard the subscriber map, the handler list, the client
    /// reference, State and the reconnect timer. The only place they nest is the subscribers lock
    /// around reads of Client, which can take clientLock.
    /// </summary>
    public class Juggernaut : IJuggernaut, IDisposable
    {
        const long MAX_RECONNECT_INTERVAL_SECONDS = 300; // 5min

        #region Reconnect
        const int maxReconnectDelay = 30; // second

        /// <summary>
        /// Counts timer-driven reconnect attempts. It picks the backoff exponent in schedule and
        /// triggers endpoint re-resolution once it passes maxConnectAttempts. The two socket
        /// counters tally upgrade and handshake errors for the connect metric. ResetReconnectTimer
        /// zeroes all three.
        /// </summary>
        int connectAttempts = 0;
        int socketHandshakeAttempts = 0;
        int socketConnectionAttempts = 0;
        const int maxConnectAttempts = 5;
        const int reconnectBase = 2;
        #endregion
        /// <summary>
        /// The resolver receives this delegate. Because the field is static and each constructor
        /// overwrites it, it always points at the callback of the most recently constructed
        /// instance.
        /// </summary>
        static push_endpoint_resolver_callback_t pushEndpointCallback;

        #region Client stuff
        /// <summary>
        /// Created lazily by JuggernautUuid and copied into each new client. RemoveAllHandlers
        /// clears it, so the next client gets a fresh value. It is also sent as the SessionUUID
        /// metric dimension.
        /// </summary>
        private string _juggernautUuid; // generated per Jugg instance
        /// <summary>
        /// Maps channel name to its handlers. An entry exists only while it has at least one
        /// handler, and the number of keys decides whether a connection is wanted at all.
        /// </summary>
        IDictionary<string, IList<IJuggernautEventHandler>> subscribers = new Dictionary<string, IList<IJuggernautEventHandler>>();
        /// <summary>
        /// Handlers with a null Channel. They receive connect and disconnect notifications, and
        /// messages only when the incoming message has no channel.
        /// </summary>
        IList<IJuggernautEventHandler> handlers = new List<IJuggernautEventHandler>();

        SocketIOClient.IClient _client = null;
        /// <summary>
        /// Only written by reconnectCallback and printed in the scheduleReconnect log line.
        /// </summary>
        DateTime lastConnectionAttempt = DateTime.UtcNow;
        /// <summary>
        /// Set by the State setter whenever State leaves connected. The connect callback uses it to
        /// report how many milliseconds the push link was down.
        /// </summary>
        DateTime disconnectedTime = DateTime.UtcNow;
        /// <summary>
        /// True while the timer is armed and has not fired yet. It stops scheduleReconnect from
        /// re-arming an already pending reconnect; reconnectCallback and ResetReconnectTimer clear
        /// it.
        /// </summary>
        bool isScheduledReconnect = false;

        /// <summary>
        /// Guards only the read-and-swap of _client. Client's setter re-enters it from inside the
        /// getter's lock on the same thread, which Monitor allows.
        /// </summary>
        object clientLock = new object(); // Last chance to protect _client.
        /// <summary>
        /// Guards reconnectTimer, the attempt counters and isScheduledReconnect.
        /// </summary>
        object reconnectTimerLock = new object();

        /// <summary>
        /// Created with both times infinite and then only ever armed as a one-shot. Change(delay,
        /// Infinite) fires once, and parking it uses Infinite for both.
        /// </summary>
        System.Threading.Timer reconnectTimer;

        // For logging
        Action<string> onPreGetEndpoint;
        /// <summary>
        /// The last pair passed to GetEndpoint. push_endpoint_resolver_callback calls the first
        /// only after a valid endpoint is parsed, and always calls the second at the end.
        /// </summary>
        Action<string> onPostGetEndpoint;

        /// <summary>
        /// The network-availability subscription drives reconnects independently of socket events.
        /// It is removed again in Dispose via UnregisterAll.
        /// </summary>
        public Juggernaut()
        {
            LogManager.Instance.LogInfo("Create instance of Juggernaut");
            pushEndpointCallback = new push_endpoint_resolver_callback_t(push_endpoint_resolver_callback);
            State = JuggernautConnectionState.disconnected;
            EventManager.Instance.Register<NetworkAvailabilityChangedEvent>(this, (NetworkAvailabilityChangedEvent evt) =>
            {
                // scheduleReconnect itself does nothing unless State is disconnected, so a
                // "connecting" state here leads to no new timer.
                if (evt.IsAvailable)
                {
                    if (State != JuggernautConnectionState.connected)
                    {
                        scheduleReconnect();
                    }
                    return;
                }
                // The State check keeps repeated "network lost" events from sending duplicate
                // disconnect events and metrics.
                if (State != JuggernautConnectionState.disconnected)
                {
                    State = JuggernautConnectionState.disconnected;
                    LogManager.Instance.LogError("socketioclient errored");
                    LogManager.Instance.LogInfo("Send juggernaut disconnected event");
                    EventManager.Instance.Send<JuggernautDisconnectedEvent>(new JuggernautDisconnectedEvent());

                    var dimensions = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Reason", "NetworkFailure") };
                    MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.PushDisconnect, dimensions, null);
                    // The setter closes the old client and marks it disconnected. A later
                    // scheduleReconnect or Connect then builds a new client from the current Host
                    // settings.
                    Client = null;
                }
            });
        }

        /// <summary>
        /// Wrap an action and one or many channel names into the wire object. The matching
        /// constructor fills only Type plus Channel or Channels.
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
            // Serialized on one line. With default Newtonsoft settings the unset members
            // (channels, except, data) are written as null, e.g.
            // {"type":"subscribe","channel":"a","channels":null,"except":null,"data":null}.
            var message = new SocketIOClient.Messages.TextMessage(JsonConvert.SerializeObject(channelTypeObject(action, channel), Newtonsoft.Json.Formatting.None));
            return message;
        }

        private IMessage channelMessage(string action, string[] channels)
        {
            var message = new SocketIOClient.Messages.TextMessage(JsonConvert.SerializeObject(channelsTypeObject(action, channels), Newtonsoft.Json.Formatting.None));
            return message;
        }

        /// <summary>
        /// The three action strings used on the wire: subscribe and unsubscribe name one channel,
        /// resubscribe sends the full channel list in one message.
        /// </summary>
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
        /// Called only with channel equal to handler.Channel from the public overload. The first
        /// channel added when the map is empty calls Connect, which does nothing unless State is
        /// disconnected.
        /// </summary>
        private void AddEventHandler(string channel, IJuggernautEventHandler handler)
        {
            lock (subscribers)
            {
                // Connect returns at once and connects on its own thread. The new channel is
                // therefore usually not sent here; the connect callback covers it through
                // ResubscribeAllChannels.
                if (subscribers.Count == 0)
                {
                    Connect();
                }
                // Only a newly seen channel sends a subscribe. A second handler on the same
                // channel shares the existing server subscription.
                if (!subscribers.ContainsKey(handler.Channel))
                {
                    subscribers.Add(channel, new List<IJuggernautEventHandler>());
                    // Blank channel names are stored but never sent to the server, matching the
                    // filter in ResubscribeAllChannels.
                    if ((State == JuggernautConnectionState.connected) && (!String.IsNullOrWhiteSpace(channel)))
                    {
                        Client.Send(subscribeMessage(channel));
                    }
                }
                // The same handler object added twice is kept once, so one RemoveEventHandler call
                // fully removes it.
                if(!subscribers[channel].Contains(handler))
                {
                    subscribers[channel].Add(handler);
                }
            }
        }

        /// <summary>
        /// A null Channel puts the handler on the global connect and disconnect list and does not
        /// start a connection. A non-null channel goes to the per-channel path, which may connect.
        /// </summary>
        public void AddEventHandler(IJuggernautEventHandler handler)
        {
            var channel = (string)handler.Channel;
            if (channel == null)
            {
                lock (handlers)
                {
                    if (!handlers.Contains(handler))
                    {
                        handlers.Add(handler);
                    }
                }
            }
            else
            {
                AddEventHandler(channel, handler);
            }
        }

        /// <summary>
        /// Runs from the connect callback. It re-announces every non-empty channel key in one
        /// resubscribe message, so subscriptions made while offline take effect on connect.
        /// </summary>
        private void ResubscribeAllChannels()
        {
            lock (subscribers)
            {
                var client = this.Client; // Hang on to ref after unlock.
                // Keys that are null or empty are dropped. With keys "a", "" and "b" the message
                // carries ["a","b"].
                var channels = subscribers.Keys.Where((x) => !String.IsNullOrEmpty(x)).ToArray();

                LogManager.Instance.LogInfo("(re)subscribing to " + String.Join(", ", channels));

                // Sent under the subscribers lock so the channel list cannot change between
                // building and sending it.
                client.Send(this.resubscribeMessage(channels));
            }

        }

        /// <summary>
        /// Removing the last handler of a channel sends an unsubscribe. Removing the last channel
        /// parks the timer and drops the client, leaving nothing connected until a channel is added
        /// again.
        /// </summary>
        private void RemoveEventHandler(string channel, IJuggernautEventHandler handler)
        {
            lock (subscribers)
            {
                if (subscribers.ContainsKey(channel))
                {
                    if (subscribers[channel].Contains(handler))
                    {
                        subscribers[channel].Remove(handler);
                        if (subscribers[channel].Count == 0)
                        {
                            subscribers.Remove(channel);
                            // Reading Client can construct a new client when none exists and Host
                            // is set. The null check covers the case where Host is empty and the
                            // getter returns null.
                            var client = Client;
                            if (client != null && (!String.IsNullOrWhiteSpace(channel)))
                            {
                                client.Send(unsubscribeMessage(channel));
                            }
                            else
                            {
                                LogManager.Instance.LogInfo("RemoveEventHandler:: Jugg Client is null or channel is empty");
                            }
                        }
                        // Checked after any removal. ResetReconnectTimer stops a pending
                        // reconnect, so an empty subscriber set does not reconnect on its own.
                        if (subscribers.Count == 0)
                        {
                            // Just shut it down we don't need any more events until someone subscribers
                            ResetReconnectTimer();
                            Client = null;
                        }
                    }
                    else
                    {
                        LogManager.Instance.LogWarning(string.Format("Tried to remove non-existant handler for channel {0}", channel));
                    }
                }
                else
                {
                    LogManager.Instance.LogWarning(string.Format("Tried to remove non-existant channel {0}", channel));
                }
            }
        }

        /// <summary>
        /// Mirrors the public AddEventHandler: a null channel removes from the global list, and
        /// List.Remove of an absent handler simply returns false.
        /// </summary>
        public void RemoveEventHandler(IJuggernautEventHandler handler)
        {
            var channel = (string)handler.Channel;
            if (channel == null)
            {
                lock (handlers)
                {
                    handlers.Remove(handler);
                }
            }
            else
            {
                RemoveEventHandler(channel, handler);
            }
        }

        /// <summary>
        /// Sends an unsubscribe for each handler, not each channel, so a channel with three
        /// handlers is unsubscribed three times. It then clears both collections, forgets the UUID
        /// and drops the client.
        /// </summary>
        public void RemoveAllHandlers()
        {
            lock (subscribers)
            {
                var client = Client;
                foreach (var channel in subscribers.Keys)
                {
                    foreach (var handler in subscribers[channel])
                    {
                        // If we don't send this we can have channel conflicts with Rx/Tx messages in chime, etc.
                        client.Send(unsubscribeMessage(channel));
                    }
                }
                subscribers.Clear();
            }
            lock (handlers)
            {
                handlers.Clear();
            }
            // Cleared so that the next client built by the getter gets a newly generated UUID.
            _juggernautUuid = null;
            Client = null;
        }

        /// <summary>
        /// The getter builds the client lazily with double-checked locking. The setter swaps the
        /// reference, closes the previous client and attaches all event callbacks to the new one.
        /// Setting null is the usual way to tear down a connection.
        /// </summary>
        public SocketIOClient.IClient Client
        {
            get
            {
                // The first check avoids taking clientLock on every read; the second one, under
                // the lock, stops two threads from each building a client.
                if (_client == null)
                {
                    lock (clientLock)
                    {
                        // Again, in case it was set while waiting for lock.
                        if (_client == null)
                        {
                            // Copies the configured Headers so the added cookie and capability
                            // headers do not pile up in the shared collection across rebuilds.
                            var headers = new NameValueCollection(Headers);
                            // The auth token is sent as a cookie named by TokenCookieName. A token
                            // refreshed after a 401 therefore reaches the server only through a
                            // newly built client.
                            headers.Add("Cookie", ConfigManager.AppSettings.TokenCookieName + "=" + RestRequestManager.Instance.AuthToken);
                            var clientCapabilities = SystemHelper.Instance.GetClientPushCapabilities();
                            headers.Add("X-Push-Capabilities", clientCapabilities.ToString());

                            // Host is empty until settings have been applied. The getter then
                            // returns null, and callers such as Connect fail on the null client
                            // and land in their exception path.
                            if (!String.IsNullOrEmpty(this.Host))
                            {
                                LogManager.Instance.LogInfo("Instantiating SocketIO client with BaseUri: " + this.BaseUriString);

                                var client = new SocketIOClient.Client(this.BaseUriString, headers);
                                client.JuggernautUri = this.JuggernautUri;
                                client.JuggernautUuid = this.JuggernautUuid;
                                client.UserAgent = SystemHelper.Instance.UserAgent; // Included in websocket request headers
                                // Zero retries inside the socket library; reconnecting is driven
                                // here by the timer and scheduleReconnect.
                                client.RetryConnectionAttempts = 0;
                                client.ClientWebProxy = (WebProxy)ProxyHelper.GetWebProxy(new Uri(this.BaseUriString));

                                // Goes through the setter so the new client gets its callbacks
                                // attached. The setter re-takes clientLock on this same thread.
                                Client = client; // Sets literally.
                            }
                            else
                            {
                                // Only logs; the getter returns null.
                                LogManager.Instance.LogError("Failed to instantiate SocketIO client. Host is empby because Juggernaut updateSettings has been called yet by sign in process");
                            }

                        }
                    }
                }
                return _client;
            }
            // The swap happens under clientLock, but Close and handler wiring run outside it.
            // Assigning the same client again skips the close and attaches the callbacks a second
            // time.
            set
            {
                // Grab our current, and set _client to value of param.
                SocketIOClient.IClient current = null;
                lock (clientLock)
                {
                    current = _client;
                    _client = value;
                }

                // If we had an existing client that's different than param.
                if (current != null && current != value)
                {
                    // Ensure that current client is closed.
                    current.Close();
                    // Dropping a live client always ends in disconnected. That is the state
                    // Connect and scheduleReconnect require before they act.
                    State = JuggernautConnectionState.disconnected;
                }

                // If the client set to be param is not null
                if (value != null)
                {
                    // Runs on successful connect. It reports the metrics before
                    // ResetReconnectTimer zeroes the counters they read, then resubscribes and
                    // notifies handlers and the rest of the app.
                    value.On("connect", delegate(IMessage fn)
                    {
                        State = JuggernautConnectionState.connected;
                        // Get how long connection has been disconnected (in millisec)
                        double disconnectedDurationInMS = DateTime.UtcNow.Subtract(disconnectedTime).TotalMilliseconds;

                        LogManager.Instance.LogInfo("Juggernaut: socketioclient connected");
                        List <KeyValuePair<string, string>> dimensions = new List<KeyValuePair<string, string>>()
                        {
                            new KeyValuePair<string, string>("SessionUUID", _juggernautUuid)
                        };

                        // NumRetries is the timer-driven attempt count since the last reset.
                        // DisconnectedTime is measured from when State last left connected.
                        List<KeyValuePair<string, double>> metrics = new List<KeyValuePair<string, double>>()
                        {
                            new KeyValuePair<string,double>("NumRetries", connectAttempts),
                            new KeyValuePair<string,double>("NumHandshakeError", socketHandshakeAttempts),
                            new KeyValuePair<string,double>("NumWebSocketUpgradeError", socketConnectionAttempts),
                            new KeyValuePair<string,double>("NumGetPushEndPointFailure", JuggHelper.GetNumOfRetries()),
                            new KeyValuePair<string, double>("DisconnectedTime", disconnectedDurationInMS) // metric is in millisec
                        };
                        MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.PushConnectSuccess, dimensions, metrics);

                        // Loop through the current channel keys and subscribe to all channel events.
                        this.ResubscribeAllChannels();

                        this.dispatchConnect();

                        LogManager.Instance.LogInfo("Send juggernaut reconnected event");
                        EventManager.Instance.Send<JuggernautReconnectedEvent>(new JuggernautReconnectedEvent());

                        // Clears the attempt counters and parks any pending timer, so the next
                        // drop starts backoff from 2^0 seconds again.
                        ResetReconnectTimer();
                    });
                    // Raised for an unexpected socket close. Global and channel handlers get
                    // Disconnected(1), while a server-initiated disconnect gets 0.
                    value.SocketConnectionClosed += delegate(object evt, EventArgs args)
                    {
                        State = JuggernautConnectionState.disconnected;
                        LogManager.Instance.LogInfo("socketioclient abnormally disconnected");

                        // dispatchHandlerAction with a null channel reaches both the global
                        // handlers and every channel handler.
                        this.dispatchDisconnect(1); // Use WS style error codes

                        LogManager.Instance.LogInfo("Send juggernaut disconnected event");
                        EventManager.Instance.Send<JuggernautDisconnectedEvent>(new JuggernautDisconnectedEvent());

                        // The Host is set via a config update, which is used
                        // when connecting for the first time or reconnecting.
                        // We null out the client if we fail to reconnect or
                        // close a connection.  This ensures a config update
                        // with the (possibly new) host/endpoint.
                        NullifyClientAndScheduleReconnect("Waiting for reconnect for disconnect");
                    };
                    // Counts upgrade and handshake errors even when State is already disconnected.
                    // All other handling, including clearing the client and scheduling a
                    // reconnect, runs only on the first error after a non-disconnected state.
                    value.Error += delegate(object evt, SocketIOClient.ErrorEventArgs args)
                    {
                        switch (args.ErrorType)
                        {
                            case SocketIOClient.SocketErrorType.WebSocketUpgradeFailure:
                                socketConnectionAttempts++;
                                break;
                            case SocketIOClient.SocketErrorType.HandshakeError:
                                socketHandshakeAttempts++;
                                break;
                        }

                        // Check if State is not already disconnected to avoid infinite disconnect error
                        if (State != JuggernautConnectionState.disconnected)
                        {
                            // Setting disconnected first means repeated errors from the same
                            // failing client fall through the check above.
                            State = JuggernautConnectionState.disconnected;

                            var errString = (object)args == null ? String.Empty : args.Message;
                            LogManager.Instance.LogError("socketioclient errored=" + errString);

                            LogManager.Instance.LogInfo("Send juggernaut disconnected event");
                            EventManager.Instance.Send<JuggernautDisconnectedEvent>(new JuggernautDisconnectedEvent());

                            if (args.ErrorType == SocketIOClient.SocketErrorType.WebSocketUpgradeFailure)
                            {
                                var dimensions = new List<KeyValuePair<string, string>>();
                                dimensions.Add(new KeyValuePair<string, string>("SessionUUID", _juggernautUuid));
                                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.WebSocketUpgradeFailure, null, null);
                            }
                            else if (args.ErrorType == SocketIOClient.SocketErrorType.ServerError)
                            {
                                var dimensions = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Reason", "ServerError") };
                                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.PushDisconnect, dimensions, null); 
                            }

                            // Only a WebException with ProtocolError status carries an HTTP
                            // response. Any other exception, or none, takes the generic reconnect
                            // path below.
                            var webEx = (object)args.Exception as WebException;
                            if (webEx != null && webEx.Status == WebExceptionStatus.ProtocolError)
                            {
                                //This is an error contained within an Http message. Check for an authentication error
                                //in which case we need to refresh our token.
                                var webResp = webEx.Response as HttpWebResponse;
                                // A 401 response means the token in the cookie was rejected, so
                                // the client is discarded and the token refreshed.
                                if (webResp != null && webResp.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    LogManager.Instance.LogInfo("refreshing token");
                                    // Clear the current juggernaut instance so that a new one is created
                                    // with the new token.  Currently, tokens remain valid unless the user
                                    // signs out explicitly from the popup menu.
                                    Client = null;
                                    // Only the failure callback schedules a reconnect; the success
                                    // callback here just logs.
                                    Token.Refresh(() =>
                                    {
                                        LogManager.Instance.LogInfo("Refreshed token for Juggernaut");
                                    },
                                    (err) =>
                                    {
                                        LogManager.Instance.LogError("Error refreshing token for Juggernaut: " + err.Message);
                                        scheduleReconnect();
                                        LogManager.Instance.LogInfo("Waiting for reconnect for error");
                                    });
                                }
                                else
                                {
                                    if (webResp != null)
                                    {
                                        LogManager.Instance.LogInfo("HttpWebResponse is not null and webResp.StatusCode = " + webResp.StatusCode);
                                    }
                                    else
                                    {
                                        LogManager.Instance.LogInfo("HttpWebResponse is null");
                                    }

                                    // An HTTP error other than 401, or one without a response, is
                                    // treated like any other failure: drop the client and back
                                    // off.
                                    NullifyClientAndScheduleReconnect("Waiting for reconnect for error");
                                }
                            }
                            else
                            {
                                // These branches only log what kind of error arrived, then fall
                                // through to the same reconnect.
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
                                    // webEx must be null at this stage
                                    LogManager.Instance.LogInfo(string.Format("WebException is null. Exception type={0}, Msg={1}", args.Exception.GetType().ToString(), args.Exception.Message));
                                }

                                // The Host is set via a config update, which is used
                                // when connecting for the first time or reconnecting.
                                // We null out the client if we fail to reconnect or
                                // close a connection.  This ensures a config update
                                // with the (possibly new) host/endpoint.
                                NullifyClientAndScheduleReconnect("Waiting for reconnect for error");
                            }
                        }
                    };
                    // Server-initiated disconnect. Handlers get code 0, and the client is cleared
                    // and a reconnect scheduled before the metric is sent.
                    value.On("disconnect", delegate(IMessage fn)
                    {
                        State = JuggernautConnectionState.disconnected;
                        LogManager.Instance.LogInfo("Juggernaut: socketioclient disconnected by server");

                        this.dispatchDisconnect(0); // Use WS style error codes

                        LogManager.Instance.LogInfo("Send juggernaut disconnected event");
                        EventManager.Instance.Send<JuggernautDisconnectedEvent>(new JuggernautDisconnectedEvent());

                        NullifyClientAndScheduleReconnect("Waiting for reconnect for server disconnect");

                        // Send metrics
                        var dimensions = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Reason", "ServerDisconnected") };
                        MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.PushDisconnect, dimensions, null);
                    });
                    // Decodes each text message twice: first just the channel to pick the
                    // handlers, then the full structure only for typed handlers. Raw handlers get
                    // the unparsed text.
                    value.On("message", delegate(IMessage data)
                    {
                        LogManager.Instance.LogInfo(string.Format("Jug data... {0}", data.MessageText), true);

                        // A message without a channel deserializes to a null Channel, which sends
                        // it to every global and channel handler.
                        var serializedMessage = JsonConvert.DeserializeObject(data.MessageText, typeof(JuggernautDeserializeRawMessage)) as JuggernautDeserializeRawMessage;

                        dispatchHandlerAction(serializedMessage.Channel, (IJuggernautEventHandler handler) =>
                        {
                            if (handler is JuggernautEventHandler)
                            {
                                var aMessage = JsonConvert.DeserializeObject(data.MessageText, typeof(JuggernautDeserializeMessage)) as JuggernautDeserializeMessage;
                                // The inner data.type wins over the outer type when present. The
                                // record object is passed on as its JSON string, or null when
                                // absent.
                                handler.ReceivedMessage(this, aMessage.Channel, aMessage.Data.Type != null ? aMessage.Data.Type : aMessage.Type, aMessage.Data.ClassName, aMessage.Data.Record == null ? null : aMessage.Data.Record.ToString(), aMessage.From);
                                LogManager.Instance.LogInfo(string.Format("**Juggernaut::ReceivedMessage - Channel:{0}, DataType:{1}, ClassName:{2}, From :{3}", aMessage.Channel, aMessage.Data.Type, aMessage.Data.ClassName, aMessage.From), true);

                            }
                            else
                            {
                                // Cannot deserialize ...data is not a wrapper around Message
                                handler.ReceivedMessageRaw(this, data.MessageText);
                                LogManager.Instance.LogInfo(string.Format("**Juggernaut::ReceivedMessage - MessageText {0}", data.MessageText), true);
                            }
                        });
                    });
                    // Remote errors are only logged; they do not change State or trigger a
                    // reconnect.
                    value.On("error", delegate(IMessage data)
                    {
                        LogManager.Instance.LogError(string.Format("Juggernaut: received remote error: Ack ID: {0} - Event: {1}", data.AckId, data.Event));

                    });
                }
            }
        }

        #endregion

        /// <summary>
        /// Zeroes all attempt counters and stops any pending timer. dispose also releases the
        /// timer, and scheduleReconnect creates a new one on demand after that.
        /// </summary>
        private void ResetReconnectTimer(bool dispose = false)
        {
            LogManager.Instance.LogInfo("ResetReconnectTimer: try to acquire reconnectTimerLock");
            lock (reconnectTimerLock)
            {
                connectAttempts = 0;
                socketConnectionAttempts = 0;
                socketHandshakeAttempts = 0;
                if (reconnectTimer != null)
                {
                    // Parking with Infinite cancels a pending callback without disposing the
                    // timer, so it can be re-armed later.
                    reconnectTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    LogManager.Instance.LogInfo("ResetReconnectTimer: reset to infinite");
                    if (dispose)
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
                // Cleared even when no timer exists, so the next scheduleReconnect is not ignored
                // as a duplicate.
                isScheduledReconnect = false;
            }
        }

        /// <summary>
        /// The order matters: the setter sets State to disconnected when a client existed, which
        /// scheduleReconnect requires before it will arm the timer.
        /// </summary>
        private void NullifyClientAndScheduleReconnect(String log)
        {
            Client = null;
            scheduleReconnect();
            LogManager.Instance.LogInfo(log);

        }

        /// <summary>
        /// The data string is sent as-is as one text frame. A SocketException is logged, not
        /// rethrown.
        /// </summary>
        public void PublishMessage(string channel, string data)
        {
            try
            {
                // Reading Client may build a client; if Host is empty it returns null and the call
                // throws a NullReferenceException, which this catch does not handle.
                Client.Send(new SocketIOClient.Messages.TextMessage(data));
            }
            catch (SocketException e)
            {
                LogManager.Instance.LogError("Juggernaut: send message error:" + e);
            }
        }

        /*
         * Shortcut method that sends a message of type @type with an embedded record of type T in the channel @channel
         */
        public void SendMessage<T>(string channel, string type)
        {
            try
            {
                // Builds a message with the given type and channel, the current handshake SID in
                // "except" and typeof(T).Name as "klass". For T = Profile the class name sent is
                // "Profile".
                Client.Send(new SocketIOClient.Messages.TextMessage(JsonConvert.SerializeObject(new JuggernautSerializationMessage(type, channel)
                {
                    Except = Client.HandShake.SID,
                    Data = new JuggernautSerializationMessage.JuggernautSerializationMessageData()
                    {
                        ClassName = typeof(T).Name
                    }
                })));
            }
            catch (SocketException e)
            {
                LogManager.Instance.LogError("Juggernaut: send message error:" + e);
            }
        }

        #region Reconnect
        /// <summary>
        /// Fires once per armed timer. It counts the attempt and clears the pending flag under the
        /// timer lock, then raises the reconnecting event and calls Connect.
        /// </summary>
        private void reconnectCallback(object state)
        {
            LogManager.Instance.LogInfo("Reconnect timer elapsed");
            lock (reconnectTimerLock)
            {
                lastConnectionAttempt = DateTime.UtcNow;
                isScheduledReconnect = false;
                // Counted before connecting, so the connect metric reports how many timer-driven
                // attempts it took.
                connectAttempts++;
            }
            EventManager.Instance.Send<JuggernautReconnectingEvent>(new JuggernautReconnectingEvent());
            Connect();
        }

        /// <summary>
        /// Arms the reconnect timer, but only from disconnected and only if no reconnect is already
        /// pending. Beyond maxConnectAttempts it first resolves a possibly different push endpoint.
        /// </summary>
        internal virtual void scheduleReconnect()
        {
            lock (stateLock)
            {
                // The State check and the timer work use separate locks, so State can change
                // between them; Connect re-checks State under stateLock.
                if (this.State != JuggernautConnectionState.disconnected)
                {
                    LogManager.Instance.LogInfo("scheduleReconnect() while state not disconnected (" + this.State + "), ignoring");
                    return;
                }
            }

            lock (reconnectTimerLock)
            {
                // A new timer is created unarmed; schedule arms it.
                if (reconnectTimer == null)
                {
                    reconnectTimer = new System.Threading.Timer(this.reconnectCallback, null, Timeout.Infinite, Timeout.Infinite);
                }
                else if (isScheduledReconnect)
                {
                    LogManager.Instance.LogInfo("Already scheduled reconnect, ignore this one");
                    return;
                }
                LogManager.Instance.LogInfo("Connection attempt: " + connectAttempts.ToString() + ", Last connection attempt at " + lastConnectionAttempt.ToString() + ".");

                // Strictly greater: with maxConnectAttempts 5, attempts 0 through 5 only back off,
                // and the sixth timer-driven attempt onward (connectAttempts 6+) triggers endpoint
                // resolution.
                if (connectAttempts > maxConnectAttempts)
                {
                    LogManager.Instance.LogInfo("Juggernaut: get next endpoint");
                    // The first callback runs only when a valid endpoint was parsed and applied,
                    // and zeroes the counters. The second always runs, and arms the timer with the
                    // counters as they now are: 1000-3000 ms after a successful resolve, or the
                    // capped backoff after a failed one.
                    this.GetEndpoint((s) =>
                    {
                        // If all goes well, reconnect and try again at max tries, else, let the current timer carry out retry. (i.e. do not need to execute schedule() again )
                        ResetReconnectTimer();
                    },
                    (s) =>
                    {
                        schedule();
                    });
                }
                else
                {
                    this.schedule();
                }
            }
        }

        /// <summary>
        /// Stores both callbacks in fields, then asks the resolver with the shared static delegate.
        /// The outcome arrives through push_endpoint_resolver_callback, possibly on another thread.
        /// </summary>
        public void GetEndpoint(Action<string> onPreGetEndpoint, Action<string> onPostGetEndpoint)
        {
            this.onPreGetEndpoint = onPreGetEndpoint;
            this.onPostGetEndpoint = onPostGetEndpoint;
            Resolver.Resolver resolver;
            // Without a resolver only the post callback runs, with an empty string, so
            // scheduleReconnect still arms the timer with the current backoff.
            if (ResolverManager.Instance.TryGetResolver(out resolver))
            {
                resolver.GetEndpoint(pushEndpointCallback);
            }
            else
            {
                LogManager.Instance.LogInfo("Juggernaut: failed get endpoint, schedule reconnect to the existing jugg endpoint");

                // Just invoke onPostGetEndpoint withg empty url
                if (onPostGetEndpoint != null)
                {
                    onPostGetEndpoint.Invoke(string.Empty);
                }
            }
        }

        /// <summary>
        /// Exponential backoff with jitter. The base is 2^min(4, attempts) seconds, and the delay
        /// is base plus a uniform 0..2*base, so it lies between base and 3*base, averaging 2*base.
        /// </summary>
        private void schedule()
        {
            // Caps the exponent at 4, so the base never exceeds 16 s and the longest delay is 48
            // s.
            var cl = Math.Min(4, connectAttempts);
            // Worked example: attempts 3 gives 2^3*1000 = 8000 ms, so the delay falls in
            // 8000..24000 ms.
            var basedelay = ((int)Math.Pow(reconnectBase, cl)) * 1000;

            // Seeding from a new Guid's hash keeps Random objects created within the same tick
            // from producing the same sequence.
            Random r = new Random(Guid.NewGuid().GetHashCode());
            // Next(n) returns 0..n-1, so passing 2*base+1 makes the upper bound 2*base inclusive.
            int Jitter  = r.Next(basedelay * 2 + 1); // Get random number from [0 to 2 * basedelay], so avg is basedelay.
            var delay = basedelay + Jitter;
            LogManager.Instance.LogInfo("Waiting for reconnect with " + delay + "ms delay");
            // Period Infinite makes this a one-shot; a further attempt needs another
            // scheduleReconnect call.
            reconnectTimer.Change(delay, Timeout.Infinite);
            this.isScheduledReconnect = true;
        }
        #endregion

        #region push endpoint resolver callback
        /// <summary>
        /// Takes the resolver's result. A success with a non-blank, parseable URL is applied
        /// through UpdateSettings; any other outcome falls back to the default endpoint. In every
        /// case it ends by calling the stored post callback.
        /// </summary>
        public void push_endpoint_resolver_callback(CHIME_RESULT result, String endpoint, IntPtr context)
        {
            bool success = false;
            string onPostGetEndpointUrl = string.Empty;
            if (result == CHIME_RESULT.CHIME_RESULT_SUCCESS && !String.IsNullOrWhiteSpace(endpoint))
            {
                try
                {
                    // The URL is stored before parsing, so an unparseable endpoint still reaches
                    // the post callback as its string, while a resolver failure passes an empty
                    // string.
                    onPostGetEndpointUrl = (string)endpoint.Clone();
                    var pushEndpointUri = new Uri(onPostGetEndpointUrl);

                    if (onPreGetEndpoint != null)
                    {
                        onPreGetEndpoint.Invoke(onPostGetEndpointUrl);
                    }

                    // Only an https scheme turns on Secure; any other scheme, such as http, turns
                    // it off.
                    var secure = Uri.UriSchemeHttps.Equals(pushEndpointUri.Scheme, StringComparison.OrdinalIgnoreCase);
                    // The port is cast to UInt16, which holds every valid URI port. The path goes
                    // through as the URI's absolute path.
                    JuggernautManager.Instance.UpdateSettings(pushEndpointUri.Host, (UInt16)pushEndpointUri.Port, secure, pushEndpointUri.AbsolutePath, false);
                  
                    success = true;
                    JuggHelper.CreateGetPushEndpointSucessEvent();
                }
                catch (UriFormatException)
                {
                    LogManager.Instance.LogWarning("Juggernaut:: resolver callback's uri is invalid, ", endpoint);
                }
            }
            else
            {
                // resolver failed
                // fallback to default
                LogManager.Instance.LogError("Could not resolve endpoint from multi zone push resolver, schedule reconnect to the existing jugg endpoint. Exception code {0}", result);
            }

            // Covers both a resolver failure and a malformed URL.
            if (!success)
            {
                JuggHelper.UpdateJuggSettings(Endpoint.JUG_DEFAULT, false);
                // Send this message if we were not able to connect to push
                JuggHelper.CreateGetPushEndpointFailureEvent();
            }

            // Just inform registered function that we are done, schedule will handle real reconnect process
            if (onPostGetEndpoint != null)
            {
                // Always called, so the reconnect scheduled by scheduleReconnect's post callback
                // proceeds whatever the result.
                onPostGetEndpoint.Invoke(onPostGetEndpointUrl);
            }
        }
        #endregion

        /// <summary>
        /// Copies the target handlers under the locks, then runs the action with no lock held.
        /// Handlers can therefore add or remove handlers without deadlocking or changing a list
        /// mid-iteration.
        /// </summary>
        private void dispatchHandlerAction(string channel, Action<IJuggernautEventHandler> action)
        {
            IList<IJuggernautEventHandler> actionList = new List<IJuggernautEventHandler>();

            // A named channel reaches only that channel's handlers, and an unknown channel reaches
            // none. No global handlers are included.
            if (channel != null)
            {
                lock (subscribers)
                {
                    if (subscribers.ContainsKey(channel))
                    {
                        foreach (var handler in subscribers[channel])
                        {
                            actionList.Add(handler);
                        }
                    }
                }
            }
            else
            {
                // A null channel reaches every global handler and then every channel handler. A
                // handler cannot be in both lists, because its Channel picks exactly one.
                lock (handlers)
                {
                    foreach (var handler in handlers)
                    {
                        actionList.Add(handler);
                    }
                }
                lock (subscribers)
                {
                    foreach (var subscriber in subscribers)
                    {
                        foreach (var handler in subscriber.Value)
                        {
                            actionList.Add(handler);
                        }
                    }
                }
            }

            // If one handler throws, handlers later in the list are not called for this event.
            foreach (var handler in actionList)
            {
                action(handler);
            }
        }

        /// <summary>
        /// Connect and disconnect notices use the null-channel path, so they reach global and
        /// channel handlers alike.
        /// </summary>
        private void dispatchConnect()
        {
            dispatchHandlerAction(null, (IJuggernautEventHandler handler) =>
                {
                    handler.Connected(this);
                });
        }

        private void dispatchDisconnect(int error)
        {
            dispatchHandlerAction(null, (IJuggernautEventHandler handler) =>
                {
                    handler.Disconnected(error, this);
                });
        }

        #region JuggernautSerializationMessage
        /// <summary>
        /// Outgoing wire shape: subscribe, unsubscribe and SendMessage use "channel", resubscribe
        /// uses "channels".
        /// </summary>
        [JsonObject]
        private class JuggernautSerializationMessage
        {
            [JsonProperty(PropertyName = "type")]
            public string Type { get; set; }

            [JsonProperty(PropertyName = "channel")]
            public string Channel { get; set; }

            [JsonProperty(PropertyName = "channels")]
            public string[] Channels { get; set; }

            /// <summary>
            /// Filled only by SendMessage, with the current handshake session ID.
            /// </summary>
            [JsonProperty(PropertyName = "except")]
            public string Except { get; set; }

            [JsonProperty(PropertyName = "data")]
            public JuggernautSerializationMessageData Data { get; set; }

            /// <summary>
            /// Used for single-channel actions; Channels stays null.
            /// </summary>
            public JuggernautSerializationMessage(string type, string channel)
            {
                this.Type = type;
                this.Channel = channel;
            }

            /// <summary>
            /// Used for resubscribe; Channel stays null.
            /// </summary>
            public JuggernautSerializationMessage(string type, string[] channels)
            {
                this.Type = type;
                this.Channels = channels;
            }

            [JsonObject]
            public class JuggernautSerializationMessageData
            {

                /// <summary>
                /// The JSON key is "klass", matching the key read back in
                /// JuggernautDeserializeMessageData.
                /// </summary>
                [JsonProperty(PropertyName = "klass")]
                public string ClassName { get; set; }
            }

        }

        /// <summary>
        /// Minimal shape used only to read the channel before choosing handlers. Other fields in
        /// the message are ignored by this pass.
        /// </summary>
        [JsonObject]
        private class JuggernautDeserializeRawMessage
        {
            [JsonProperty(PropertyName = "channel")]
            public string Channel { get; set; }
        }
        /// <summary>
        /// Full incoming shape for typed handlers: channel, an outer type, the sender under "from",
        /// and a data object with its own type, class name and record.
        /// </summary>
        [JsonObject]
        private class JuggernautDeserializeMessage
        {
            [JsonObject]
            public class JuggernautDeserializeMessageData
            {
                [JsonProperty(PropertyName = "type")]
                public string Type { get; set; }
                /// <summary>
                /// Kept as a JObject so it can be passed on as JSON text without knowing its
                /// schema.
                /// </summary>
                [JsonProperty(PropertyName = "record")]
                public JObject Record { get; set; }
                [JsonProperty(PropertyName = "klass")]
                public string ClassName { get; set; }
            }

            [JsonProperty(PropertyName = "data")]
            public JuggernautDeserializeMessageData Data { get; set; }
            [JsonProperty(PropertyName = "channel")]
            public string Channel { get; set; }
            [JsonProperty(PropertyName = "type")]
            public string Type { get; set; }
            [JsonProperty(PropertyName = "from")]
            public Profile From { get; set; }
        }

        #endregion

        /// <summary>
        /// Only connected and disconnected decide behaviour. connecting is set by Connect, and no
        /// shown code sets disconnecting.
        /// </summary>
        public enum JuggernautConnectionState
        {
            connecting,
            connected,
            disconnecting,
            disconnected
        }

        /// <summary>
        /// Handler for AddChannelActionRaw. It gets the unparsed message text, because dispatch
        /// sends raw text to every handler that is not a JuggernautEventHandler.
        /// </summary>
        private class JuggernautRawEventHandler : IJuggernautEventHandler
        {
            string _channel { get; set; }
            Action _connectionAction { get; set; }
            Action<int> _disconnectionAction { get; set; }
            Action<string> _channelAction { get; set; }

            public JuggernautRawEventHandler(string channel, Action connectionAction, Action<int> disconnectionAction, Action<string> channelAction)
            {
                this._channel = channel;
                this._connectionAction = connectionAction;
                this._disconnectionAction = disconnectionAction;
                this._channelAction = channelAction;
            }

            public string Channel
            {
                get { return _channel; }
                set { _channel = value; }
            }

            public void Connected(IJuggernaut juggernaut)
            {
                if (_connectionAction != null)
                {
                    _connectionAction.Invoke();
                }
            }

            public void Disconnected(int error, IJuggernaut juggernaut)
            {
                if (_disconnectionAction != null)
                {
                    _disconnectionAction.Invoke(error);
                }
            }

            /// <summary>
            /// Dispatch never calls this for raw handlers, so it is left empty.
            /// </summary>
            public void ReceivedMessage(IJuggernaut juggernaut, string channel, string type, string className, string record, Profile from)
            {
            }

            public void ReceivedMessageRaw(IJuggernaut juggernaut, string message)
            {
                if (_channelAction != null)
                {
                    _channelAction.Invoke(message);
                }
            }
        }

        /// <summary>
        /// Handler used by the connection, disconnection and typed channel actions. Only the
        /// callbacks given at construction are invoked; the others stay null and are skipped.
        /// </summary>
        private class JuggernautEventHandler : IJuggernautEventHandler
        {
            string _channel { get; set; }
            Action _connectionAction { get; set; }
            Action<int> _disconnectionAction { get; set; }
            Action<string, string, string, Profile> _channelAction { get; set; }

            public JuggernautEventHandler(string channel, Action connectionAction, Action<int> disconnectionAction, Action<string, string, string, Profile> channelAction)
            {
                this._channel = channel;
                this._connectionAction = connectionAction;
                this._disconnectionAction = disconnectionAction;
                this._channelAction = channelAction;
            }

            public string Channel
            {
                get { return _channel; }
                set { _channel = value; }
            }

            public void Connected(IJuggernaut juggernaut)
            {
                if (_connectionAction != null)
                {
                    _connectionAction.Invoke();
                }
            }

            public void Disconnected(int error, IJuggernaut juggernaut)
            {
                if (_disconnectionAction != null)
                {
                    _disconnectionAction.Invoke(error);
                }
            }

            public void ReceivedMessage(IJuggernaut juggernaut, string channel, string type, string className, string record, Profile from)
            {
                if (_channelAction != null)
                {
                    _channelAction.Invoke(type, className, record, from);
                }
            }

            /// <summary>
            /// Typed handlers always get the decoded form, so raw text never reaches them.
            /// </summary>
            public void ReceivedMessageRaw(IJuggernaut juggernaut, string message)
            {
            }
        }

        /// <summary>
        /// Returns null when there is no client or no handshake yet. Reading Client can build a
        /// client when Host is set.
        /// </summary>
        public string SessionID
        {
            get
            {
                // Taking a local copy means a concurrent Client = null cannot null the reference
                // between the checks and the SID read.
                var clientRef = this.Client; // Hang on to this reference in case it changes within method and gets nulled.
                if (clientRef != null && clientRef.HandShake != null)
                {
                    return clientRef.HandShake.SID;
                }
                return null;
            }
        }

        public string JuggernautUri { get; set; }
        /// <summary>
        /// Generated on first read and kept until RemoveAllHandlers clears it, so all clients built
        /// in between share one UUID.
        /// </summary>
        private string JuggernautUuid
        {
            get
            {
                if (_juggernautUuid == null)
                {
                    _juggernautUuid = Guid.NewGuid().ToString();
                }
                return _juggernautUuid;
            }
        }

        /// <summary>
        /// With force true, it drops any client and tries to connect even if connected. With force
        /// false, it does nothing unless already disconnected.
        /// </summary>
        public void Reconnect(bool force = true)
        {
            if (!force)
            {
                lock (stateLock)
                {
                    if (this.State != JuggernautConnectionState.disconnected)
                    {
                        LogManager.Instance.LogInfo("Reconnect() while state not disconnected (" + this.State + "), ignoring");
                        return;
                    }
                }
            }
            // The setter closes the current client and sets disconnected, which Connect requires.
            // When no client exists, State is left as it was.
            this.Client = null;
            this.Connect();
        }

        /// <summary>
        /// Guards the read-then-set in Connect and the State checks in Reconnect and
        /// scheduleReconnect. The State setter itself takes no lock.
        /// </summary>
        object stateLock = new object();
        
        JuggernautConnectionState _state;
        /// <summary>
        /// The setter stamps disconnectedTime whenever State moves away from connected, so the
        /// connect metric can report the outage length.
        /// </summary>
        public JuggernautConnectionState State
        {
            get { return _state;}
            set
            {
                // Assigning connected again, or changing between non-connected states, does not
                // move the timestamp.
                var wasConnected = (_state == JuggernautConnectionState.connected && value != _state);
                if (wasConnected)
                {
                    disconnectedTime = DateTime.UtcNow;
                }
                _state = value;
            }
        }

        /// <summary>
        /// Moves disconnected to connecting under stateLock so only one caller starts a connection.
        /// The blocking Client.Connect then runs on a new thread, and success is reported by the
        /// connect callback.
        /// </summary>
        private void Connect()
        {
            // Any state other than disconnected, including connecting, makes this call return with
            // no effect.
            lock (stateLock)
            {
                if (this.State != JuggernautConnectionState.disconnected)
                {
                    LogManager.Instance.LogInfo("Connect() while state not disconnected (" + this.State + "), ignoring");
                    return;
                }

                this.State = JuggernautConnectionState.connecting;
            }
            var t = new Thread(new ThreadStart(()=>
            {
                try
                {
                    LogManager.Instance.LogInfo("Connecting");
                    Client.Connect();
                }
                catch (Exception e)
                {
                    // Puts State back to disconnected so a later Connect or scheduleReconnect can
                    // act. No reconnect is scheduled from here.
                    State = JuggernautConnectionState.disconnected;
                    LogManager.Instance.LogError("Exception thrown in SocketIOClient.Connect:" + e);
                }
            }));

            t.Start();
        }

        /// <summary>
        /// Counts channels, not handlers, and reads the map without taking its lock.
        /// </summary>
        public void DebugPrintStats()
        {
            LogManager.Instance.LogInfo(String.Format("Juggernaut:There are {0} subscriptions that have not unsubscribed**", subscribers.Count));
        }

        /// <summary>
        /// Host, Port and Secure make up BaseUriString. An empty Host stops the Client getter from
        /// building a client.
        /// </summary>
        public string Host { get; set; }

        public int Port { get; set; }

        public bool Secure { get; set; }

        /// <summary>
        /// Base headers copied into each new client; the getter adds the cookie and capability
        /// headers to the copy, not here.
        /// </summary>
        public NameValueCollection Headers
        {
            get { return _headers; }
            set { _headers = value; }
        }

        NameValueCollection _headers = new NameValueCollection();

        string BaseUriString { get { return String.Format("{0}://{1}:{2}/", (Secure? "https" : "http"), Host, Port); } }

        #region IDisposable
        /// <summary>
        /// Only the disposing path does work. It unregisters events, logs leftover channels,
        /// empties both collections, disposes the timer and then disposes and drops the client.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Done first so a network event arriving during disposal no longer triggers
                // scheduleReconnect.
                EventManager.Instance.UnregisterAll(this);
                var currentSubscriber = subscribers;
                var currentHandler = handlers;
                if (currentSubscriber.Count > 0)
                {
                    foreach (var subscriber in currentSubscriber)
                    {
                        LogManager.Instance.LogInfo("****Undeleted jug subscriber" + subscriber.Key);
                    }
                }
                LogManager.Instance.LogInfo(String.Format("Disposing Juggernaut. Subscribers/Handlers Count {0}/{1}", currentSubscriber.Count, currentHandler.Count));
                currentSubscriber.Clear();
                currentHandler.Clear();

                // dispose: true releases the timer. A later scheduleReconnect would create a new
                // one.
                ResetReconnectTimer(dispose: true);

                subscribers = currentSubscriber;
                handlers = currentHandler;

                // Checks the field directly, so the getter cannot build a new client just to
                // dispose it.
                if (_client != null)
                {
                    Client.Dispose();
                    Client = null; // Let the client reset via getter.
                    LogManager.Instance.LogInfo("Disposing Juggernaut. set client to null");
                }
            }
        }

        /// <summary>
        /// Suppresses finalization, since the finalizer's Dispose(false) does nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Juggernaut()
        {
            Dispose(false);
        }
        #endregion

        #region IJuggernaut
        /// <summary>
        /// A null channel puts the handler on the global list, so the action runs on each connect.
        /// The returned handler is the token to pass back for removal.
        /// </summary>
        public object AddConnectionAction(Action action)
        {
            JuggernautEventHandler handler = new JuggernautEventHandler(null, action, null, null);

            AddEventHandler(handler);

            return handler; // return handle to delete (remove) this handler call later
        }

        /// <summary>
        /// A handle that is not an IJuggernautEventHandler becomes null, and RemoveEventHandler
        /// then throws when it reads Channel.
        /// </summary>
        public void RemoveConnectionAction(object handle)
        {
            RemoveEventHandler(handle as IJuggernautEventHandler);
        }

        /// <summary>
        /// Like AddConnectionAction, but the action receives the disconnect code: 1 for an
        /// unexpected socket close, 0 for a server disconnect.
        /// </summary>
        public object AddDisconnectionAction(Action<int> action)
        {
            JuggernautEventHandler handler = new JuggernautEventHandler(null, null, action, null);
            
            AddEventHandler(handler);

            return handler; // return handle to delete (remove) this handler call later
        }

        public void RemoveDisconnectionAction(object handle)
        {
            RemoveEventHandler(handle as IJuggernautEventHandler);
        }

        /// <summary>
        /// The channel handler gets (type, className, record JSON, sender). Adding the first
        /// channel starts a connection.
        /// </summary>
        public object AddChannelAction(string channel, Action<string, string, string, Profile> action)
        {
            LogManager.Instance.LogInfo(String.Format("Juggernaut:AddChannelAction:Channel:{0}", channel));
            JuggernautEventHandler handler = new JuggernautEventHandler(channel, null, null, action);

            AddEventHandler(handler);

            return handler; // return handle to delete (remove) this handler call later
        }

        /// <summary>
        /// Same as AddChannelAction, but the action gets the whole message text without parsing.
        /// </summary>
        public object AddChannelActionRaw(string channel, Action<string> action)
        {
            LogManager.Instance.LogInfo(String.Format("Juggernaut::AddChannelAction:Channel:{0}", channel));
            JuggernautRawEventHandler handler = new JuggernautRawEventHandler(channel, null, null, action);

            AddEventHandler(handler);

            return handler; // return handle to delete (remove) this handler call later
        }

        public void RemoveChannelAction(object handle)
        {
            var eventHandler = handle as IJuggernautEventHandler;
            // Unlike the connection and disconnection removers, a null or foreign handle is logged
            // and ignored here.
            if (eventHandler == null)
            {
                LogManager.Instance.LogInfo("Juggernaut:RemoveChannelAction: handle is null.");
                return;
            }

            LogManager.Instance.LogInfo(String.Format("Juggernaut:RemoveChannelAction:{0}", eventHandler.Channel));
            RemoveEventHandler(eventHandler);
        }

        /// <summary>
        /// Removes every handler, unsubscribes all channels and drops the client.
        /// </summary>
        public void RemoveAllActions()
        {
            RemoveAllHandlers();
        }
        #endregion
    }
}
