namespace RenveDex.Events
{
    /// <summary>
    /// There are no newer messages to load in the conversation view.
    /// </summary>
    public class NoMessageAfterEvent : EvmevoBaseEvent
    {
    }
}
