namespace RenveDex.Events
{
    /// <summary>
    /// The main web view crashed and is made again at this address.
    /// </summary>
    public class ReCreateMainWebViewEvent : EvmevoBaseEvent
    {
        public string Address { get; set; }
    }
}
