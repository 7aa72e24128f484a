namespace RenveDex.Events
{
    /// <summary>
    /// The push connection is being restored.
    /// </summary>
    public class JuggernautReconnectingEvent : EvmevoBaseEvent
    {
    }
}
