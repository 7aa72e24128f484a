using System.Windows.Input;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// A search hit in the results list; jumping opens the hit's conversation or room at that
    /// message.
    /// </summary>
    public class MessageSearchResultViewModel : MessageViewModel
    {
        public MessageSearchResultViewModel(MessageSearchResult searchResult)
            : base(searchResult.ParsedMessage, 1)
        {
            SearchResult = searchResult;
        }

        public MessageSearchResult SearchResult { get; private set; }

        /// <summary>
        /// Conversation or room name of the hit.
        /// </summary>
        public string DisplayName
        {
            get { return SearchResult.DisplayName; }
        }

        public ICommand JumpCommand
        {
            get { return new DelegateCommand(() => EventManager.Instance.Send(new JumpRequestEvent { SearchResult = SearchResult })); }
        }
    }
}
