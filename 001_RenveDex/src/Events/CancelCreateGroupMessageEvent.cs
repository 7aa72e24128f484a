
namespace RenveDex.Events
{
    /// <summary>
    /// Carries no data of its own; the type alone is the signal.
    /// </summary>
    public class CancelCreateGroupMessageEvent : EvmevoBaseEvent
    {
        public CancelCreateGroupMessageEvent()
        {
        }
    }
}
