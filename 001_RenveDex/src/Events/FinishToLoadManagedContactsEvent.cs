namespace RenveDex.Events
{
    /// <summary>
    /// The contact picker has finished loading the managed contacts.
    /// </summary>
    public class FinishToLoadManagedContactsEvent : EvmevoBaseEvent
    {
    }
}
