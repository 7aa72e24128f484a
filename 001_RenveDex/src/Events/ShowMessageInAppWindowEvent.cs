using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Unlike the group events it does not derive from EvmevoBaseEvent; the message is fixed at
    /// construction.
    /// </summary>
    public class ShowMessageInAppWindowEvent
    {
		/// <summary>
		/// ShowMessageInAppWindowEvent
		/// </summary>
		/// <param name="message"></param>
        public ShowMessageInAppWindowEvent(AbstractMessage message)
        {
            Message = message;
        }

        /// <summary>
        /// Text Message data; null for a room message
        /// </summary>
        public TextMessage TextMessage => Message as TextMessage;

        /// <summary>
        /// The message as its handlers read it, which also accept room messages.
        /// </summary>
        public AbstractMessage Message { get; private set; }
    }
}
