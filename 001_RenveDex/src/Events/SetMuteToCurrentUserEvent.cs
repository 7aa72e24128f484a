namespace RenveDex.Events
{
    /// <summary>
    /// Sets whether the current user is muted.
    /// </summary>
    public class SetMuteToCurrentUserEvent : EvmevoBaseEvent
    {
        public bool IsCurrentUserMuted { get; set; }
    }
}
