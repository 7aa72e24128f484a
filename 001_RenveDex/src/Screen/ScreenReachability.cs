/*
 * Cdecl function types for the two entries of screen_client_reachability_s, each taking the
 * reachability peer.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Screen
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void Destroy(IntPtr reachability_peer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 Reachable(IntPtr reachability_peer);

}
