namespace RenveDex.Events
{
    /// <summary>
    /// Remote control of the shared screen started.
    /// </summary>
    public class RemoteControlStartEvent : EvmevoBaseEvent
    {
    }
}
