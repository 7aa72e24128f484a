/*
 * Receives the meeting page's unread count, logs it, and passes it unchanged to
 * MeetingManager.UpdateMeetingUnreadCount.
 */
using RenveDex.Managers;

namespace RenveDex.Helpers
{
    public class JsMeetingBrowserCallbackHelper
    {
        public void onMeetingUnreadCountUpdate(int unreadCount)
        {
            LogManager.Instance.LogInfo("JsMeetingBrowserCallbackHelper::onMeetingUnreadCountUpdate, meeting unread count updated to ", unreadCount);
            MeetingManager.Instance.UpdateMeetingUnreadCount(unreadCount);
        }
    }
}
