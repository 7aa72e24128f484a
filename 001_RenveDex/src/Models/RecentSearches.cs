using System.Collections.Generic;

namespace RenveDex.Models
{
    /// <summary>
    /// A past search, kept as JSON in the settings: its text and the contacts and rooms it named.
    /// </summary>
    public class RecentSearches
    {
        public string SearchingContent { get; set; }
        public List<MatchedItem> MatchedItems { get; set; }
        public bool IsVisible { get; set; }
        public bool IsFirstItem { get; set; }
    }
}
