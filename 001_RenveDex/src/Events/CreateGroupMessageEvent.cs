
namespace RenveDex.Events
{
    /// <summary>
    /// Event to create a new group
    /// </summary>
    public class CreateGroupMessageEvent : EvmevoBaseEvent
    {
    }
}
