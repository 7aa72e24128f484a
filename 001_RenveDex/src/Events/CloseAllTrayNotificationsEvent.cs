namespace RenveDex.Events
{
    /// <summary>
    /// Closes every open tray notification.
    /// </summary>
    public class CloseAllTrayNotificationsEvent : EvmevoBaseEvent
    {
    }
}
