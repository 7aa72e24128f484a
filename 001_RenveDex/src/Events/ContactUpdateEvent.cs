namespace RenveDex.Events
{
    /// <summary>
    /// Tells open conversations that a profile was added to (or removed from) the contacts.
    /// </summary>
    public class ContactUpdateEvent : EvmevoBaseEvent
    {
        public bool IsMyContact { get; set; }
        public string ProfileId { get; set; }
    }
}
