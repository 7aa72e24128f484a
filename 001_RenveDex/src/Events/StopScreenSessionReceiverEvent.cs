namespace RenveDex.Events
{
    /// <summary>
    /// A screen session stopped; Sender names who stopped it.
    /// </summary>
    public class StopScreenSessionReceiverEvent : EvmevoBaseEvent
    {
        public string Sender { get; set; }
    }
}
