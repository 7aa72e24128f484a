namespace RenveDex.Events
{
    /// <summary>
    /// Closes the call notification of the meeting with this id.
    /// </summary>
    public class StopCallNotificationEvent : EvmevoBaseEvent
    {
        public string CallID { get; set; }
    }
}
