/*
 * Keeps a registry of event handlers for a push connection and fans incoming events out to them.
 * Concrete subclasses supply the transport through the abstract subscribe, unsubscribe, publish
 * and settings members. Handlers without a channel sit in a flat list, while channel handlers are
 * grouped by channel name, and the first or last handler on a channel triggers the subclass
 * subscribe or unsubscribe. The Add*Action methods wrap a callback in a handler, register it and
 * return it as an opaque handle for the Remove* methods. Subclasses call the Dispatch methods,
 * which copy the matching handlers before invoking them.
 */
using System;
using System.Collections.Generic;
using RenveDex.Models;

using Newtonsoft.Json;
using System.Linq;

namespace RenveDex.Managers.Juggernaut
{
    public abstract class BaseJuggernaut : IJuggernaut, IDisposable
    {
        /// <summary>
        /// Handlers whose Channel is null, such as those made by AddConnectionAction and
        /// AddDisconnectionAction; guarded by locking the list itself.
        /// </summary>
        private IList<IJuggernautEventHandler> handlers = new List<IJuggernautEventHandler>();
        /// <summary>
        /// Maps a channel name to its handlers, locked on the dictionary itself. A key exists only
        /// while its list is non-empty: AddEventHandler creates it with the first handler and
        /// RemoveEventHandler deletes it with the last.
        /// </summary>
        protected IDictionary<string, IList<IJuggernautEventHandler>> subscribers = new Dictionary<string, IList<IJuggernautEventHandler>>();
        /// <summary>
        /// Counts channels, not handlers: two handlers on one channel give 1.
        /// </summary>
        internal int Subscriptions { get { return this.subscribers.Count; } }
        public virtual string SessionID { get; set; }
        public virtual Juggernaut.JuggernautConnectionState State { get; protected set; }

        protected abstract void SubscribeToChannel(string channel, IJuggernautEventHandler handler);
        protected abstract void UnsubscribeFromChannel(string channel, IJuggernautEventHandler handler);

        public abstract void PublishMessage(string channel, string data);
        public abstract void PublishMessage<T>(string channel, string type);

        public abstract void UpdateSettings(string host, ushort port, bool secure, string juggUri, bool connect = true);

        /// <summary>
        /// Returns a fresh copy, so callers invoke handlers without holding either lock, and a
        /// handler that adds or removes handlers during dispatch does not alter the list being
        /// iterated. A channel name yields only that channel's handlers, or an empty list if it is
        /// unknown; null yields the channel-less handlers followed by every channel's handlers.
        /// </summary>
        private IList<IJuggernautEventHandler> GetHandlers(string channel = null)
        {            
            IList<IJuggernautEventHandler> list = new List<IJuggernautEventHandler>();
            if (channel != null)
            {
                lock (subscribers)
                {
                    if (subscribers.ContainsKey(channel))
                    {
                        foreach (IJuggernautEventHandler handler in subscribers[channel])
                        {
                            list.Add(handler);
                        }
                    }
                }
            }
            else
            {
                // The two locks are taken one after the other, never nested.
                lock (this.handlers)
                {
                    foreach (IJuggernautEventHandler handler in handlers)
                    {
                        list.Add(handler);
                    }
                }

                lock (subscribers)
                {
                    foreach (KeyValuePair<string, IList<IJuggernautEventHandler>> entry in subscribers)
                    {
                        foreach (IJuggernautEventHandler handler in entry.Value)
                        {
                            list.Add(handler);
                        }
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Mirror of AddEventHandler: the handler's own Channel decides which collection it leaves.
        /// Removing an unknown handler or channel only logs a warning.
        /// </summary>
        protected void RemoveEventHandler(IJuggernautEventHandler handler)
        {
            String channel = handler.Channel;
            if (channel == null)
            {
                lock (this.handlers)
                {
                    this.handlers.Remove(handler);
                }
            }
            else
            {
                lock (subscribers)
                {
                    if (subscribers.ContainsKey(channel))
                    {
                        if (subscribers[channel].Contains(handler))
                        {
                            subscribers[channel].Remove(handler);
                            // Only removing the last handler on a channel drops the key and calls
                            // UnsubscribeFromChannel, passing the handler just removed; this still
                            // runs under the dictionary lock.
                            if (subscribers[channel].Count == 0)
                            {
                                subscribers.Remove(channel);
                                // No more handlers on this channel, unsubscribe to the channel
                                this.UnsubscribeFromChannel(channel, handler);
                            }
                        }
                        else
                        {
                            LogManager.Instance.LogWarning("Tried to remove non-existant handler for channel ", channel);
                        }
                    }
                    else
                    {
                        LogManager.Instance.LogWarning("Tried to remove non-existant channel ", channel);
                    }
                }
            }
        }

        /// <summary>
        /// Notifies every registered handler, channel-less and channel-bound alike, because
        /// GetHandlers is called with no channel.
        /// </summary>
        protected void DispatchConnect()
        {
            foreach (IJuggernautEventHandler handler in this.GetHandlers())
            {
                handler.Connected(this);
            }
        }

        /// <summary>
        /// Same fan-out as DispatchConnect; the error code is passed on unchanged.
        /// </summary>
        protected void DispatchDisconnect(int error)
        {
            foreach (IJuggernautEventHandler handler in this.GetHandlers())
            {
                handler.Disconnected(error, this);
            }
        }

        /// <summary>
        /// Registering the same handler twice leaves one entry. For a new channel,
        /// SubscribeToChannel is called once, under the dictionary lock and before the handler is
        /// in the list; later handlers on that channel only join the list.
        /// </summary>
        protected void AddEventHandler(IJuggernautEventHandler handler)
        {
            String channel = handler.Channel;
            if (channel == null)
            {
                lock (this.handlers)
                {
                    if (!this.handlers.Contains(handler))
                    {
                        this.handlers.Add(handler);
                    }
                }
            }
            else
            {
                lock (subscribers)
                {
                    if (!subscribers.ContainsKey(channel))
                    {
                        subscribers.Add(channel, new List<IJuggernautEventHandler>());
                        
                        // We can only subscribe to a channel with a channel specific handler, see above
                        this.SubscribeToChannel(channel, handler);
                    }

                    // There may already be other entries on this channel, but we need to make sure we have one with our channel.
                    if (!subscribers[channel].Contains(handler))
                    {
                        subscribers[channel].Add(handler);
                    }
                }
            }
        }

        /// <summary>
        /// The JSON is parsed only to read its channel; each handler receives the original text,
        /// not the parsed object. A message with no channel value reaches GetHandlers with null,
        /// which returns every handler.
        /// </summary>
        public void DispatchMessage(string messageText)
        {
            if (messageText == null)
            {
                return;
            }

            JuggernautDeserializeRawMessage raw = JsonConvert.DeserializeObject<JuggernautDeserializeRawMessage>(messageText);
            IList<IJuggernautEventHandler> handlers = GetHandlers(raw.Channel);
            // With no handler for the channel, the message is dropped after a warning.
            if (handlers.Count < 1)
            {
                LogManager.Instance.LogWarning("**BaseJuggernaut::DispatchMessage - No message handlers registered on channel ", raw.Channel);
                return;
            }

            foreach (IJuggernautEventHandler handler in handlers)
            {
                handler.ReceivedMessage(this, messageText);
            }

            LogManager.Instance.LogInfo(String.Format("**BaseJuggernaut::DispatchMessage - MessageText {0}", messageText), true);
        }

        /// <summary>
        /// The returned handler is the handle RemoveChannelAction expects; keep it to unregister
        /// later.
        /// </summary>
        public virtual object AddChannelAction(string channel, Action<string, string, string, Profile> action)
        {
            LogManager.Instance.LogInfo(String.Format("BaseJuggernaut::AddChannelAction:: Channel:{0}", channel));
            JuggernautEventHandler handler = new JuggernautEventHandler(channel, null, null, action);
            this.AddEventHandler(handler);
            return handler;
        }

        /// <summary>
        /// Same as AddChannelAction, but the handler wraps a single-string callback; both methods
        /// log the same text.
        /// </summary>
        public virtual object AddChannelActionRaw(string channel, Action<string> action)
        {
            LogManager.Instance.LogInfo(String.Format("BaseJuggernaut::AddChannelAction:: Channel:{0}", channel));
            JuggernautRawEventHandler handler = new JuggernautRawEventHandler(channel, null, null, action);
            this.AddEventHandler(handler);
            return handler;
        }

        /// <summary>
        /// Channel is null, so the handler lands in the flat list and no channel subscription is
        /// made.
        /// </summary>
        public object AddConnectionAction(Action action)
        {
            JuggernautEventHandler handler = new JuggernautEventHandler(null, action, null, null);
            this.AddEventHandler(handler);
            return handler;
        }

        public object AddDisconnectionAction(Action<int> action)
        {
            JuggernautEventHandler handler = new JuggernautEventHandler(null, null, action, null);
            this.AddEventHandler(handler);
            return handler;
        }

        /// <summary>
        /// RemoveAllHandlers already unsubscribes and empties both collections, so the two Clear
        /// calls after it act on empty collections.
        /// </summary>
        public void RemoveAllActions()
        {
            this.RemoveAllHandlers();
            this.subscribers.Clear();
            this.handlers.Clear();
        }

        /// <summary>
        /// A handle that is not a handler, including null, is logged and ignored.
        /// </summary>
        public virtual void RemoveChannelAction(object handle)
        {
            var handler = handle as IJuggernautEventHandler;
            if (handler == null)
            {
                LogManager.Instance.LogInfo("BaseJuggernaut::RemoveChannelAction:: handle is null.");
                return;
            }
            
            LogManager.Instance.LogInfo(String.Format("BaseJuggernaut::RemoveChannelAction:: {0}", handler.Channel));
            this.RemoveEventHandler(handler);
        }

        public virtual void RemoveConnectionAction(object handle)
        {
            var handler = handle as IJuggernautEventHandler;
            this.RemoveEventHandler(handler);
        }

        public virtual void RemoveDisconnectionAction(object handle)
        {
            var handler = handle as IJuggernautEventHandler;
            this.RemoveEventHandler(handler);
        }

        /// <summary>
        /// Unlike RemoveEventHandler, UnsubscribeFromChannel is called once per handler, so a
        /// channel with three handlers gets three calls. Both collections end empty.
        /// </summary>
        public virtual void RemoveAllHandlers()
        {            
            lock(subscribers)
            {
                foreach (String channel in subscribers.Keys)
                {
                    foreach (IJuggernautEventHandler handler in subscribers[channel])
                    {
                        this.UnsubscribeFromChannel(channel, handler);
                    }
                }
                this.subscribers.Clear();
            }
            lock (this.handlers)
            {
                this.handlers.Clear();
            }
        }

        /// <summary>
        /// Returns a copy of the channel names at the time of the call; later changes do not show
        /// in it.
        /// </summary>
        public List<string> GetActiveChannels()
        {
            if (this.subscribers != null)
            {
                return this.subscribers.Keys.ToList();
            }
            return null;
        }

        /// <summary>
        /// Unregisters from the event manager, logs each channel still subscribed, then empties
        /// both collections without calling UnsubscribeFromChannel. The same collection objects are
        /// kept, so the instance can still register handlers afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            EventManager.Instance.UnregisterAll(this);
            IDictionary<string, IList<IJuggernautEventHandler>> tmpSubs = this.subscribers;
            IList<IJuggernautEventHandler> tmpHandlers = this.handlers;
            if (tmpSubs.Count > 0)
            {
                foreach (KeyValuePair<string, IList<IJuggernautEventHandler>> channelSubscribers in tmpSubs)
                {
                    LogManager.Instance.LogInfo("****Undeleted jug subscriber" + channelSubscribers.Key);
                }
            }

            LogManager.Instance.LogInfo("Disposing Juggernaut. Subscribers/Handlers Count", tmpSubs.Count, "/", tmpHandlers.Count);
            tmpSubs.Clear();
            tmpHandlers.Clear();
            this.subscribers = tmpSubs;
            this.handlers = tmpHandlers;
        }

    }
}
