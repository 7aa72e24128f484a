/*
 * Called by the page once its home view has loaded; it logs the call and publishes a
 * BrowserHomeLoadedEvent through EventManager.
 */
using RenveDex.Events;
using RenveDex.Managers;

namespace RenveDex.Helpers
{
    public class HomeLoadedCallback
    {
        public void onHomeIsLoaded()
        {
            LogManager.Instance.LogInfo("HomeLoadedCallback::onHomeIsLoaded - Received a home loaded event...");
            EventManager.Instance.Send(new BrowserHomeLoadedEvent());
        }
    }
}
