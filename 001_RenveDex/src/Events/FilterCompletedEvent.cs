using System.Windows.Data;

namespace RenveDex.Events
{
    /// <summary>
    /// A delayed filter run of this collection view source has finished.
    /// </summary>
    public class FilterCompletedEvent : EvmevoBaseEvent
    {
        public FilterCompletedEvent(CollectionViewSource source)
        {
            Source = source;
        }

        public CollectionViewSource Source { get; private set; }
    }
}
