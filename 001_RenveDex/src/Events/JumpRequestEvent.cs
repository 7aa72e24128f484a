using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Jumps to the message of a search result.
    /// </summary>
    public class JumpRequestEvent : EvmevoBaseEvent
    {
        public MessageSearchResult SearchResult { get; set; }
    }
}
