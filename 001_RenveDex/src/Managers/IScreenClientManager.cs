/*
 * Creates a screen client for a user, URL and token, wiring a callback, a log callback and an
 * IntPtr context. It also checks whether a URL is reachable.
 */
using RenveDex.Screen;
using CefSharp;

namespace RenveDex.Managers
{
    public interface IScreenClientManager
    {
        IScreenClient CreateScreenClient(string currentUserProfileId, string currentUserProfileDisplayName, string url, string token, ScreenClientCallback screenClientCallback, ScreenClientLogCallback screenClientLogCallback, System.IntPtr callbackCtx);
        ScreenResult ReachabilityForUrl(string url);
    }
}
