/*
 * Answers key-based storage requests by mapping three fixed keys onto application managers instead
 * of a real store. getStorage returns the stored credentials, the session from UserManager or the
 * client config JSON. setStorage passes a string form of the value to the REST auth token or to
 * JsSessionCallbackHelper. removeStorage clears the saved password for the token key, and any
 * other key is logged as unknown.
 */
using System;

using RenveDex.Managers;

namespace RenveDex.Helpers
{
    public class JsStorageCallbackHelper
    {
        private const string CHIME_AUTH_TOKEN_KEY = "X-Chime-Auth-Token";
        private const string SESSION_KEY = "AmazonChimeExpressSession";
        private const string METRICS_METADATA = "MetricsMetadata";

        /// <summary>
        /// An unknown key yields an empty string rather than null. A missing token is still
        /// returned as it is, after a warning.
        /// </summary>
        public object getStorage(string key)
        {
            LogManager.Instance.LogInfo("JsStorageCallbackHelper::getStorage, key = ", key);

            switch (key)
            {
                case CHIME_AUTH_TOKEN_KEY:
                    var response = CredentialsManager.Instance.GetCredentials();
                    if (string.IsNullOrWhiteSpace(response))
                    {
                        LogManager.Instance.LogWarning("JsStorageCallbackHelper::getStorage, no token");
                    }
                    return response;
                case SESSION_KEY:
                    return UserManager.Instance.GetExpressSession();
                case METRICS_METADATA:
                    return SystemHelper.Instance.GetClientConfigJson();
                default:
                    LogManager.Instance.LogWarning("JsStorageCallbackHelper::getStorage, unknown key = ", key);
                    return String.Empty;
            }
        }

        /// <summary>
        /// Returns true when the token or session key was handled and false for any other key,
        /// including the metrics key that getStorage accepts.
        /// </summary>
        public object setStorage(string key, object value)
        {
            LogManager.Instance.LogInfo("JsStorageCallbackHelper::setStorage, key = ", key);

            // A null value becomes an empty string, so the auth token is set to empty rather than
            // left unchanged.
            string valueString = value != null ? value.ToString() : string.Empty;

            switch (key)
            {
                case CHIME_AUTH_TOKEN_KEY:
                    RestRequestManager.Instance.SetAuthToken(valueString ?? String.Empty);
                    break;

                case SESSION_KEY:
                    JsSessionCallbackHelper.UpdateSessionState(valueString);
                    break;

                default:
                    LogManager.Instance.LogWarning("JsStorageCallbackHelper::setStorage, unknown key = ", key);
                    return false;
            }

            return true;
        }

        public void removeStorage(string key)
        {
            LogManager.Instance.LogInfo("JsStorageCallbackHelper::removeStorage, key = ", key);

            // Only the token key is handled; removing the session key or any other key just logs a
            // warning.
            if (key == CHIME_AUTH_TOKEN_KEY)
            {
                CredentialsManager.Instance.ClearPassword();
                return;
            }

            LogManager.Instance.LogWarning("JsStorageCallbackHelper::setStorage, unknown key = ", key);
            return;
        }
    }
}
