namespace RenveDex.Events
{
    /// <summary>
    /// Reloads the joinable meetings.
    /// </summary>
    public class PollJoinableMeetingsEvent : EvmevoBaseEvent
    {
    }
}
