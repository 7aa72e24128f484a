namespace RenveDex.Events
{
    /// <summary>
    /// Quits the application.
    /// </summary>
    public class ShutdownAppEvent : EvmevoBaseEvent
    {
    }
}
