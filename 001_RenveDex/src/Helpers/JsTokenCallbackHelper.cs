/*
 * Logs each token-refresh result it receives and passes the flag unchanged to
 * Token.OnTokenRefreshed.
 */
using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.Helpers
{
    // trigger token refresh operations
    public class JsTokenCallbackHelper
    {
        public void onTokenRefreshed(bool ok)
        {
            LogManager.Instance.LogInfo("JsTokenCallbackHelper::onTokenRefreshed, result = ", ok.ToString());
            Token.OnTokenRefreshed(ok);
        }
    }
}
