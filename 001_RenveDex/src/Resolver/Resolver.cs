using System;
using System.Runtime.InteropServices;
using RenveDex.Managers;

namespace RenveDex.Resolver
{
    /// <summary>
    /// Wraps the native push endpoint resolver. The repo names no library for it;
    /// "PushEndpointResolver.dll" is chosen in the style of the other native client libraries.
    /// </summary>
    public class Resolver : IDisposable
    {
        [DllImport("PushEndpointResolver.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int push_endpoint_resolver_create(ref IntPtr peer, [MarshalAs(UnmanagedType.LPStr)] string push_service_record);

        // opaque object to associated peer
        private IntPtr peer;

        // The native peer starts with this table of function pointers.
        private push_endpoint_resolver_t rinterface;

        public bool Inited { get; private set; }

        /// <summary>
        /// Creates the native resolver for the push service record; Inited tells whether it worked.
        /// A missing library is logged and leaves Inited false.
        /// </summary>
        public void Init(string pushServiceRecord)
        {
            int result;
            try
            {
                result = push_endpoint_resolver_create(ref peer, pushServiceRecord);
            }
            catch (DllNotFoundException)
            {
                LogManager.Instance.LogError("Resolver: the push endpoint resolver library failed to load.");
                return;
            }

            if (result != 0 || peer == IntPtr.Zero)
            {
                LogManager.Instance.LogError(string.Format("Resolver: could not create the push endpoint resolver, error {0}", result));
                peer = IntPtr.Zero;
                return;
            }

            rinterface = (push_endpoint_resolver_t)Marshal.PtrToStructure(peer, typeof(push_endpoint_resolver_t));
            Inited = true;
        }

        /// <summary>
        /// The result comes back through callback, which the caller keeps referenced until it fires.
        /// </summary>
        public void GetEndpoint(push_endpoint_resolver_callback_t callback)
        {
            var result = rinterface.GetEndpoint(peer, callback, IntPtr.Zero);
            if (result != 0)
            {
                LogManager.Instance.LogError(string.Format("Resolver: GetEndpoint failed, error {0}", result));
            }
        }

        public void Dispose()
        {
            // After the first Dispose the peer is zero, so a second Dispose does nothing.
            if (peer != IntPtr.Zero)
            {
                rinterface.Destroy(peer);
                peer = IntPtr.Zero;
                Inited = false;
            }
        }
    }
}
