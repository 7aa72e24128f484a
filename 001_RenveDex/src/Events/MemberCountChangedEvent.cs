namespace RenveDex.Events
{
    /// <summary>
    /// The number of tiles in a growable grid changed.
    /// </summary>
    public class MemberCountChangedEvent : EvmevoBaseEvent
    {
        public int NewValue { get; set; }
        public int OldValue { get; set; }
    }
}
