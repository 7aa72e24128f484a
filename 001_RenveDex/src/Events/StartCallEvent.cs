namespace RenveDex.Events
{
    /// <summary>
    /// Starts an instant meeting, with a one-time PIN if asked.
    /// </summary>
    public class StartCallEvent : EvmevoBaseEvent
    {
        public StartCallEvent(bool useOneTimePIN)
        {
            UseOneTimePIN = useOneTimePIN;
        }

        public bool UseOneTimePIN { get; private set; }
    }
}
