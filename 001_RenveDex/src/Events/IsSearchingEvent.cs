namespace RenveDex.Events
{
    /// <summary>
    /// A message search is shown in the conversation view.
    /// </summary>
    public class IsSearchingEvent : EvmevoBaseEvent
    {
    }
}
