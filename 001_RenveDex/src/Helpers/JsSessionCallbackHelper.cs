/*
 * Holds a meeting pin and display name set by Init, both empty by default. UpdateSessionState logs
 * an empty or whitespace state and otherwise does nothing further with it. It is reached both
 * through the instance method onSessionStateUpdate and from JsStorageCallbackHelper.setStorage.
 */
using System;

using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.Helpers
{
    public class JsSessionCallbackHelper
    {
        private static string _meetingPin;
        private static string _meetingDisplayName;

        public static void Init(string meetingPin = "", string meetingDisplayName = "")
        {
            _meetingPin = meetingPin;
            _meetingDisplayName = meetingDisplayName;
        }

        public static void UpdateSessionState(string sessionState)
        {
            if (String.IsNullOrWhiteSpace(sessionState))
            {
                LogManager.Instance.LogInfo("JsSessionCallbackHelper::onSessionStateUpdate, sessionState is empty");
                return;
            }
        }

        public void onSessionStateUpdate(string sessionState)
        {
            UpdateSessionState(sessionState);
        }
    }
}
