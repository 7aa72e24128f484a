/*
 * Synchronous lookup; the marshaller copies the returned native string, then frees it with
 * CoTaskMemFree.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Resolver
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate string ResolverGetEndpointSync(IntPtr peer);
}
