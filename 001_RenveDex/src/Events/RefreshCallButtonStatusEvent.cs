namespace RenveDex.Events
{
    /// <summary>
    /// Enables or disables the call buttons.
    /// </summary>
    public class RefreshCallButtonStatusEvent : EvmevoBaseEvent
    {
        public bool IsEnabled { get; set; }
    }
}
