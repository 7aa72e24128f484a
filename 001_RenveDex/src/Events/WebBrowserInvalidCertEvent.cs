namespace RenveDex.Events
{
    /// <summary>
    /// The sign-in page has an invalid certificate.
    /// </summary>
    public class WebBrowserInvalidCertEvent : EvmevoBaseEvent
    {
    }
}
