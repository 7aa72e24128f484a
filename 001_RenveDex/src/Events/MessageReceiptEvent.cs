using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Delivery and read counts of a conversation message changed.
    /// </summary>
    public class MessageReceiptEvent : EvmevoBaseEvent
    {
        public bool IsNoisy { get; set; }
        public string Name { get; set; }
        public TextMessage ReceivedMessage { get; set; }
        public string Sender { get; set; }
    }
}
