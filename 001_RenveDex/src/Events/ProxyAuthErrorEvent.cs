namespace RenveDex.Events
{
    /// <summary>
    /// The proxy refused the credentials.
    /// </summary>
    public class ProxyAuthErrorEvent : EvmevoBaseEvent
    {
    }
}
