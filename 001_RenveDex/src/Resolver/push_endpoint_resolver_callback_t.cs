/*
 * Completion callback that receives a CHIME_RESULT, the endpoint string and the caller's context
 * pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Resolver
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void push_endpoint_resolver_callback_t(CHIME_RESULT result, string endpoint, IntPtr context);
}
