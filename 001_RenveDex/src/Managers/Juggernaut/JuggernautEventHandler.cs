using System;
using RenveDex.Models;
using RenveDex.Models.Serialization;
using Newtonsoft.Json;

namespace RenveDex.Managers.Juggernaut
{
    /// <summary>
    /// Implementation of _IJuggernautEventHandler_ interface that will be passed into Juggernaut
    /// for handling Juggernaut events (eg. connection, disconnection and channel actions)
    /// </summary>
    internal class JuggernautEventHandler : IJuggernautEventHandler
    {
        /// <summary>
        /// Bound channel; it can also be changed later through the public Channel property.
        /// </summary>
        private string _channel { get; set; }                           // Channel this handler is bound to
        private Action _connectionAction { get; set; }                  // Action for handling Juggernaut connection
        private Action<int> _disconnectionAction { get; set; }          // Action for handling Juggernaut disconnection
        private Action<string, string, string, Profile> _channelAction { get; set; }   // Action for handling Juggernaut channel messages
        /// <summary>
        /// Constructor for _JuggernautEventHandler_ class
        /// </summary>
        /// <param name="channel">Channel this handler is bound to</param>
        /// <param name="connectionAction">Action for handling Juggernaut connection</param>
        /// <param name="disconnectionAction">Action for handling Juggernaut disconnection</param>
        /// <param name="channelAction">Action for handling Juggernaut channel messages</param>
        public JuggernautEventHandler(
            string channel,
            Action connectionAction,
            Action<int> disconnectionAction,
            Action<string, string, string, Profile> channelAction)
        {
            _channel = channel;
            _connectionAction = connectionAction;
            _disconnectionAction = disconnectionAction;
            _channelAction = channelAction;
        }

        public string Channel { get { return _channel; } set { _channel = value; } }

        /// <summary>
        /// Each action is optional; a null action turns the matching event into a no-op.
        /// </summary>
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
        /// Forwards the parsed fields; the juggernaut and channel arguments are not passed on to
        /// the action.
        /// </summary>
        private void ReceivedMessage(IJuggernaut juggernaut, string channel, string type, string className, string record, Profile from)
        {
            if (_channelAction != null)
            {
                _channelAction(type, className, record, from);
            }
        }

        /// <summary>
        /// Parses the raw JSON before dispatch. A message without a "data" object makes Data null,
        /// and the dereference below throws.
        /// </summary>
        public void ReceivedMessage(IJuggernaut juggernaut, string rawMessage)
        {
            JuggernautDeserializeMessage message = JsonConvert.DeserializeObject<JuggernautDeserializeMessage>(rawMessage);
            // The inner data type wins over the outer type, so an inner "publish" overrides an
            // outer value; the outer type is used only when the inner one is absent.
            ReceivedMessage(juggernaut, message.Channel, message.Data.Type ?? message.Type,
                message.Data.ClassName, message.Data.Record?.ToString(), message.From);

            // Logging comes after dispatch, so an exception thrown by the action skips this log
            // line.
            LogManager.Instance.LogInfo(String.Format("**JuggernautEventHandler::ReceivedMessage - Channel:{0}, DataType:{1}, ClassName:{2}, From :{3}",
                message.Channel, message.Data.Type, message.Data.ClassName, message.From), true);
        }
    }
}
