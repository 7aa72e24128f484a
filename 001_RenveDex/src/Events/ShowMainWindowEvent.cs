namespace RenveDex.Events
{
    /// <summary>
    /// Shows the main window.
    /// </summary>
    public class ShowMainWindowEvent : EvmevoBaseEvent
    {
    }
}
