using System.Collections.ObjectModel;
using RenveDex.Managers.Reachability;

namespace RenveDex.Events
{
    /// <summary>
    /// The reachability tests have ended; a silent run reports failures only.
    /// </summary>
    public class ReachabilityCompletedEvent : EvmevoBaseEvent
    {
        public ReachabilityCompletedEvent(bool isSilent)
        {
            IsSilent = isSilent;
        }

        public bool IsSilent { get; private set; }
        public bool Interupted { get; set; }
        public ObservableCollection<ReachabilityManager.Result> results { get; set; }
    }
}
