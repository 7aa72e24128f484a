using System.Collections.Generic;
using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Merges a new conversation tab into the open one with these receivers.
    /// </summary>
    public class ResolveDuplicateTabsEvent : EvmevoBaseEvent
    {
        public HashSet<Profile> Receivers { get; set; }
    }
}
