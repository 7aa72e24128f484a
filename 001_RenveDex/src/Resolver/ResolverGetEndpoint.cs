/*
 * Starts an endpoint lookup whose result is reported through the callback; that delegate must stay
 * referenced until it fires.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Resolver
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ResolverGetEndpoint(IntPtr peer, push_endpoint_resolver_callback_t callback, IntPtr context);
}
