namespace RenveDex.Events
{
    /// <summary>
    /// The push connection is back.
    /// </summary>
    public class JuggernautReconnectedEvent : EvmevoBaseEvent
    {
    }
}
