namespace RenveDex.Events
{
    /// <summary>
    /// The web app failed to load, or loaded without its bridge.
    /// </summary>
    public class HybridAppLoadingErrorEvent : EvmevoBaseEvent
    {
        public bool IsBridgeMissing { get; set; }
    }
}
