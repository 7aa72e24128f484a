/*
 * Declares the COM IInternetSecurityManager interface so managed code can query URL security zones
 * and policies through a COM object. PreserveSig makes each method return its HRESULT as an int
 * instead of throwing, so callers must check it: 0 is S_OK and negative values mean failure. The
 * methods must stay in this order, because COM calls them by vtable slot after IUnknown.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace RenveDex.NativeInterfaces
{
    /// <summary>
    /// This interface contains methods copied from urlmon.h for IInternetSecurityManager 
    /// </summary>
    [ComVisible(true), ComImport]
    [Guid("79EAC9EE-BAF9-11CE-8C82-00AA004BA90B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInternetSecurityManager
    {
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.I4)]
        int SetSecuritySite([In] System.IntPtr pSite);

        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetSecuritySite(out IntPtr pSite);

        /// <summary>
        /// The zone number comes back through pdwZone and is meaningful only when the returned
        /// HRESULT is a success code.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.I4)]
        int MapUrlToZone([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, out UInt32 pdwZone, [In]UInt32 dwFlags);

        /// <summary>
        /// pcbSecurityId is both in and out: the caller passes the size of the buffer at
        /// pbSecurityId and gets back the number of bytes written.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetSecurityId([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, [Out] IntPtr pbSecurityId, [In, Out] ref UInt32 pcbSecurityId, [In]ref UInt32 dwReserved);

        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.I4)]
        int ProcessUrlAction([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, UInt32 dwAction, IntPtr pPolicy, UInt32 cbPolicy, IntPtr pContext, UInt32 cbContext, UInt32 dwFlags, UInt32 dwReserved);

        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.I4)]
        int QueryCustomPolicy([In, MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, ref Guid guidKey, out IntPtr ppPolicy, out UInt32 pcbPolicy, IntPtr pContext, UInt32 cbContext, UInt32 dwReserved);


        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.I4)]
        int SetZoneMapping(UInt32 dwZone, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszPattern, UInt32 dwFlags);

        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetZoneMappings([In] UInt32 dwZone, out IEnumString ppenumString, [In] UInt32 dwFlags);
    }

}
