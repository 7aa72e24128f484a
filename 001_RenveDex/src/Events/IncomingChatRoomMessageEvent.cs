using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// A room message arrived (new or edited).
    /// </summary>
    public class IncomingChatRoomMessageEvent : EvmevoBaseEvent
    {
        public bool IsNew { get; set; }
        public bool IsNoisy { get; set; }
        public ChatRoom MessageRoom { get; set; }
        public string Name { get; set; }
        public ChatRoomMessage ReceivedMessage { get; set; }
        public string Sender { get; set; }
    }
}
