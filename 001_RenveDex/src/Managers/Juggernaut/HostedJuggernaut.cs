using System.Web;
using RenveDex.Helpers;

namespace RenveDex.Managers.Juggernaut
{
    /// <summary>
    /// Variant for the hybrid client: subscriptions go to the embedded web client as injected
    /// script, and publishing and settings changes do nothing.
    /// </summary>
    public class HostedJuggernaut : BaseJuggernaut
    {
        /// <summary>
        /// Sends a push message to a native client to subscribe to a channel
        /// </summary>
        /// <param name="channel">Channel name.</param>
        /// <param name="handler">Handler delegate for the channel messages.</param>
        protected override void SubscribeToChannel(string channel, IJuggernautEventHandler handler)
        {
            // A null or empty channel is dropped silently, so no push message is sent and no error
            // is raised.
            if (string.IsNullOrEmpty(channel))
            {
                return;
            }

            // The handler is not used here; the embedded client receives only the message type and
            // channel name.
            JSInjectionHelper.EvaluateSendPushmessage(Helpers.MessageType.PushSubscribe, channel);
            return;
        }

        /// <summary>
        /// Sends a push message to a native client to unsubscribe from a channel
        /// </summary>
        /// <param name="channel">Channel name.</param>
        /// <param name="handler">Handler delegate for the channel messages.</param>
        protected override void UnsubscribeFromChannel(string channel, IJuggernautEventHandler handler)
        {
            if (string.IsNullOrEmpty(channel))
            {
                return;
            }

            // Unsubscribing mirrors subscribing: same empty-channel guard, same script injection,
            // handler ignored.
            JSInjectionHelper.EvaluateSendPushmessage(Helpers.MessageType.PushUnsubscribe, channel);
        }

        /// <summary>
        /// Publishing a message from a hybrid client to the backend via Juggernaut is unsupported for now
        /// </summary>
        /// <param name="channel">Channel to publish to</param>
        /// <param name="data">Arbitrary serialized string to be published.</param>
        public override void PublishMessage(string channel, string data)
        {
        }

        /// <summary>
        /// Publishing a message from a hybrid client to the backend via Juggernaut is unsupported for now
        /// </summary>
        /// <typeparam name="T">Model type to be published.</typeparam>
        /// <param name="channel">Channel to publish to</param>
        /// <param name="type">Publish type: create | update | destroy</param>
        public override void PublishMessage<T>(string channel, string type)
        {
        }

        /// <summary>
        /// The hosted client takes no host, port or path, so endpoint updates from the resolver
        /// have no effect on it.
        /// </summary>
        public override void UpdateSettings(string host, ushort port, bool secure, string juggUri, bool connect = true)
        {
            // No-Op for hosted client
        }
    }
}
