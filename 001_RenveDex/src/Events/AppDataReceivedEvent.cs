/*
 * Event type that adds only a settable string Data payload to its base event.
 */
namespace RenveDex.Events
{
    class AppDataReceivedEvent : EvmevoBaseEvent
    {
        public string Data { get; set; }
        public AppDataReceivedEvent() : base() { }
    }
}
