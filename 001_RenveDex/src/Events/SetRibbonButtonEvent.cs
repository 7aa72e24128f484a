namespace RenveDex.Events
{
    /// <summary>
    /// Updates the add-in's ribbon buttons.
    /// </summary>
    public class SetRibbonButtonEvent : EvmevoBaseEvent
    {
    }
}
