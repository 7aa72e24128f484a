namespace RenveDex.Events
{
    /// <summary>
    /// Reloads the main web view.
    /// </summary>
    public class ReLoadMainWebViewEvent : EvmevoBaseEvent
    {
    }
}
