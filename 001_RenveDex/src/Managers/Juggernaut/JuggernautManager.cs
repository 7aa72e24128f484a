using RenveDex.Helpers;
using RenveDex.Models;
using RenveDex.Models.Serialization;
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Web;
using RenveDex.Resolver;

namespace RenveDex.Managers.Juggernaut
{
    /// <summary>
    /// JuggernautManager singleton. Intended to be accessed from outside of this file
    /// </summary>
    public class JuggernautManager : IJuggernautManager
    {
        #region Private members and variables
        /// <summary>
        /// Held as the interface so the internal setter can swap in another implementation.
        /// </summary>
        private static IJuggernautManager managerInstance;
        private Action<string> onPreGetEndpoint;
        private Action<string> onPostGetEndpoint;
        private BaseJuggernaut _jugInstance = null;
        private push_endpoint_resolver_callback_t pushEndpointCallback;
        private static object instanceLock = new object();
        #endregion
        /// <summary>
        /// Constructor for _JuggernautManager_ class
        /// </summary>
        private JuggernautManager()
        {
        }

        #region Private methods
        /// <summary>
        /// Logs an error each time the instance is missing, so callers that poll it repeatedly log
        /// repeatedly.
        /// </summary>
        public bool TryGetJuggernaut(out IJuggernaut juggernaut)
        {
            juggernaut = _jugInstance;
            if (_jugInstance == null)
            {
                LogManager.Instance.LogError("JuggernautManager:: juggernaut is null");
                return false;
            }
            return true;
        }

        #endregion

        public static IJuggernautManager Instance
        {
            get
            {
                // Double-checked locking: the first check skips the lock once created; the second
                // stops two threads racing past the first check from building two instances.
                if (managerInstance == null)
                {
                    lock (instanceLock)
                    {
                        if (managerInstance == null)
                        {
                            managerInstance = new JuggernautManager();
                            LogManager.Instance.LogInfo("JuggernautManager has been created");
                        }
                    }
                }

                return managerInstance;
            }
            internal set
            {
                lock (instanceLock)
                {
                    managerInstance = value;
                }
            }
        }

        /// <summary>
        /// On the hybrid path no endpoint is resolved and no auth token is set; only the native
        /// path does both.
        /// </summary>
        public async Task InitAsync(string sessionToken, bool isHybridClient)
        {
            if(isHybridClient)
            {
                LogManager.Instance.LogInfo("JuggernautManager:: Instantiating the hosted Jugg...");
                _jugInstance = new HostedJuggernaut();
            }
            else
            {
                LogManager.Instance.LogInfo("JuggernautManager:: Instantiating the native Jugg...");
                // The delegate is kept in a field so the callback passed to the resolver stays
                // referenced for as long as the manager lives.
                pushEndpointCallback = push_endpoint_resolver_callback;
                _jugInstance = new Juggernaut();

                // On the native client, retrieve the Push endpoint through the resolver
                string juggResolverEndpoint = await GetEndpointAsync();

                // If no endpoint was retrieved
                if (string.IsNullOrEmpty(juggResolverEndpoint))
                {
                    LogManager.Instance.LogWarning("Failed to retrieve the Push endpoint through the Resolver");
                    // Returns with the native instance already created but with no endpoint saved
                    // and no auth token set.
                    return;
                }

                // Save the retrieved endpoint in the endpoint manager
                LogManager.Instance.LogInfo("Retrieved the endpoint; updating the endpoint manager...");
                // The endpoint has to be stored before GetUri below, which reads it back from the
                // endpoint manager.
                EndpointManager.Instance.UpdateEndpoint(Endpoint.JUG, juggResolverEndpoint);

                // Set up the AuthToken to hit the server with the JUG endpoint
                Uri juggEndpointUri = EndpointManager.Instance.GetUri(Endpoint.JUG);
                RestRequestManager.Instance.SetAuthToken(sessionToken, juggEndpointUri);
            }
        }

        /// <summary>
        /// Callback for when push endpoint resolver returns
        /// from the resolver.
        /// </summary>
        /// <param name="result">Result Code from the Resolver</param>
        /// <param name="endpoint">If !=null, endpoint returned from the resolver callback</param>
        public void push_endpoint_resolver_callback(CHIME_RESULT result, string endpoint, IntPtr context)
        {
            // Starts false so every path that fails to apply the endpoint falls back to the
            // default settings below.
            bool endpointSetSuccessfully = false;
            string oldEndpoint = String.Empty;

            if (result == CHIME_RESULT.CHIME_RESULT_SUCCESS && !String.IsNullOrWhiteSpace(endpoint))
            {
                try
                {
                    // The copy is taken before anything else reads the endpoint string.
                    oldEndpoint = String.Copy(endpoint); // Callback object gets invalidated after this point; memory corruption otherwise

                    // Parsing throws UriFormatException on a bad string, which skips the pre
                    // callback and the settings update.
                    Uri jugResponse = new Uri(oldEndpoint);

                    // Call pre callback as the first thing we do
                    if (onPreGetEndpoint != null)
                    {
                        onPreGetEndpoint(oldEndpoint);
                    }


                    // Update Juggernaut Settings
                    bool SecureConnection = Uri.UriSchemeHttps.Equals(jugResponse.Scheme, StringComparison.OrdinalIgnoreCase);

                    IJuggernaut juggernaut;
                    if (TryGetJuggernaut(out juggernaut))
                    {
                        juggernaut.UpdateSettings(jugResponse.Host, (ushort)jugResponse.Port, SecureConnection, jugResponse.AbsolutePath, false);
                        endpointSetSuccessfully = true;
                        JuggHelper.CreateGetPushEndpointSucessEvent();
                    }
                }
                catch (UriFormatException)
                {
                    LogManager.Instance.LogWarning("JuggernautManager:: resolver callback's uri is invalid, ", endpoint);
                }
            }
            else
            {
                // Reached for a non-success result or for an endpoint that is null or whitespace.
                LogManager.Instance.LogError("JuggernautManager:: Could not resolve endpoint from multi zone push resolver, schedule reconnect to the existing jugg endpoint. Exception code {0}", result);
            }

            // Covers an invalid URI, a missing juggernaut instance and a failed resolve alike.
            if (!endpointSetSuccessfully)
            {
                JuggHelper.UpdateJuggSettings(Endpoint.JUG_DEFAULT, false);
                JuggHelper.CreateGetPushEndpointFailureEvent();
            }

            // Always runs last. oldEndpoint stays empty on every failure, so waiting callers see
            // an empty string rather than no result.
            if(onPostGetEndpoint != null)
            {
                onPostGetEndpoint(oldEndpoint);
            }
        }

        /// <summary>
        /// Returns the handle used by RemoveChannelAction, or null when no juggernaut exists.
        /// </summary>
        public object AddChannelAction<T>(string channel, Action<string, T> action) where T : new()
        {
            IJuggernaut juggernaut;
            if (TryGetJuggernaut(out juggernaut))
            {
                return juggernaut.AddChannelAction(
                  channel,
                  (string type, string className, string record, Profile from) =>
                  {
                      // Only these five types are dispatched; anything else is logged and dropped.
                      if (type == "create" || 
                      type == "update" || 
                      type == "delete" || 
                      type == "destroy" || 
                      type == "publish")
                      {
                          // The class name is looked up in T's namespace: with T in Models and
                          // klass "Profile", this builds "RenveDex.Models.Profile".
                          var typeName = typeof(T).Namespace + "." + className;
                          Type convertedType = Type.GetType(typeName);

                          // An unknown type gives null, IsAssignableFrom returns false, and the
                          // message is skipped without logging.
                          if (typeof(T).IsAssignableFrom(convertedType))
                          {
                              // A missing record yields a default T, so delete-style messages
                              // still reach the action.
                              T data = record != null ? (T)EvmevoSerialization.Instance.RawFromWire(convertedType, record) : (T)Activator.CreateInstance(convertedType);

                              IJuggernautAction juggAction = data as IJuggernautAction;
                              if (juggAction != null)
                              {
                                  juggAction.From = from;
                              }

                              action(type, data);
                          }
                      }
                      else
                      {
                          LogManager.Instance.LogWarning("Ignoring unknown action type: " + type);
                      }
                  });
            }

            return null;
        }

        public void SendMessage<T>(string channel, string type)
        {
            LogManager.Instance.LogInfo("JuggernautManager:: SendMessage for channel = ", channel);

            IJuggernaut juggernaut;
            if (TryGetJuggernaut(out juggernaut))
            {
                juggernaut.PublishMessage<T>(channel, type);
            }
        }

        public void ProcessReceivedMessage(string message)
        {
            LogManager.Instance.LogInfo("JuggernautManager:: ProcessReceivedMessage");

            IJuggernaut juggernaut;
            if (TryGetJuggernaut(out juggernaut))
            {
                juggernaut.DispatchMessage(message);
            }
        }

        public void RemoveChannelAction(object handle)
        {
            LogManager.Instance.LogInfo("JuggernautManager:: RemoveChannelAction");

            IJuggernaut juggernaut;
            if (TryGetJuggernaut(out juggernaut))
            {
                juggernaut.RemoveChannelAction(handle);
            }
        }

        /// <summary>
        /// Debug function used to validate Subscriptions
        /// </summary>
        public void DebugPrintStats()
        {
            if (_jugInstance != null)
            {
                LogManager.Instance.LogInfo(String.Format("JuggernautManager:: There are {0} subscriptions that have not unsubscribed**", _jugInstance.Subscriptions));
            }
        }

        /// <summary>
        /// Set up the juggernaut endpoint to the multi zone endpoint
        /// </summary>
        /// <param name="onPreGetEndpoint">Prior to the callback returns from the resolver, we will callback with endpoint</param>
        /// <param name="onPostGetEndpoint">After we update juggernaut endpoint, we will callback with endpoint</param>
        public void GetEndpoint(Action<string> onPreGetEndpoint, Action<string> onPostGetEndpoint)
        {
            // The callbacks are stored per call, so a later GetEndpoint overwrites callbacks still
            // waiting on an earlier resolve.
            this.onPreGetEndpoint = onPreGetEndpoint;
            this.onPostGetEndpoint = onPostGetEndpoint;
            Resolver.Resolver resolver;
            if(ResolverManager.Instance.TryGetResolver(out resolver))
            {
                // The result arrives through push_endpoint_resolver_callback, which invokes the
                // stored callbacks.
                resolver.GetEndpoint(pushEndpointCallback);
                return;
            }
           
            LogManager.Instance.LogInfo("JuggernautManager:: failed get endpoint, schedule reconnect to the existing jugg endpoint");

            // Without a resolver the post callback fires right away with an empty string, before
            // the settings update below.
            if (onPostGetEndpoint != null)
            {
                onPostGetEndpoint(string.Empty);
            }
            JuggHelper.UpdateJuggSettings(Endpoint.JUG, true);
        }

        /// <summary>
        /// Retrieve the Push endpoint from the API resolver
        /// </summary>
        /// <returns>A string representing the retrieved Push endpoint.</returns>
        public Task<string> GetEndpointAsync()
        {
            // Bridges the resolver callback to a Task; TrySetResult ignores any completion after
            // the first.
            var taskSource = new TaskCompletionSource<string>();

            // Passing null as the pre callback means the task completes only through the post
            // callback, once per resolve.
            GetEndpoint(null, (endpoint) =>
            {
                taskSource.TrySetResult(endpoint);
            });

            return taskSource.Task;
        }

        public void Cleanup()
        {
            if (_jugInstance != null)
            {
                _jugInstance.Dispose();
            }
            // Clears the static instance so the next Instance access builds a fresh manager; this
            // write does not take instanceLock.
            managerInstance = null;
            LogManager.Instance.LogInfo("Set JuggernautManager to null");
        }

        public string SessionID
        {
            get
            {
                return _jugInstance?.SessionID;
            }
        }

        public Juggernaut.JuggernautConnectionState State
        {
            get
            {
                IJuggernaut juggernaut;
                if (TryGetJuggernaut(out juggernaut))
                {
                    return juggernaut.State;
                }
                // With no instance the state reads as disconnected rather than throwing.
                return Juggernaut.JuggernautConnectionState.disconnected;
            }
        }
    }

    /// <summary>
    /// Private helper class to deserialize JSON accordingly for "receivedMessage"
    /// Typically returns back an interesting blob which holds type, record and record class name
    /// Example: { type: 'publish', data: { type: 'publish', klass: 'Profile', record: { ... } }, from: { ... } }
    /// </summary>
    [JsonObject]
    internal class JuggernautDeserializeMessage
    {
        /// <summary>
        /// Incoming wire shape. Data must be present for ReceivedMessage to dispatch without
        /// throwing.
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public JuggernautDeserializeMessageData Data { get; set; }

        [JsonProperty(PropertyName = "channel")]
        public string Channel { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "from")]
        public Profile From { get; set; }
    }

    /// <summary>
    /// Private helper class to deserialize JSON accordingly for "receivedMessage"
    /// Identifies the actual interesting data blob; where "record" typically contains the actual payload for the action
    /// </summary>
    [JsonObject]
    internal class JuggernautDeserializeMessageData
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "record")]
        public JObject Record { get; set; }

        /// <summary>
        /// The wire name is "klass"; it is resolved against the handler's model namespace.
        /// </summary>
        [JsonProperty(PropertyName = "klass")]
        public string ClassName { get; set; }
    }

    /// <summary>
    /// Private helper class to serialize out a subscribe or unsubscribe message to be sent through the native client
    /// </summary>
    [JsonObject]
    internal class JuggernautSerializationMessage
    {
        /// <summary>
        /// Single-channel form; Channels stays null.
        /// </summary>
        public JuggernautSerializationMessage(string type, string channel)
        {
            Type = type;
            Channel = channel;
        }

        /// <summary>
        /// Multi-channel form; Channel stays null.
        /// </summary>
        public JuggernautSerializationMessage(string type, string[] channels)
        {
            Type = type;
            Channels = channels;
        }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "channel")]
        public string Channel { get; set; }

        [JsonProperty(PropertyName = "channels")]
        public string[] Channels { get; set; }

        [JsonProperty(PropertyName = "except")]
        public string Except { get; set; }

        [JsonProperty(PropertyName = "data")]
        public JuggernautSerializationMessageData Data { get; set; }

        /// <summary>
        /// Private helper class to serialize out data for subscribe or unsubscribe messages to be sent through the native client
        /// </summary>
        [JsonObject]
        public class JuggernautSerializationMessageData
        {
            [JsonProperty(PropertyName = "klass")]
            public string ClassName { get; set; }
        }
    }

    [JsonObject]
    internal class JuggernautDeserializeRawMessage
    {
        [JsonProperty(PropertyName = "channel")]
        public string Channel { get; set; }
    }

}
