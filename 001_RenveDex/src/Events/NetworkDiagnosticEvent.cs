namespace RenveDex.Events
{
    /// <summary>
    /// Opens the network diagnostics.
    /// </summary>
    public class NetworkDiagnosticEvent : EvmevoBaseEvent
    {
    }
}
