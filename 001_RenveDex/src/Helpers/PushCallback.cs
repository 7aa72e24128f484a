using RenveDex.Managers;
using RenveDex.Managers.Juggernaut;

namespace RenveDex.Helpers
{
    public class PushCallback
    {        
        /// <summary>
        /// Called from page script. Null or empty messages are logged and dropped, so
        /// JuggernautManager only ever receives non-empty text.
        /// </summary>
        public void ProcessPushMessage(string rawMessage)
        {
            // This entry should help us understand how 1) frequently we are getting synchronous
            // calls to onMessageRecieved along with 2) how frequently we are getting non-synchronous
            // messages
            LogManager.Instance.LogInfo("PushCallback::ProcessPushMessage - Push message received...");

            if (string.IsNullOrEmpty(rawMessage))
            {
                LogManager.Instance.LogWarning(
                    "PushCallback::ProcessPushMessage - Received an invalid push message; skip message processing.");
                return;
            }

            JuggernautManager.Instance.ProcessReceivedMessage(rawMessage);
        }
    }
}
