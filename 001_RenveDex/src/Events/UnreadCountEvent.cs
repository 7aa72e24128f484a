namespace RenveDex.Events
{
    /// <summary>
    /// The total unread count changed.
    /// </summary>
    public class UnreadCountEvent : EvmevoBaseEvent
    {
        public int TotalUnreadCount { get; set; }
    }
}
