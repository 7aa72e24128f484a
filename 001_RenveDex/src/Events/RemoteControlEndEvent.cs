namespace RenveDex.Events
{
    /// <summary>
    /// Remote control of the shared screen ended.
    /// </summary>
    public class RemoteControlEndEvent : EvmevoBaseEvent
    {
    }
}
