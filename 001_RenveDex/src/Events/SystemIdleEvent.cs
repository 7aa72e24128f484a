namespace RenveDex.Events
{
    /// <summary>
    /// The system became idle (for Seconds) or active again.
    /// </summary>
    public class SystemIdleEvent : EvmevoBaseEvent
    {
        public bool Idle { get; set; }
        public int Seconds { get; set; }
    }
}
