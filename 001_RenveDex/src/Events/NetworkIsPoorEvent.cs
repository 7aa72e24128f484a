namespace RenveDex.Events
{
    /// <summary>
    /// The audio client reports a poor network.
    /// </summary>
    public class NetworkIsPoorEvent : EvmevoBaseEvent
    {
    }
}
