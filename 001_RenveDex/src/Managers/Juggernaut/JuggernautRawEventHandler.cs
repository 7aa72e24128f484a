using System;
using RenveDex.Models;
using Newtonsoft.Json;

namespace RenveDex.Managers.Juggernaut
{
    /// <summary>
    /// Implementation of _IJuggernautRawEventHandler_ interface that will be passed into Juggernaut
    /// for handling Juggernaut raw events (eg. connection, disconnection and channel actions)
    /// </summary>
    internal class JuggernautRawEventHandler : IJuggernautEventHandler
    {
        /// <summary>
        /// Raw variant: the message is handed on unparsed, so no JSON is required of it.
        /// </summary>
        private string _channel { get; set; }                           // Channel this handler is bound to
        private Action _connectionAction { get; set; }                  // Action for handling Juggernaut connection
        private Action<int> _disconnectionAction { get; set; }          // Action for handling Juggernaut disconnection
        private Action<string> _channelAction { get; set; }             // Action for handling Juggernaut channel messages
        /// <summary>
        /// Constructor for _IJuggernautRawEventHandler_ class
        /// </summary>
        /// <param name="channel">Channel this handler is bound to</param>
        /// <param name="connectionAction">Action for handling Juggernaut connection</param>
        /// <param name="disconnectionAction">Action for handling Juggernaut disconnection</param>
        /// <param name="channelAction">Action for handling Juggernaut channel messages</param>
        public JuggernautRawEventHandler(
            string channel,
            Action connectionAction,
            Action<int> disconnectionAction,
            Action<string> channelAction)
        {
            _channel = channel;
            _connectionAction = connectionAction;
            _disconnectionAction = disconnectionAction;
            _channelAction = channelAction;
        }

        public string Channel { get { return _channel; } set { _channel = value; } }

        public void Connected(IJuggernaut juggernaut)
        {
            if (_connectionAction != null)
            {
                _connectionAction();
            }
        }

        public void Disconnected(int error, IJuggernaut juggernaut)
        {
            if (_disconnectionAction != null)
            {
                _disconnectionAction(error);
            }
        }

        /// <summary>
        /// No parsing and no logging happen here; the action receives the exact string from the
        /// connection.
        /// </summary>
        public void ReceivedMessage(IJuggernaut juggernaut, string message)
        {
            if (_channelAction != null)
            {
                _channelAction(message);
            }
        }
    }
}
