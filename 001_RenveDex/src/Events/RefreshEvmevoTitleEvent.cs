namespace RenveDex.Events
{
    /// <summary>
    /// The unread count in the title changed.
    /// </summary>
    public class RefreshEvmevoTitleEvent : EvmevoBaseEvent
    {
        public int TotalUnreadCount { get; set; }
    }
}
