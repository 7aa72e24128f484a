using RenveDex.Managers;
using RenveDex.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace RenveDex.Models
{
    /// <summary>
    /// Holds one page of search results as view models, plus the token for the next page.
    /// </summary>
    public class MessageSearchesCollections
    {
        public string Name { get; set; }
        /// <summary>
        /// The string/content user type to search for Messages
        /// </summary>
        /// <value>The searching string/content.</value>
        public string SearchingContent { get; set; }
        /// <summary>
        /// Stays null until the first RefreshMessages call.
        /// </summary>
        public List<MessageViewModel> Messages { get; set; } = null;
        public string NextPageToken { get; private set; } = null;
        /// <summary>
        /// A profile id to search the given searching string/content from its messages
        /// </summary>
        public string ProfileFilter { get; set; }
        /// <summary>
        /// The Messages counting after the message filting with the SearchingContent property
        /// </summary>
        public int ResultsNumber { get; private set; }
        /// <summary>
        /// Refresh messages list in SearchMessagesModel.
        /// </summary>
        /// <param name="searchResults">The MessageSearchResult list instance gotten from server with Network</param>
        public void RefreshMessages(IList<MessageSearchResult> searchResults, string nextPageToken)
        {
            // The list is created once and then reused, so code holding a reference sees it
            // cleared and refilled.
            if (Messages == null) Messages = new List<MessageViewModel>();
            Messages.Clear();
            // The token is replaced even when searchResults is null.
            NextPageToken = nextPageToken;
            // With null results the list stays empty and ResultsNumber keeps its old value.
            if (searchResults != null)
            {
                ResultsNumber = searchResults.Count;
                foreach (MessageSearchResult searchResult in searchResults)
                {
                    Messages.Add(new MessageSearchResultViewModel(searchResult));
                }
                // Only the last item is marked IsLast; earlier ones are not reset here, since
                // fresh view models are made on each refresh.
                if (Messages.Count > 0) Messages[Messages.Count - 1].Model.IsLast = true;
            }
        }
    }
}
