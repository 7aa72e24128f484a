namespace RenveDex.Events
{
    /// <summary>
    /// The sign-in browser finished a navigation.
    /// </summary>
    public class WebBrowserNavigatedEvent : EvmevoBaseEvent
    {
    }
}
