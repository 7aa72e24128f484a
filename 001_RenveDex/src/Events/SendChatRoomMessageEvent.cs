using System.Collections.Generic;
using System.Windows.Documents;
using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// A room message to send, with its mentions and the paragraph it was typed in.
    /// </summary>
    public class SendChatRoomMessageEvent : EvmevoBaseEvent
    {
        public List<ChatRoomMention> ChatRoomMentions { get; set; }
        public string Content { get; set; }
        public Paragraph Paragraph { get; set; }
    }
}
