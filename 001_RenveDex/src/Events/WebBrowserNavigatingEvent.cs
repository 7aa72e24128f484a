namespace RenveDex.Events
{
    /// <summary>
    /// The sign-in browser is about to navigate to this URL.
    /// </summary>
    public class WebBrowserNavigatingEvent : EvmevoBaseEvent
    {
        public string Url { get; set; }
    }
}
