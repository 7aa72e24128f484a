namespace RenveDex.Events
{
    /// <summary>
    /// Refreshes the messages of the current search.
    /// </summary>
    public class RefreshSearchMessageEvent : EvmevoBaseEvent
    {
    }
}
