using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// The user was mentioned in a room; the message is the one the mention came with.
    /// </summary>
    public class IncomingMentionEvent : EvmevoBaseEvent
    {
        public ChatRoomMention ReceivedMention { get; set; }
        public ChatRoomMessage ReceivedMessage => ReceivedMention?.ChatRoomMessage;
    }
}
