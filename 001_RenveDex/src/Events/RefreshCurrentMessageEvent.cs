namespace RenveDex.Events
{
    /// <summary>
    /// Reloads the messages of the current conversation or room.
    /// </summary>
    public class RefreshCurrentMessageEvent : EvmevoBaseEvent
    {
    }
}
