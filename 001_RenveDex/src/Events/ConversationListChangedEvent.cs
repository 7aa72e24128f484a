using RenveDex.ViewModels;

namespace RenveDex.Events
{
    /// <summary>
    /// A conversation was added to, moved in or removed from the recent or favourite list.
    /// </summary>
    public class ConversationListChangedEvent : EvmevoBaseEvent
    {
        public enum ChangeAction
        {
            None,
            Added,
            Removed,
            Updated
        }

        public ChangeAction Action { get; set; }
        public ConversationViewModel ConversationVM { get; set; }
        public int Position { get; set; }
    }
}
