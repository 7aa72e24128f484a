using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Unlike the group events it does not derive from EvmevoBaseEvent; TextMessage is fixed at
    /// construction.
    /// </summary>
    public class ShowMessageInAppWindowEvent
    {
		/// <summary>
		/// ShowMessageInAppWindowEvent
		/// </summary>
		/// <param name="message"></param>
        public ShowMessageInAppWindowEvent(TextMessage message)
        {
            TextMessage = message;
        }

        /// <summary>
        /// Text Message data
        /// </summary>
        public TextMessage TextMessage { get; private set; }

        /// <summary>
        /// The message as its handlers read it, which also accept room messages.
        /// </summary>
        public AbstractMessage Message => TextMessage;
    }
}
