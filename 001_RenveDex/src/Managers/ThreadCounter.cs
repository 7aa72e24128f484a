/*
 * Holds one sample of per-thread data: process and thread ids, a description, context-switch rate,
 * CPU value and thread state.
 */
using System.Threading;

namespace RenveDex.Managers
{
    struct ThreadCounter
    {
        internal uint ProcessID { get; set; }
        internal uint ThreadID { get; set; }
        internal string Description { get; set; }
        internal uint ContextSwitchRate { get; set; }
        internal ulong CPU { get; set; }
        internal System.Diagnostics.ThreadState State { get; set; }
    }
}
