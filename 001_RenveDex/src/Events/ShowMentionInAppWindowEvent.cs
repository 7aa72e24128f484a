using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Opens a mention in the main window.
    /// </summary>
    public class ShowMentionInAppWindowEvent : EvmevoBaseEvent
    {
        public ShowMentionInAppWindowEvent(ChatRoomMention mention)
        {
            Mention = mention;
        }

        public ChatRoomMention Mention { get; private set; }
    }
}
