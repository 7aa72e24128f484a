namespace RenveDex.Events
{
    /// <summary>
    /// The session token was refreshed.
    /// </summary>
    public class TokenRefreshedEvent : EvmevoBaseEvent
    {
    }
}
