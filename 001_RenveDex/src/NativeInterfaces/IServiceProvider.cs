/*
 * Exposes the COM service-provider interface to managed code, identified by its interface ID.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.NativeInterfaces
{
    [ComVisible(false), ComImport, Guid("6d5140c1-7436-11ce-8034-00aa006009fa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IServiceProvider
    {
        /// <summary>
        /// PreserveSig hands back the HRESULT as the int result instead of turning a failure into
        /// an exception.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject);
    }
}
