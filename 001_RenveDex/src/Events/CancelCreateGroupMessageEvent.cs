
namespace RenveDex.Events
{
    /// <summary>
    /// NextConversationVM, when set, is the tab that takes the focus once the new-message tab closes.
    /// </summary>
    public class CancelCreateGroupMessageEvent : EvmevoBaseEvent
    {
        public CancelCreateGroupMessageEvent()
        {
        }

        public RenveDex.ViewModels.ConversationViewModel NextConversationVM { get; set; }
    }
}
