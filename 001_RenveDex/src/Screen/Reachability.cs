/*
 * Checks whether a URL can be reached by asking the native screen client library.
 * ReachabilityForUrl gets proxy info for the URL, creates a native reachability peer, reads its
 * function table from that pointer, asks it once and then destroys it. serviceName reduces a URL
 * to its scheme and authority for reporting.
 */
using System;
using System.Runtime.InteropServices;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Properties;

namespace RenveDex.Screen
{
    public class Reachability : IScreenReachability
    {
        [DllImport("ScreenClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int screen_client_reachability_create(ref IntPtr reachability_peer, [MarshalAs(UnmanagedType.LPStr)] string url, IntPtr proxy);

        public bool ReachabilityForUrl(string url)
        {
            var reachability_peer = new IntPtr();

            // Any nonzero result means no peer was created, so nothing is read from it; this
            // includes the -1 returned when no proxy info is available.
            if (ScreenClientReachabilityCreate(ref reachability_peer, url) != 0)
            {
                return false;
            }

            var r = (screen_client_reachability_s)Marshal.PtrToStructure(reachability_peer, typeof(screen_client_reachability_s));
            // Only a native result of exactly 1 counts as reachable. The answer is captured before
            // destroy releases the peer.
            var isReachable = r.reachable(reachability_peer).Equals(1);
            r.destroy(reachability_peer);

            return isReachable;
        }

        private int ScreenClientReachabilityCreate(ref IntPtr reachability_peer, [MarshalAs(UnmanagedType.LPStr)] string url)
        {
            var proxyInfo = ProxyHelper.GetProxyInfoPtr(url);
            if (proxyInfo == IntPtr.Zero)
            {
                return -1;
            }

            return screen_client_reachability_create(ref reachability_peer, url, proxyInfo);
        }

        public static string serviceName(string url)
        {
            Uri myUri = new Uri(url);
            return myUri.GetLeftPart(UriPartial.Authority);
        }
    }
}
