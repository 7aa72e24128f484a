/*
 * Builds screen clients and checks whether a screen URL is reachable, behind a lazily created
 * singleton that tests can replace. CreateScreenClient hands construction to UIRunner and returns
 * null when construction fails with ApplicationException. ReachabilityForUrl turns any failure
 * into an unreachable result.
 */
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Instrumentation;
using RenveDex.Models;
using RenveDex.Screen;
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Windows.Threading;
using CefSharp;
using Application = System.Windows.Application;

namespace RenveDex.Managers
{
    public class ScreenClientManager : IScreenClientManager
    {
        private static IScreenClientManager _instance;
        private IScreenReachability reachability;

        public static IScreenClientManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ScreenClientManager();
                }
                return _instance;
            }
        }

        public static void SetMock(IScreenClientManager mock)
        {
            _instance = mock;
        }

        public static void ResetMock()
        {
            _instance = null;
        }

        public IScreenClient CreateScreenClient(string currentUserProfileId, string currentUserProfileDisplayName, string url, string token, ScreenClientCallback screenClientCallback, ScreenClientLogCallback screenClientLogCallback, IntPtr callbackCtx)
        {
            ScreenClient sc = null;
            bool createFailed = false;

            UIRunner.Instance.Invoke(() =>
            {
                try
                {
                    // Each client gets its own InstrumentationClient, whose handle is passed to
                    // the ScreenClient constructor.
                    var ic = new InstrumentationClient("AudioClient.dll", "screenclient");
                    sc = new ScreenClient(currentUserProfileId, currentUserProfileDisplayName, url, token, 3, screenClientCallback, screenClientLogCallback, callbackCtx, ic.instrumentation_client_handle);
                }
                catch (ApplicationException)
                {
                    // An ApplicationException from either constructor leaves sc null, so the
                    // caller must handle a null client.
                    createFailed = true;
                }
            });

            return sc;
        }

        public ScreenResult ReachabilityForUrl(string url)
        {
            // The checker is created on first use and kept for later calls on this instance.
            if(reachability == null)
            {
                reachability = new Screen.Reachability();
            }



            bool reachable = false;
            try
            {

                reachable = reachability.ReachabilityForUrl(url);

            }
            catch (Exception)
            {
                // Any exception from the check is reported as unreachable instead of being
                // propagated.
                reachable = false;
            }



            // The result pairs the queried url with the reachability flag.
            return new ScreenResult(url, reachable);
        }
    }
}
