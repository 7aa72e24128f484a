namespace RenveDex.Events
{
    /// <summary>
    /// The sign-in browser cancelled a navigation.
    /// </summary>
    public class WebBrowserNavigationCancelledEvent : EvmevoBaseEvent
    {
    }
}
