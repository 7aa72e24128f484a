namespace RenveDex.Events
{
    /// <summary>
    /// The receivers of a new group message changed.
    /// </summary>
    public class RefreshGroupMessageEvent : EvmevoBaseEvent
    {
    }
}
