namespace RenveDex.Models
{
    /// <summary>
    /// A contact or a room picked in the search box to narrow a message search.
    /// </summary>
    public class MatchedItem
    {
        public MatchedContact Contact { get; set; }
        public MatchedRoom Room { get; set; }
    }
}
