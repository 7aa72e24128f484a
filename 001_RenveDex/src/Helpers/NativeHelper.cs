/*
 * Gathers Win32 imports and marshalling helpers: flashing and restoring windows, tagging windows
 * with properties, connectivity and token queries, and copying strings and structs into unmanaged
 * memory. NativeUtf8FromString and ConvertStructToPtr allocate HGlobal memory that the caller
 * owns. StringFromNativeUtf8 reads back a zero-terminated UTF-8 buffer, such as the one
 * NativeUtf8FromString builds.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace RenveDex.Helpers
{
    /// <summary>
    /// Win32 calls, UTF-8 marshalling and struct marshalling for the native clients.
    /// </summary>
    public static partial class NativeHelper
    {
        /// <summary>
        /// SW_RESTORE is for ShowWindow. The FLASHW values go in FLASHWINFO.dwFlags: ALL flashes
        /// caption and taskbar, and TIMERNOFG keeps flashing until the window comes to the
        /// foreground. INTERNET_CONNECTION_OFFLINE is a bit InternetGetConnectedState may set in
        /// lpdwFlags.
        /// </summary>
        public const int SW_RESTORE = 9;
        public const uint FLASHW_CAPTION = 0x1;
        public const uint FLASHW_ALL = 0x3;
        public const uint FLASHW_TIMERNOFG = 0xC;
        public const uint INTERNET_CONNECTION_OFFLINE = 0x20;

        // Window properties read by the screen-share client when it lists and captures windows.
        private const string ShowWindowInCapturesProp = "ShowWindowInCaptures";
        private const string IsValidShareWindowProp = "IsValidShareWindow";

        /// <summary>
        /// Sequential layout mirrors the Win32 FLASHWINFO. cbSize must hold Marshal.SizeOf of this
        /// struct before FlashWindowEx is called.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public int dwTimeout;
        }

        /// <summary>
        /// 18 is TokenElevationType in the Win32 TOKEN_INFORMATION_CLASS; its answer is a
        /// TokenElevationType value.
        /// </summary>
        public enum TokenInformationClass
        {
            TokenElevationType = 18
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetProp(IntPtr hWnd, string lpString, IntPtr hData);

        /// <summary>
        /// Returns the OS thread id, which is not the same as Thread.ManagedThreadId.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
        public static extern uint GetCurrentWin32ThreadId();

        [DllImport("wininet.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool InternetGetConnectedState(out uint lpdwFlags, int dwReserved);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool InternetCheckConnection(string lpszUrl, int dwFlags, int dwReserved);

        /// <summary>
        /// tokenInformation must point at tokenInformationLength bytes. For the elevation class
        /// that is 4 bytes, holding an int.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetTokenInformation(IntPtr tokenHandle, TokenInformationClass tokenInformationClass,
            IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        /// <summary>
        /// WindowInteropHelper.Handle is zero until the window's handle exists, so this has to run
        /// after the window is created.
        /// </summary>
        public static void SetShowWindowInCapturesFlag(Window window)
        {
            SetProp(new WindowInteropHelper(window).Handle, ShowWindowInCapturesProp, new IntPtr(1));
        }

        public static void SetIsValidShareWindowFlag(Window window)
        {
            SetProp(new WindowInteropHelper(window).Handle, IsValidShareWindowProp, new IntPtr(1));
        }

        /// <summary>
        /// Null-terminated UTF-8 copy in unmanaged memory; the caller frees it with Marshal.FreeHGlobal.
        /// </summary>
        public static IntPtr NativeUtf8FromString(string managedString)
        {
            // A null string becomes empty, giving a single zero byte. Example: "é" encodes to 2
            // bytes, so 3 are allocated and the third holds the terminator.
            var bytes = Encoding.UTF8.GetBytes(managedString ?? string.Empty);
            IntPtr native = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, native, bytes.Length);
            Marshal.WriteByte(native, bytes.Length, 0);
            return native;
        }

        public static string StringFromNativeUtf8(IntPtr nativeUtf8)
        {
            if (nativeUtf8 == IntPtr.Zero)
            {
                return null;
            }
            int length = 0;
            // Counts bytes up to the first zero, so the buffer must be zero-terminated. Multibyte
            // UTF-8 characters are sized correctly because bytes, not characters, are copied.
            while (Marshal.ReadByte(nativeUtf8, length) != 0)
            {
                length++;
            }
            var bytes = new byte[length];
            Marshal.Copy(nativeUtf8, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Copies the struct into unmanaged memory that the native side keeps; the caller frees it
        /// with Marshal.FreeHGlobal.
        /// </summary>
        public static IntPtr ConvertStructToPtr(Type structType, object structure)
        {
            // The size comes from structType, not from the boxed object, so the two must describe
            // the same layout. fDeleteOld is false because the new block holds no earlier
            // structure to free.
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(structType));
            Marshal.StructureToPtr(structure, ptr, false);
            return ptr;
        }
    }
}
