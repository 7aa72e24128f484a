/*
 * Receives the main page's total unread count, logs it, and publishes it unchanged in a
 * RefreshEvmevoTitleEvent through EventManager.
 */
using RenveDex.Events;
using RenveDex.Managers;

namespace RenveDex.Helpers
{
    public class JsMainBrowserCallbackHelper
    {
        public void onTotalUnreadCountUpdate(int totalUnreadCount)
        {
            LogManager.Instance.LogInfo("JsMainBrowserCallbackHelper::onTotalUnreadCountUpdate, count = ",
                totalUnreadCount);
            EventManager.Instance.Send(new RefreshEvmevoTitleEvent { TotalUnreadCount = totalUnreadCount });
        }
    }
}
