namespace RenveDex.Events
{
    /// <summary>
    /// The signed-in user's profile changed.
    /// </summary>
    public class ProfileUpdateEvent : EvmevoBaseEvent
    {
    }
}
