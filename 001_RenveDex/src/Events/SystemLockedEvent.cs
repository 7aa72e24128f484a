namespace RenveDex.Events
{
    /// <summary>
    /// The session was locked or unlocked.
    /// </summary>
    public class SystemLockedEvent : EvmevoBaseEvent
    {
        public bool Locked { get; set; }
    }
}
