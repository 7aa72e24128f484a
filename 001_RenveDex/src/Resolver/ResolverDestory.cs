/*
 * Cdecl signature that tears down a resolver peer and returns an int status.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Resolver
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ResolverDestory(IntPtr peer);
}
