using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Opens a conversation with the selected contacts.
    /// </summary>
    public class ContactSelectedEvent : EvmevoBaseEvent
    {
        public ContactSelectedEvent(params Profile[] receivers)
        {
            Receivers = receivers;
        }

        public Profile[] Receivers { get; private set; }
    }
}
