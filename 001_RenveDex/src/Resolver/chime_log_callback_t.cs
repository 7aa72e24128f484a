/*
 * Cdecl log sink; the native message is copied into a managed string for each call.
 */
using System.Runtime.InteropServices;

namespace RenveDex.Resolver
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void chime_log_callback_t(int verbosity, string message);
}
