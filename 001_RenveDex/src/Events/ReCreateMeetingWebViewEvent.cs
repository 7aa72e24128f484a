namespace RenveDex.Events
{
    /// <summary>
    /// The meeting web view crashed and is made again at this address.
    /// </summary>
    public class ReCreateMeetingWebViewEvent : EvmevoBaseEvent
    {
        public string Address { get; set; }
    }
}
