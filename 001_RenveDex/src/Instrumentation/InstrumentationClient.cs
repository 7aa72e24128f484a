using System;
using System.Runtime.InteropServices;
using RenveDex.Managers;

namespace RenveDex.Instrumentation
{
    /// <summary>
    /// Native instrumentation client that a media client logs its events through. The library that
    /// holds it is loaded by name, so a missing library or entry point leaves the handle at zero
    /// (no instrumentation) instead of failing the media client that uses it.
    /// </summary>
    public class InstrumentationClient : IDisposable
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate instrumentation_status_t instrumentation_client_create_t(ref IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string name_space);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void instrumentation_client_destroy_t(IntPtr handle);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        /// <summary>
        /// Passed to the native media clients; zero when the client could not be created.
        /// </summary>
        public IntPtr instrumentation_client_handle;

        private instrumentation_client_destroy_t destroy;

        public InstrumentationClient(string library, string nameSpace)
        {
            var status = Create(library, nameSpace);
            if (status != instrumentation_interop_status_t.INSTRUMENTATION_INTEROP_OK)
            {
                LogManager.Instance.LogError(string.Format("InstrumentationClient: could not create the client for {0} from {1}, status {2}", nameSpace, library, status));
            }
        }

        private instrumentation_interop_status_t Create(string library, string nameSpace)
        {
            IntPtr module;
            try
            {
                module = LoadLibrary(library);
            }
            catch (DllNotFoundException)
            {
                module = IntPtr.Zero;
            }
            if (module == IntPtr.Zero)
            {
                return instrumentation_interop_status_t.INSTRUMENTATION_INTEROP_CANNOT_LOAD_LIBRARY;
            }

            var create = GetProcAddress(module, "instrumentation_client_create");
            var destroy = GetProcAddress(module, "instrumentation_client_destroy");
            if (create == IntPtr.Zero || destroy == IntPtr.Zero)
            {
                return instrumentation_interop_status_t.INSTRUMENTATION_INTEROP_CANNOT_FIND_PROC;
            }

            var createFunc = (instrumentation_client_create_t)Marshal.GetDelegateForFunctionPointer(create, typeof(instrumentation_client_create_t));
            if (createFunc(ref instrumentation_client_handle, nameSpace) != instrumentation_status_t.INSTRUMENTATION_CLIENT_OK)
            {
                instrumentation_client_handle = IntPtr.Zero;
                return instrumentation_interop_status_t.INSTRUMENTATION_INTEROP_ERR;
            }

            this.destroy = (instrumentation_client_destroy_t)Marshal.GetDelegateForFunctionPointer(destroy, typeof(instrumentation_client_destroy_t));
            return instrumentation_interop_status_t.INSTRUMENTATION_INTEROP_OK;
        }

        public void Dispose()
        {
            // After the first Dispose the handle is zero, so a second Dispose does nothing.
            if (instrumentation_client_handle != IntPtr.Zero)
            {
                destroy(instrumentation_client_handle);
                instrumentation_client_handle = IntPtr.Zero;
            }
        }
    }
}
