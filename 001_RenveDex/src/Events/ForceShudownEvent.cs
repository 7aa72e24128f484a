namespace RenveDex.Events
{
    /// <summary>
    /// Quits the application at once.
    /// </summary>
    public class ForceShudownEvent : EvmevoBaseEvent
    {
    }
}
