/*
 * Keeps one map from each Endpoint value to the Uri callers should use, shared through the static
 * Instance. The private constructor seeds DEFAULT, ID and CCP from application settings. Init then
 * checks a ServiceConfig and fills in the service URLs, and UpdateEndpoint can add or replace a
 * single entry afterwards. GetUri reads the map and returns null, with an error log, for any
 * endpoint not yet set. Invalid URIs in the constructor and in Init are logged rather than thrown,
 * so the map can be partly filled and callers must expect null.
 */
using System;
using System.Collections.Generic;
using RenveDex.Models;

namespace RenveDex.Managers
{
    public sealed class EndpointManager : IEndpointManager
    {
        /// <summary>
        /// Keys appear only once assigned, so an endpoint that was never set, or whose assignment
        /// failed, has no entry at all rather than a null value.
        /// </summary>
        private readonly Dictionary<Endpoint, Uri> _dictResourceHost = new Dictionary<Endpoint, Uri>();

        private EndpointManager()
        {
            // The assignments run in order and stop at the first failure. A null or malformed
            // relay_url leaves ID and CCP unset too, while a bad AnonymousSignInUrl still keeps
            // DEFAULT and ID.
            try
            {
                _dictResourceHost[Endpoint.DEFAULT] = new Uri(ConfigManager.AppSettings.relay_url);
                _dictResourceHost[Endpoint.ID] = new Uri(ConfigManager.AppSettings.IdentitySignInUrl);
                _dictResourceHost[Endpoint.CCP] = new Uri(ConfigManager.AppSettings.AnonymousSignInUrl);
            }
            catch (ArgumentNullException ex)
            {
                LogManager.Instance.LogError(string.Format("EndpointManager:: ArgumentNullException: relay_url={0}, IdentitySignInUrl={1}", ConfigManager.AppSettings.relay_url, ConfigManager.AppSettings.IdentitySignInUrl));
            }
            catch (UriFormatException ex)
            {
                LogManager.Instance.LogError(string.Format("EndpointManager:: UriFormatException: relay_url={0}, IdentitySignInUrl={1}, msg={2}", ConfigManager.AppSettings.relay_url, ConfigManager.AppSettings.IdentitySignInUrl, ex.Message));
            }
        }

        /// <summary>
        /// A null config is logged and ignored, and the map stays as it was; all other work happens
        /// in InitEndpoint.
        /// </summary>
        public void Init(ServiceConfig serviceConfig)
        {
            if (serviceConfig == null)
            {
                LogManager.Instance.LogError("EndpointManager:: The session service config is not valid.");
                return;
            }
            InitEndpoint(serviceConfig);
        }

        /// <summary>
        /// Both branches end with the key mapped to the new Uri and differ only in the log text.
        /// Null or empty strings are rejected with a log, but a malformed string throws
        /// UriFormatException to the caller because nothing here catches it.
        /// </summary>
        public void UpdateEndpoint(Endpoint endpoint, string endpointUriString)
        {
            if (string.IsNullOrEmpty(endpointUriString))
            {
                LogManager.Instance.LogError("Invalid endpoint provided");
                return;
            }

            if (_dictResourceHost.ContainsKey(endpoint))
            {
                _dictResourceHost[endpoint] = new Uri(endpointUriString);
                LogManager.Instance.LogInfo("EndpointManager::UpdateEndpoint Updated endpoint URI for ", endpoint);
            }
            else
            {
                _dictResourceHost.Add(endpoint, new Uri(endpointUriString));
                LogManager.Instance.LogInfo("EndpointManager::UpdateEndpoint New endpoint added ", endpoint);
            }
        }

        #region private methods

        /// <summary>
        /// Each required sub-config is checked before any entry is written, so a missing one
        /// returns with the map untouched. When pushEndpoint is omitted, as Init does, JUG is taken
        /// from WebsocketUrl.
        /// </summary>
        private void InitEndpoint(ServiceConfig serviceConfig, string pushEndpoint = null)
        {
            if (serviceConfig == null)
            {
                LogManager.Instance.LogError("EndpointManager:: identiy session's ServiceConfig is null");
                return;
            }

            PushConfig pushConfig = serviceConfig.PushConfig;
            if (pushConfig == null)
            {
                LogManager.Instance.LogError("EndpointManager:: identiy session's ServiceConfig's PushConfig is null");
                return;
            }

            MessagingConfig msgConfig = serviceConfig.MessagingConfig;
            if (msgConfig == null)
            {
                LogManager.Instance.LogError("EndpointManager:: identiy session's ServiceConfig's MessagingConfig is null");
                return;
            }

            ConferenceConfig confConfig = serviceConfig.ConferenceConfig;
            if (confConfig == null)
            {
                LogManager.Instance.LogError("EndpointManager:: identiy session's ServiceConfig's ConferenceConfig is null");
                return;
            }

            ContactConfig contactConfig = serviceConfig.ContactConfig;
            if (contactConfig == null)
            {
                LogManager.Instance.LogError("EndpointManager:: identiy session's ServiceConfig's ContactConfig is null");
                return;
            }

            PresenceConfig presenceConfig = serviceConfig.PresenceConfig;
            if (presenceConfig == null)
            {
                LogManager.Instance.LogError("EndpointManager:: identiy session's ServiceConfig's PresenceConfig is null");
                return;
            }

            ProfileConfig profileConfig = serviceConfig.ProfileConfig;
            if (profileConfig == null)
            {
                LogManager.Instance.LogError("EndpointManager:: identiy session's ServiceConfig's ProfileConfig is null");
                return;
            }

            // The check passes when at least one value is non-blank. For example,
            // PushServiceRecord set with WebsocketUrl blank continues, but JUG can then stay unset
            // (a warning is logged) and JUG_DEFAULT is skipped.
            if (string.IsNullOrWhiteSpace(pushConfig.PushServiceRecord) &&
                string.IsNullOrWhiteSpace(pushConfig.WebsocketUrl))
            {
                LogManager.Instance.LogError("EndpointManager:: identiy session's ServiceConfig's PushConfig's PushServiceRecord or WebsocketUrl is null");
                return;
            }

            // Built before the try so that both catch blocks can append every configured URL to
            // their error log.
            string msg = string.Format("EndpointManager::Init, " +
                                       "pushConfig.WebsocketUrl={0}, msgConfig.RestUrl={1}, " +
                                       "confConfig.RestUrl={2}, contactConfig.RestUrl{3}, " +
                                       "presenceConfig.RestUrl{4}, profileConfig.RestUrl{5}",
                                       pushConfig.WebsocketUrl, msgConfig.RestUrl,
                                       confConfig.RestUrl, contactConfig.RestUrl,
                                       presenceConfig.RestUrl, profileConfig.RestUrl);
            LogManager.Instance.LogInfo(msg);
            try
            {
                // Records whether JUG came from pushEndpoint; a missing or unparsable value leaves
                // it false, which triggers the WebsocketUrl fallback below.
                bool isGetWebsocketServerSucceeded = false;

                if (string.IsNullOrEmpty(pushEndpoint))
                {
                    LogManager.Instance.LogInfo("EndPointManager: pushEndpoint is empty");
                }
                else
                {
                    // This inner catch keeps a bad pushEndpoint from aborting the rest of the
                    // setup; only the JUG source changes.
                    try
                    {
                        _dictResourceHost[Endpoint.JUG] = new Uri(pushEndpoint);
                        isGetWebsocketServerSucceeded = true;
                    }
                    catch (UriFormatException)
                    {
                        LogManager.Instance.LogWarning("EndpointManager:: uri is invalid, ", pushEndpoint);
                    }
                }

                if (!isGetWebsocketServerSucceeded)
                {
                    LogManager.Instance.LogWarning("EndpointManager:: fail to get push endpoint, fall back to WebsocketUrl");
                    if (!string.IsNullOrWhiteSpace(pushConfig.WebsocketUrl))
                    {
                        _dictResourceHost[Endpoint.JUG] = new Uri(pushConfig.WebsocketUrl);
                    }
                    else
                    {
                        LogManager.Instance.LogWarning("EndpointManager:: websocketUrl is null");
                    }
                }

                // These run in order inside the outer try, so a null or malformed URL stops at
                // that line. Entries before it are updated, and later ones keep any earlier value.
                // CCP here replaces the value the constructor seeded.
                _dictResourceHost[Endpoint.CHAT] = new Uri(msgConfig.RestUrl);
                _dictResourceHost[Endpoint.CCP] = new Uri(confConfig.RestUrl);
                _dictResourceHost[Endpoint.REACHABILITY] = new Uri(pushConfig.ReachabilityUrl);
                _dictResourceHost[Endpoint.CONTACT] = new Uri(contactConfig.RestUrl);
                _dictResourceHost[Endpoint.PRESENCE] = new Uri(presenceConfig.RestUrl);
                _dictResourceHost[Endpoint.PROFILE] = new Uri(profileConfig.RestUrl);

                // FEATURE is optional: when it is absent only a warning is logged, and any earlier
                // FEATURE entry stays.
                if (serviceConfig.FeatureConfig != null && !string.IsNullOrWhiteSpace(serviceConfig.FeatureConfig.RestUrl))
                {
                    _dictResourceHost[Endpoint.FEATURE] = new Uri(serviceConfig.FeatureConfig.RestUrl);
                }
                else
                {
                    LogManager.Instance.LogWarning("EndpointManager:: fail to get feature endpoint");
                }

                // When WebsocketUrl is non-blank, JUG_DEFAULT records it whichever source supplied
                // JUG.
                if (!string.IsNullOrWhiteSpace(pushConfig.WebsocketUrl))
                {
                    _dictResourceHost[Endpoint.JUG_DEFAULT] = new Uri(pushConfig.WebsocketUrl);
                }
            }
            catch (ArgumentNullException ex)
            {
                LogManager.Instance.LogError(string.Format("EndpointManager::Init,ArgumentNullException={0}, {1}", ex.Message, msg));
            }
            catch (UriFormatException ex)
            {
                LogManager.Instance.LogError(string.Format("EndpointManager::Init, UriFormatException={0}, {1}", ex.Message, msg));
            }
        }
        #endregion

        #region Members

        /// <summary>
        /// Created by the type's static initialization, so the constructor's settings reads happen
        /// before Instance first returns, and Instance is never null.
        /// </summary>
        private static IEndpointManager _instance = new EndpointManager();
        public static IEndpointManager Instance
        {
            get
            {
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Returns null, with an error log, for any endpoint that has not been assigned; callers
        /// must check before use.
        /// </summary>
        public Uri GetUri(Endpoint serviceEndpoint)
        {
            Uri uri;
            if (_dictResourceHost.TryGetValue(serviceEndpoint, out uri))
            {
                return uri;
            }
            else
            {
                LogManager.Instance.LogError(string.Format("EndpointManager::GetUri,ServiceEndpoint={0} not found", serviceEndpoint));
                return null;
            }
        }
    }
}
