namespace RenveDex.Events
{
    /// <summary>
    /// The push connection was lost.
    /// </summary>
    public class JuggernautDisconnectedEvent : EvmevoBaseEvent
    {
    }
}
