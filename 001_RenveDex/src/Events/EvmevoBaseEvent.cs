namespace RenveDex.Events
{
    /// <summary>
    /// Base of the messages sent through the EventManager; handlers register for the derived type.
    /// </summary>
    public abstract class EvmevoBaseEvent
    {
    }
}
