using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Closes the contact picker with the contact that was picked.
    /// </summary>
    public class CloseContactViewEvent : EvmevoBaseEvent
    {
        public Contact contact { get; set; }
    }
}
