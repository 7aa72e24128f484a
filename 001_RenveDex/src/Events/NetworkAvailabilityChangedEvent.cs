namespace RenveDex.Events
{
    /// <summary>
    /// The network became available or unavailable.
    /// </summary>
    public class NetworkAvailabilityChangedEvent : EvmevoBaseEvent
    {
        public NetworkAvailabilityChangedEvent(bool isAvailable)
        {
            IsAvailable = isAvailable;
        }

        public bool IsAvailable { get; private set; }
    }
}
