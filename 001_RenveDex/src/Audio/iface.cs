/*
 * Declares device flag bits that combine with | and a struct pairing two callback delegates, whose
 * types come from RenveDex.AudioSingleton through the using directive.
 */
using RenveDex.AudioSingleton;
using System;
using System.Net.NetworkInformation;

namespace RenveDex.Audio
{
    #region Client Library Types
    [Flags]
    public enum xal_flag_t
    {
        XAL_DEVICE_DIRECTION_IN = 1 << 0,
        XAL_DEVICE_DIRECTION_OUT = 1 << 1,
        XAL_DEVICE_SYSTEM_DEFAULT = 1 << 2,
        XAL_DEVICE_BUILT_IN = 1 << 3,
    };

    struct xtl_reachability_s
    {
        public Reachable reachable;
        public Destroy destroy;
    };
    #endregion
}
