using RenveDex.ViewModels;

namespace RenveDex.Events
{
    /// <summary>
    /// Asks the main window to close the tab of a conversation or room.
    /// </summary>
    public class CloseTabEvent : EvmevoBaseEvent
    {
        public CloseTabEvent(AbstractConversationViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public AbstractConversationViewModel ViewModel { get; private set; }
    }
}
