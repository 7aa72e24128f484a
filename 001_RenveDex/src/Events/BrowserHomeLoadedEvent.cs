namespace RenveDex.Events
{
    /// <summary>
    /// Sent when the web app reports that its home page has loaded.
    /// </summary>
    public class BrowserHomeLoadedEvent : EvmevoBaseEvent
    {
    }
}
