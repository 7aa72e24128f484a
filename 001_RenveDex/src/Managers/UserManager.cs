/*
 * Holds the signed-in user's state as a process-wide singleton and drives sign-in, sign-out,
 * contacts and local per-user settings. A sign-in starts either from a token
 * (CreateIdentitySession posts it and gets an IdentitySession back) or from a session saved in
 * CredentialsManager, and both paths end in Init. Init configures endpoints and the REST token,
 * refetches the service config when its feature URL is missing, assesses features, fixes the
 * hybrid flag and starts Juggernaut. It then either prepares the embedded browser and asset-group
 * cookie, or subscribes device push handlers and starts the native client. Anonymous login runs a
 * parallel path kept in its own field, which also forces IsHybridMode off, while Logout and
 * ClearSessionAndCleanup release the handles, clear stored credentials and reset settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CefSharp;
using RenveDex.Properties;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Events;
using RenveDex.ViewModels;
using RenveDex.Helpers;
using RenveDex.Controls;
using RenveDex.Managers.Juggernaut;

namespace RenveDex.Managers
{
    /// <summary>
    /// Implements IUserManager. Callers normally reach it through the static Instance, and tests
    /// swap in another implementation with SetMock and ResetMock. Most methods report results
    /// through callbacks rather than return values, because the repository calls they wrap are
    /// callback-based.
    /// </summary>
    public class UserManager : IUserManager
    {
        /// <summary>
        /// Fixed comment text passed to FeedbackHelper.SendFeedBack when a ClientLogRequest is
        /// pushed on the device channel, so feedback sent that way carries a recognisable marker.
        /// </summary>
        private const string RequestComments = "[SUBMITTED SILENTLY IN RESPONSE TO MISSION CONTROL REQUEST]";

        private const string DesktopFeatureKey = "DesktopExpress";
        private const string ConferenceAttendeeRemovalFeatureKey = "ConferenceAttendeeRemoval";
        /// <summary>
        /// Cookie name SetAssetGroupCookie looks for and writes; existing cookie names are trimmed
        /// and upper-cased before comparison, so any casing matches.
        /// </summary>
        private const string DesktopExpressAssetGroupCookieName = "X-ASSET-GROUP";
        /// <summary>
        /// Asset-group value written when no group is configured but FeatureManager reports the
        /// user as an early adopter.
        /// </summary>
        private const string DesktopExpressAssetGroupBeta = "BETA";
        private const string DesktopEarlyAdoptersRing = "DesktopEarlyAdoptersRing";
        private const string BusinessCallingFeatureKey = "BusinessCalling";
        /// <summary>
        /// Cookie value treated as the dev ring. An existing cookie with this value (after trim and
        /// upper-casing) is kept unless the asset group came from configuration.
        /// </summary>
        private const string DesktopExpressAssetGroupDev = "CURRENT";
        /// <summary>
        /// Domain suffix for matching cookies: a cookie matches when its trimmed, lower-cased
        /// Domain ends with this text, so subdomains and leading-dot domains match as well.
        /// </summary>
        private const string DesktopExpressDomain = "app.chime.example";

        /// <summary>
        /// Claim name looked up in the decoded JWT payload; its value becomes the
        /// capabilityPermission field of GetExpressSession.
        /// </summary>
        private const string CapabilitiesPermissionKey = "permissions";

        #region features keys

        private const string AudioDelayEstimatorV2FeatureKey = "AudioDelayEstimatorV2";
        private const string AudioDebugRecordingFeatureKey = "AudioDebugRecording";
        private const string AudioCvpAecFeatureKey = "AudioCvpAec";
        private const string KeyHealthIndicatorsFeatureKey = "KeyHealthIndicators";
        private const string SingletonAudioClientFeatureKey = "WindowsSingletonAudioClient";

        #endregion

        /// <summary>
        /// Contact cache. SaveUserContacts refills it in place and locks on the list object itself,
        /// so the field is only cleared and filled, never reassigned, and holders of the reference
        /// keep seeing the current contents.
        /// </summary>
        private List<Contact> _contacts = new List<Contact>();
        /// <summary>
        /// Chat room cache, refilled in place by SaveChatRooms under a lock on the list object;
        /// GetChatRooms hands out this same list.
        /// </summary>
        private List<ChatRoom> _rooms = new List<ChatRoom>();
        /// <summary>
        /// Three states: null until Init has read the configuration, then true or false.
        /// IsHybridModeSet reports whether Init has reached that step; IsHybridMode treats null as
        /// false.
        /// </summary>
        private bool? _isDesktopExpressEnabled;
        /// <summary>
        /// Copied from FeatureManager during Init, after features have been assessed; exposed
        /// read-only through ConferenceAttendeeRemovalFeatureEnabled.
        /// </summary>
        private bool _conferenceAttendeeRemovalFeatureEnabled = false;
        /// <summary>
        /// Backing field of Instance: created lazily on first read, overwritten by SetMock and
        /// nulled by ResetMock.
        /// </summary>
        static IUserManager _instance;
        /// <summary>
        /// Plain Session that carries only the identity session's Id when set by the sign-in paths.
        /// UpdateProfile and the paywall push handler write its Profile, and
        /// GetFeaturesForCurrentUser reads features from it.
        /// </summary>
        private Session _currentSession;
        /// <summary>
        /// Full identity session, from the server or from saved credentials. Logout uses its
        /// presence to decide whether a server delete is needed, and AcquireHandles needs it with a
        /// Profile to subscribe presence.
        /// </summary>
        private IdentitySession _currentIdentiySession;
        /// <summary>
        /// Non-null only while an anonymous login is active: it makes IsAnonymous true, forces
        /// IsHybridMode false and is the fallback in GetUser.
        /// </summary>
        private AnonymousSession anonymousSession;
        /// <summary>
        /// Device of the current sign-in. Push subscriptions are registered on it, so
        /// ReleaseHandles needs it still set; ClearSessionAndCleanup nulls it only after releasing.
        /// </summary>
        private WindowsDevice _currentDevice;
        /// <summary>
        /// Plain storage behind the ReachabilityConfig property; this class only sets and returns
        /// it.
        /// </summary>
        private ReachabilityConfig _reachabilityConfig;

        /// <summary>
        /// Opaque tokens returned by AddCreateAction/AddUpdateAction. ReleaseHandles passes each
        /// back to the matching Remove call and then nulls it, so releasing twice is a no-op.
        /// </summary>
        object meetingCreateActionHandle;
        object textMessageCreateActionHandle;
        object textMessageUpdateActionHandle;
        object chatRoomMentionCreateActionHandle;
        object profileUpdateActionHandle;
        object paywallUpdateActionHandle;
        object clientLogRequestActionHandle;
        /// <summary>
        /// Comes from the identity session's AddUpdateAction on the presence channel, not from the
        /// device like the other handles.
        /// </summary>
        object presenceUpdateHandle;

        /// <summary>
        /// Holds no setup; every field is filled by the sign-in paths, so a fresh instance reports
        /// no user, no device and IsHybridModeSet false.
        /// </summary>
        public UserManager() { }

        /// <summary>
        /// Composite format string for String.Format: the doubled braces emit literal { and }, and
        /// the eleven placeholders {0} to {10} are filled by GetExpressSession in the order of its
        /// arguments.
        /// </summary>
        private const string SessionJson = "{{" +
         "\"profileId\":\"{0}\"" +
         ",\"fullName\":\"{1}\"" +
         ",\"primaryEmail\":\"{2}\"" +
         ",\"profileChannel\":\"{3}\"" +
         ",\"presenceChannel\":\"{4}\"" +
         ",\"deviceChannel\":\"{5}\"" +
         ",\"deviceId\":\"{6}\"" +
         ",\"deviceToken\":\"{7}\"" +
         ",\"presence\":\"{8}\"" +
         ",\"provisionedPhoneNumber\":\"{9}\"" +
         ",\"capabilityPermission\":\"{10}\"" +
         "}}";

        /// <summary>
        /// Returns the shared IUserManager, building a UserManager on first access unless SetMock
        /// has already placed another implementation there.
        /// </summary>
        public static IUserManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UserManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Use to inject a mocked UserManager for test
        /// </summary>
        /// <param name="mock"></param>
        public static void SetMock(IUserManager mock)
        {
            // Later Instance reads return mock, including the Instance.SaveUserContacts call
            // inside LoadUserContacts and the Instance.IsHybridMode check in AnonymousLogin.
            _instance = mock;
        }

        /// <summary>
        /// Should always call this at the end of your test
        /// </summary>
        public static void ResetMock()
        {
            // Nulling the field makes the next Instance read build a fresh UserManager, so state
            // left over from a previous test is dropped.
            _instance = null;
        }

        /// <summary>
        /// Sends the token with a new WindowsDevice to the identity endpoint. A response with Id
        /// and SessionToken is stored in memory and in CredentialsManager, then handed to Init,
        /// which calls ok when it finishes. A null response or a missing Id or SessionToken returns
        /// after logging, without invoking ok or error. A failed request is logged, sent as a
        /// LoginError metric with a reason tag, and passed to error.
        /// </summary>
        public void CreateIdentitySession(string token, Action<IdentitySession> ok, Action<IEvmevoRepositoryError> error)
        {
            // Pass on Token to IdentitySession.
            var session = new IdentitySession
            {
                Device = new WindowsDevice(),
                Token = token
            };

            LogManager.Instance.LogInfo("Trying to create identity session.");
            EvmevoRepository<IdentitySession>.Instance.Create(session, (session_) =>
            {
                // Three checks in order (response, Id, SessionToken); the first one that fails
                // decides the logged message.
                if (session_ == null)
                {
                    LogManager.Instance.LogError("Session should not be null.");
                    return;
                }
                if (session_.Id == null)
                {
                    LogManager.Instance.LogError("Session.Id should not be null.");
                    return;
                }
                if (session_.SessionToken == null)
                {
                    LogManager.Instance.LogError("session.SessionToken should not be null.");
                    return;
                }

                LogManager.Instance.LogInfo("Handling response from identity endpoint");
                // Only the Id goes into the plain Session here; its Profile is written elsewhere,
                // for example by UpdateProfile.
                _currentSession = new Session { Id = session_.Id };
                _currentIdentiySession = session_;
                // Persisted before Init runs, that is, while SessionToken is still set on the
                // object; Init blanks the token only later.
                CredentialsManager.Instance.SaveSession(session_);
                Init(ok, session_);
            }, (err) =>
            {
                // Example reason text: a failure with code 401 and message "Unauthorized" reads
                // "Failed to create identity session, code=401, msg=Unauthorized".
                var reason = String.Format("Failed to create identity session, code={0}, msg={1}", err.Code, err.Message);
                LogManager.Instance.LogError(reason);
                var errorTag = new KeyValuePair<string, string>("reason", reason);
                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.LoginError,
                    new List<KeyValuePair<string, string>>() { errorTag },
                    null);
                error(err);
            }, false);
        }

        /// <summary>
        /// Saves the updated service config to the current session, and saves the session to credential manager
        /// </summary>
        private void SaveUpdatedServiceConfig(IdentitySession currentSession, ServiceConfig updatedServiceConfig)
        {
            // A null session or config leaves both the in-memory session and its stored copy
            // untouched.
            if (currentSession == null || updatedServiceConfig == null)
            {
                return;
            }

            LogManager.Instance.LogInfo("Usermanager::SaveUpdatedServiceConfig:: Saving the updated service config...");
            // The object is changed in place, so anything holding this session sees the new config
            // right away, before the save.
            currentSession.ServiceConfig = updatedServiceConfig;
            CredentialsManager.Instance.SaveSession(currentSession);
        }

#pragma warning disable AsyncFixer02
        /// <summary>
        /// Second half of every non-anonymous sign-in, entered from CreateIdentitySession or
        /// CreateIdentitySessionFromConfig. It returns without calling ok when the session has no
        /// ServiceConfig or no Device. Because it is async void, callers cannot await it; ok is the
        /// only signal that it finished. Features are assessed before the hybrid flag and
        /// Juggernaut are set up, and the session token is blanked only after every consumer has
        /// received it.
        /// </summary>
        private async void Init(Action<IdentitySession> ok, IdentitySession session)
        {
            LogManager.Instance.LogInfo("UserManager::Init:: user config directory = ", ConfigManager.UserConfigDirectory);

            // Without a service config there are no endpoints to set up, so sign-in stops here and
            // ok never runs.
            if (session.ServiceConfig == null)
            {
                LogManager.Instance.LogError("UserManager::Init:: The session service config is not valid.");
                return;
            }
            // Endpoints from the session's config are used even when a refetch follows below; the
            // refetch re-initializes them with the newer config.
            EndpointManager.Instance.Init(session.ServiceConfig);            

            // Once the endpoint is initialized with the session service config, init with the session token
            RestRequestManager.Instance.Init(session.SessionToken);

            // A missing FeatureConfig or a blank RestUrl triggers a refetch. The refetch goes
            // through the endpoints and token configured just above, so those two calls must come
            // first.
            if (session.ServiceConfig.FeatureConfig == null || String.IsNullOrWhiteSpace(session.ServiceConfig.FeatureConfig.RestUrl))
            {
                LogManager.Instance.LogWarning("UserManager::Init:: serviceConfig feature is null, needs refetch");           
                // RetrieveUpdatedServiceConfigAsync completes with null instead of faulting when
                // the request fails, in which case the original config stays in use.
                var updatedServiceConfig = await RetrieveUpdatedServiceConfigAsync();                
                if (updatedServiceConfig != null)
                {
                    LogManager.Instance.LogInfo("UserManager::Init:: Resetting the endpoint");
                    // Reset the endpoints before moving forward
                    EndpointManager.Instance.Init(updatedServiceConfig);
                    // Writes the fresh config onto the session and persists it, so the stored
                    // session carries the refreshed config from now on.
                    SaveUpdatedServiceConfig(session, updatedServiceConfig);
                }               
            }

            // Updates FeatureManger with available features.
            bool isDesktopExpressEnabled = false;
            // Awaited so the feature reads that follow, and GetIsEarlyAdopterUser inside
            // SetExpressAssetGroupCookie, see the assessed values.
            await FeatureManager.Instance.AssessEnabledFeaturesAsync();
            // Stored in a field so later reads of ConferenceAttendeeRemovalFeatureEnabled do not
            // go back to FeatureManager.
            _conferenceAttendeeRemovalFeatureEnabled = FeatureManager.Instance.GetConferenceAttendeeRemovalEnabled();
            LogManager.Instance.LogInfo("UserManager::Init:: ConferenceAttendeeRemovalEnabled=" + _conferenceAttendeeRemovalFeatureEnabled);

            // DesktopExpressEnabled is a string setting. Boolean.TryParse accepts "true" or
            // "false" in any casing, with surrounding spaces; for example "False" turns hybrid
            // mode off, while "no", empty or null fall through to the default.
            if (Boolean.TryParse(ConfigManager.AppSettings.DesktopExpressEnabled, out isDesktopExpressEnabled))
            {
                this._isDesktopExpressEnabled = isDesktopExpressEnabled;
                LogManager.Instance.LogInfo("UserManager::Init:: Hybrid mode config flag detected, value set to: ", isDesktopExpressEnabled);
            }
            else
            {
                // Unparsable or missing setting: hybrid mode defaults to on.
                this._isDesktopExpressEnabled = true;
                LogManager.Instance.LogInfo("UserManager::Init:: No hybrid mode config flag detected, default to: ", this._isDesktopExpressEnabled);
            }            

            // IsHybridMode is read only after _isDesktopExpressEnabled was set above; it is still
            // false if an anonymous session is present.
            await JuggernautManager.Instance.InitAsync(session.SessionToken, this.IsHybridMode);

            // Everything below, including the call to ok, runs only when the session carries a
            // Device.
            if (session.Device != null)
            {                
                _currentDevice = session.Device;
                // The device gets the session's Profile so UpdateProfile and the paywall handler,
                // which work through the device, update the signed-in user.
                _currentDevice.Profile = session.Profile;
                LogManager.Instance.LogInfo("Device updated.");
                LogManager.Instance.LogInfo(String.Format("Device with DeviceToken {0} updated in the EvmevoRepository.", session.Device.DeviceToken), true);
                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.LoginSuccess, null, null);
                // Not awaited: the upgrade request reports only to the log and does not hold up
                // sign-in.
                UpgradeDevice(session.Device);

                // Hybrid mode subscribes only meeting pushes and prepares the embedded browser;
                // native mode subscribes all device and presence handlers through AcquireHandles
                // and starts ChimeClientManager.
                if (this.IsHybridMode)
                {
                    // Hybrid
                    var hybridSettingsDirectory = ConfigManager.HybridConfigDirectory;
                    var debugPort = ConfigManager.DebugPort;
                    // initialize CEF
                    JSCEFHelper.InitializeSettings(hybridSettingsDirectory, debugPort);
                    // Incoming calls are still detected natively in hybrid mode, through the same
                    // IsRingable check as in native mode.
                    SubscribeToMeetingPushNotifs(session.Device);
                    await SetExpressAssetGroupCookie();
                }
                else
                {
                    // AcquireHandles reads _currentDevice and _currentIdentiySession, both
                    // assigned before this point on every path into Init.
                    AcquireHandles();
                    // init ChimeClient
                    ChimeClientManager.Instance.InitChimeClient(session.ServiceConfigJson, session.SessionToken, true);
                }

                // Clear the session token so that it's not saved to the Chime.config file
                session.SessionToken = String.Empty;
                ConfigManager.Save();

                // ok receives this same session object, now with an empty SessionToken;
                // RestRequestManager and Juggernaut already got the token earlier.
                ok(session);
            }
        }

        /// <summary>
        /// Picks the asset group value. A configured DesktopExpressAssetGroup wins, trimmed and
        /// upper-cased, and may replace an existing dev-ring cookie. Without it, early adopters get
        /// the beta value and everyone else an empty value, which means deletion. Example: a
        /// setting of " beta " becomes "BETA" with override on.
        /// </summary>
        public async Task SetExpressAssetGroupCookie()
        {
            // Whitespace-only counts as not configured, the same as null or empty.
            if (String.IsNullOrWhiteSpace(ConfigManager.AppSettings.DesktopExpressAssetGroup))
            {
                if (FeatureManager.Instance.GetIsEarlyAdopterUser())
                {
                    await SetAssetGroupCookie(DesktopExpressAssetGroupBeta, false);
                }
                else
                {
                    await SetAssetGroupCookie(String.Empty, false);
                }
            }
            else
            {
                // Only a configured group is allowed to override a dev-ring cookie already in the
                // browser.
                await SetAssetGroupCookie(ConfigManager.AppSettings.DesktopExpressAssetGroup.Trim().ToUpperInvariant(), true);
            }
        }

        /// <summary>
        /// Collects the browser's cookies and sorts the asset-group cookies on the express domain
        /// into one dev-ring cookie and the rest. If a dev cookie exists and override is off, only
        /// the rest are deleted and the dev cookie stays. Otherwise each cookie returned by the
        /// visit is deleted by domain and name, and then, for a non-blank assetGroup, a new cookie
        /// is set on ExpressUrl. No global cookie manager means nothing happens.
        /// </summary>
        private async Task SetAssetGroupCookie(string assetGroup, bool overrideDevRingCookie)
        {
            var mgr = Cef.GetGlobalCookieManager();
            // A null global cookie manager skips all cookie work silently, without a log line.
            if (mgr != null)
            {
                var assetGroupCookiesExceptDev = new List<Cookie>();
                Cookie devAssetGroupCookie = null;
                // VisitAllCookiesAsync is CefSharp's helper that gathers every cookie into a list
                // in a single call.
                var cookies = await mgr.VisitAllCookiesAsync();
                if (cookies != null)
                {
                    foreach (var c in cookies)
                    {
                        // Every part is null-checked before trimming so a partial cookie is
                        // skipped instead of throwing; only cookies on the express domain with the
                        // asset-group name pass.
                        if (c != null
                            && c.Domain != null
                            && c.Domain.Trim().ToLowerInvariant().EndsWith(DesktopExpressDomain)
                            && c.Name != null
                            && c.Name.Trim().ToUpperInvariant() == DesktopExpressAssetGroupCookieName)
                        {

                            // With several dev-valued cookies, the last one visited is the one
                            // kept in devAssetGroupCookie.
                            if (c.Value != null
                                && c.Value.Trim().ToUpperInvariant() == DesktopExpressAssetGroupDev)
                            {
                                devAssetGroupCookie = c;
                            }
                            else
                            {
                                assetGroupCookiesExceptDev.Add(c);
                            }
                        }
                    }
                }

                // Dev ring present and no override: the stray asset-group cookies are removed and
                // the dev value is left as it is.
                if (!overrideDevRingCookie && devAssetGroupCookie != null)
                {
                    assetGroupCookiesExceptDev.ForEach(c =>
                    {
                        mgr.DeleteCookies(c.Domain, c.Name);
                    });

                    LogManager.Instance.LogInfo("UserManager::SetExpressAssetGroupCookie, X-ASSET-GROUP=CURRENT exists, don't override the cookie");
                    return;
                }

                // A non-blank value replaces cookies; a blank one only removes them.
                if (!String.IsNullOrWhiteSpace(assetGroup))
                {
                    // Deletions go out before SetCookie so the new value is not removed right
                    // after it is written.
                    cookies.ForEach(c =>
                    {
                        mgr.DeleteCookies(c.Domain, c.Name);
                    });

                    // Expires one year from now in UTC. HttpOnly hides the cookie from page script
                    // and Secure limits it to HTTPS requests.
                    mgr.SetCookie(ConfigManager.AppSettings.ExpressUrl, new Cookie()
                    {
                        Name = DesktopExpressAssetGroupCookieName,
                        Value = assetGroup,
                        Expires = DateTime.UtcNow.AddYears(1),
                        HttpOnly = true,
                        Secure = true
                    });
                    LogManager.Instance.LogInfo("UserManager::SetExpressAssetGroupCookie, assetGroup = ", assetGroup);
                }
                else
                {
                    // Deletes existing cookie, if any
                    cookies.ForEach(c =>
                    {
                        mgr.DeleteCookies(c.Domain, c.Name);
                    });
                    LogManager.Instance.LogInfo("UserManager::SetExpressAssetGroupCookie, deleted assetGroup cookie");
                }
            }
        }
#pragma warning restore AsyncFixer02

        /// <summary>
        /// Resumes an earlier sign-in. With a stored token and a stored session, the session gets
        /// the token back, in-memory state is filled and Init runs without calling the identity
        /// endpoint. With only a token it falls back to CreateIdentitySession. err receives plain
        /// message strings and may be null.
        /// </summary>
        public void CreateIdentitySessionFromConfig(Action<IdentitySession> ok, Action<string> err)
        {
            LogManager.Instance.LogInfo("Trying to create identity session from saved config.");

            var token = CredentialsManager.Instance.GetCredentials();
            // If the token is null, one could not be read from the config
            if (String.IsNullOrWhiteSpace(token))
            {
                if (err != null)
                    err("Credential is invalid");
                return;
            }

            IdentitySession session;
            // TryGetSession reads the saved session; success means no network round trip before
            // Init.
            if (CredentialsManager.Instance.TryGetSession(out session))
            {
                // The stored session's token is replaced with the one from credentials, because
                // Init passes SessionToken to RestRequestManager and Juggernaut.
                session.SessionToken = token;
                _currentIdentiySession = session;
                _currentSession = new Session { Id = session.Id };
                _currentDevice = session.Device;
                // A stored session may have no Device. When it has one, the Profile is copied onto
                // it so device-level handlers see the current user.
                if (_currentDevice != null)
                    _currentDevice.Profile = session.Profile;
                Init(ok, session);
            }
            else
            {
                if (!String.IsNullOrWhiteSpace(token))
                {
                    // Adapts the repository error to the string callback; a null error object
                    // reaches no callback.
                    CreateIdentitySession(token, ok, (error) =>
                    {
                        if (err != null && error != null)
                            err(error.Message);
                    });
                }
                else
                {
                    if (err != null)
                        err("Failed to get session from saved config");
                }
            }
        }        

        /// <summary>
        /// True only when the stored credential is non-blank and an identity session is in memory.
        /// A blank token returns at once with identitySession left null; with a token but no
        /// session, token is still filled while the method returns false.
        /// </summary>
        public bool TryGetSessionAndToken(out IdentitySession identitySession, out string token)
        {
            identitySession = null;
            token = CredentialsManager.Instance.GetCredentials();
            if (String.IsNullOrWhiteSpace(token))
                return false;
            identitySession = IdentitySession;
            return !String.IsNullOrWhiteSpace(token) && identitySession != null;
        }

        /// <summary>
        /// Copies fields from the browser-side ExpressSession onto the in-memory session's Profile
        /// and Device, then persists the session. Nothing happens when any of session, profile or
        /// device is missing. Each field is copied only when its incoming value is non-blank, so a
        /// blank field keeps the old value.
        /// </summary>
        public void UpdateIdentitySessionFromExpress(ExpressSession expressSession)
        {
            LogManager.Instance.LogInfo("Update identity session from express.");

            if (expressSession == null)
                return;
            var session = IdentitySession;
            if (session == null)
                return;
            var profile = session.Profile;
            if (profile == null)
                return;
            var device = session.Device;
            if (device == null)
                return;

            // Each of the following blocks applies on its own; one blank field does not stop the
            // rest from being copied.
            if (!String.IsNullOrWhiteSpace(expressSession.ProfileId))
            {
                profile.Id = expressSession.ProfileId;
            }
            if (!String.IsNullOrWhiteSpace(expressSession.FullName))
            {
                profile.DisplayName = expressSession.FullName;
                profile.FullName = expressSession.FullName;
            }
            if (!String.IsNullOrWhiteSpace(expressSession.PrimaryEmail))
            {
                profile.Email = expressSession.PrimaryEmail;
            }
            if (!String.IsNullOrWhiteSpace(expressSession.presenceChannel))
            {
                profile.PresenceChannel = expressSession.presenceChannel;
            }
            if (!String.IsNullOrWhiteSpace(expressSession.profileChannel))
            {
                profile.ProfileChannel = expressSession.profileChannel;
            }

            // The incoming profile channel fills both ProfileChannel above and Channel here.
            if (!String.IsNullOrWhiteSpace(expressSession.profileChannel))
            {
                profile.Channel = expressSession.profileChannel;
            }
            if (!String.IsNullOrWhiteSpace(expressSession.DeviceId))
            {
                // Id and DeviceId of the device receive the same value.
                device.Id = expressSession.DeviceId;
                device.DeviceId = expressSession.DeviceId;
            }
            if (!String.IsNullOrWhiteSpace(expressSession.DeviceToken))
            {
                device.DeviceToken = expressSession.DeviceToken;
            }
            if (!String.IsNullOrWhiteSpace(expressSession.deviceChannel))
            {
                device.Channel = expressSession.deviceChannel;
            }

            // Saved only after every field has been applied, so the stored copy is updated in one
            // write.
            CredentialsManager.Instance.SaveSession(session);

            LogManager.Instance.LogInfo("Successfully update identity session from express.");
        }

        /// <summary>
        /// Builds the JSON text handed to the browser side from the in-memory profile and device
        /// plus the token's permission claim. It returns an empty string, with a warning, when the
        /// session, its profile or its device is missing. The presence slot is always filled with
        /// "0".
        /// </summary>
        public string GetExpressSession()
        {
            var session = IdentitySession;

            if (session == null)
            {
                LogManager.Instance.LogWarning("session is null");
                return String.Empty;
            }
            var profile = session.Profile;
            if (profile == null)
            {
                LogManager.Instance.LogWarning("profile is null");
                return String.Empty;
            }
            var device = session.Device;
            if (device == null)
            {
                LogManager.Instance.LogWarning("device is null");
                return String.Empty;
            }

            // Computed before formatting; the result always starts with "0x", even when no claim
            // is found.
            var capabilityPermission = TryGetCapabilityPermission();
            return String.Format(
                SessionJson,
                profile.Id,
                profile.FullName,
                profile.Email,
                profile.ProfileChannel,
                profile.PresenceChannel,
                device.Channel,
                device.DeviceId,
                device.DeviceToken,
                "0",
                profile.ProvisionedPhoneNumber,
                capabilityPermission
            );
        }

        /// <summary>
        /// Falls back to "0x" alone when the token has no permission claim or cannot be decoded; a
        /// claim value "1f" gives "0x1f".
        /// </summary>
        private string TryGetCapabilityPermission()
        {
            var capability = "0x";
            var tokenCapability = TryGetCapabilityPermissionFromJwtToken();
            if (tokenCapability != null)
            {
                capability = tokenCapability;
            }

            LogManager.Instance.LogInfo(String.Format("capabilityPermission is {0}", capability));
            return capability;
        }

        /// <summary>
        /// Decodes the payload of RestRequestManager's current auth token into a string map. Any
        /// exception during decoding, JSON parsing or the lookup is caught and logged, and the
        /// method returns null, as it also does when the claim is absent.
        /// </summary>
        private string TryGetCapabilityPermissionFromJwtToken()
        {
            try
            {
                var jwtToken = RestRequestManager.Instance.AuthToken;
                // Deserializing into a Dictionary of strings converts primitive claim values to
                // text; a nested object or array value throws and lands in the catch.
                var dict = JsonConvert.DeserializeObject<Dictionary<String, String>>(JwtTokenDecoder.DecodeJwtToken(LogManager.Instance, jwtToken));
                if (dict.ContainsKey(CapabilitiesPermissionKey))
                {
                    LogManager.Instance.LogInfo(
                        String.Format("Found Capability {0} with value {1}",
                            CapabilitiesPermissionKey,
                            dict[CapabilitiesPermissionKey]));
                    // Example: a claim value "ff" comes back as "0xff".
                    return "0x" + dict[CapabilitiesPermissionKey];
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.LogError("Failed to log decoded token, msg=", e.Message);
            }
            return null;
        }

        /// <summary>
        /// Runs when the server answered but the meeting cannot be joined: forgets the anonymous
        /// session and tears down Juggernaut and the REST cookies.
        /// </summary>
        private void AnonymousSessionCleanUp()
        {
            anonymousSession = null;
            JuggernautManager.Instance.Cleanup();
            RestRequestManager.Instance.ClearCookies();
        }

        /// <summary>
        /// Login in as an anonymous user
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="name"></param>
        public void AnonymousLogin(string pin,
            string name,
            Action<AnonymousSession> ok,
            Action<IEvmevoRepositoryError> error,
            bool needQuitAppAfterLeaveCall = false)
        {
            // Builds the anonymous login request from the PIN, the display name and a fresh
            // WindowsDevice's token and platform. On success the session is validated against the
            // meeting state, credentials are saved, endpoints, features, Juggernaut and possibly
            // the native client are set up, and AnonymousLoginEvent is sent.
            var session = new AnonymousSession();
            session.Passcode = pin;
            session.FullName = name;
            var device = new WindowsDevice();
            session.DeviceId = device.DeviceToken;
            session.DevicePlatform = device.Platform;

            // The success handler is an async lambda, so the repository cannot await it. A missing
            // session or Session.Id only calls error; the three meeting-state failures also run
            // AnonymousSessionCleanUp.
            EvmevoRepository<AnonymousSession>.Instance.Create(session, async (session_) =>
            {
                // Each rejection carries a distinct code: -1 for a malformed response, enum values
                // for meeting-state problems.
                if (session_ == null || session_.Session == null)
                {
                    error(new EvmevoRestRepositoryError{ Code = -1, Message = Resources.UserManager_AnonymousLogin_Anonymous_Session_should_not_be_null_ });
                    return;
                }
                if (String.IsNullOrWhiteSpace(session_.Session.Id))
                {
                    error(new EvmevoRestRepositoryError { Code = -1, Message = Resources.UserManager_AnonymousLogin_Anonymous_Session_Id_should_not_be_null_ });
                    return;
                }
                // No Call on the meeting means it has not started yet; the caller gets the
                // MeetingNotStarted code.
                if (session_.Meeting.Call == null)
                {
                    error(new EvmevoRestRepositoryError { Code = (int)AnonymousLoginError.ErrorCodes.MeetingNotStarted, Message = Resources.UserManager_AnonymousLogin_Meeting_does_not_have_a_Call_Property__The_meeting_might_not_have_started_yet });
                    AnonymousSessionCleanUp();
                    return;
                }
                // Either an end time or an ender marks the meeting as ended.
                if (session_.Meeting.EndedAt.HasValue || session_.Meeting.Ender != null)
                {
                    error(new EvmevoRestRepositoryError { Code = (int)AnonymousLoginError.ErrorCodes.MeetingAlreadyEnded, Message = Resources.UserManager_AnonymousLogin_Meeting_has_been_ended });
                    AnonymousSessionCleanUp();
                    return;
                }
                // Finds a participation whose Profile equals the anonymous principal; if that
                // participant is online, the PIN is already in use and login is refused.
                CallParticipation att = session_.Meeting.Call.Participations.Find((x) => session_.Principal.Equals(x.Profile));
                if (att != null && att.IsOnline)
                {
                    error(new EvmevoRestRepositoryError { Code = (int)AnonymousLoginError.ErrorCodes.PinAlreadyInUser, Message = Resources.UserManager_AnonymousLogin_Pin_in_use__personalized_PIN_only_ });
                    AnonymousSessionCleanUp();
                    return;
                }

                // The Credentials object is disposed as soon as it has been handed to
                // SaveCredentials.
                using (var credentials = new Credentials(session_.Session.SessionToken))
                {
                    CredentialsManager.Instance.SaveCredentials(credentials);
                }
                // Set before the awaits below, so IsHybridMode already reports false for the
                // Juggernaut init and the native-client check.
                anonymousSession = session_;

                var identitySession = session_.Session;

                EndpointManager.Instance.Init(identitySession.ServiceConfig);

                // Once the endpoint is initialized with the session service config, init with the session token
                RestRequestManager.Instance.Init(identitySession.SessionToken);

                // Updates FeatureManger with available features.
                await FeatureManager.Instance.AssessEnabledFeaturesAsync();

                await JuggernautManager.Instance.InitAsync(identitySession.SessionToken, this.IsHybridMode);
                // Unlike Init, a missing device does not stop this path; only the device
                // assignment is skipped.
                if (identitySession.Device != null)
                {                    
                    _currentDevice = identitySession.Device;
                    _currentDevice.Profile = identitySession.Profile;
                    LogManager.Instance.LogInfo(string.Format("Device with DeviceToken {0} updated in the EvmevoRepository.", identitySession.Device.DeviceToken), true);
                }

                // Since anonymousSession is already set, this condition holds unless a mock is
                // installed. The native client starts with false as its last argument, unlike the
                // identity path.
                if (!UserManager.Instance.IsHybridMode)
                {
                    // init ChimeClient
                    ChimeClientManager.Instance.InitChimeClient(identitySession.ServiceConfigJson, identitySession.SessionToken, false);
                }

                // Clear the session token so that it's not saved to the Chime.config file
                identitySession.SessionToken = String.Empty;
                // The token and the stored user name and password are blanked as well before the
                // config is saved.
                identitySession.Token = String.Empty;
                ConfigManager.AppSettings.UserName = string.Empty;
                ConfigManager.AppSettings.Password = string.Empty;
                ConfigManager.Save();

                // ok is optional here, unlike error; the event is sent after ok has run.
                if (ok != null)
                    ok(session_);
                LogManager.Instance.LogInfo("UserManager:: Successfully acquired anonymous session.");
                // NeedQuitAppAfterLeaveCall travels with the event so subscribers can decide what
                // happens after the call ends.
                EventManager.Instance.Send(new AnonymousLoginEvent()
                {
                    AnonymousSession = session_,
                    NeedQuitAppAfterLeaveCall = needQuitAppAfterLeaveCall
                });
            }, (err) =>
            {
                LogManager.Instance.LogError("Error creating Anonymous session");
                // A failed request never leaves an anonymous session behind, even one from an
                // earlier login.
                anonymousSession = null;
                error(err);

            }, false);
        }

        /// <summary>
        /// Clean up the anonymous session
        /// </summary>
        /// <param name="ok"></param>
        /// <param name="error"></param>
        public void AnonymousLogout(Action ok, Action<IEvmevoRepositoryError> error)
        {
            // Clears the stored password in every case. With no anonymous session neither callback
            // runs. Otherwise the server delete is started and the session is forgotten locally
            // right away, without waiting for the delete to finish.
            CredentialsManager.Instance.ClearPassword();
            if (anonymousSession != null)
            {
                // Deletes the identity part of the anonymous session; the trailing flags are
                // passed to the repository as given.
                EvmevoRepository<IdentitySession>.Instance.Delete(anonymousSession.Session, () =>
                {
                    if (ok != null)
                        ok();
                }, (err) =>
                {
                    if (err != null)
                        error(err);
                }, true, true, false);
                // Nulled right after the request is started, so IsAnonymous turns false even if
                // the delete later fails.
                anonymousSession = null;
            }
        }

        public AnonymousSession GetAnonymousSession()
        {
            return anonymousSession;
        }

        /// <summary>
        /// Forgets the anonymous session with no server call and no cleanup; IsHybridMode can
        /// report true again afterwards.
        /// </summary>
        public void ResetAnonymousSession()
        {
            anonymousSession = null;
        }

        /// <summary>
        /// Logout the user
        /// </summary>
        public void Logout(bool isLogoutAllDevices, Action ok, Action<IEvmevoRepositoryError> error)
        {
            // With an identity session, deletes it on the server, optionally for all devices, and
            // on success cleans up locally and calls ok. On failure local state stays as it is, a
            // LogoutError metric carries the reason, and error runs. Without an identity session
            // it only cleans up locally.
            if (_currentIdentiySession != null)
            {
                LogManager.Instance.LogWarning("About to delete session");
                var deleteSession = new DeleteIdentitySession();
                // The flag is sent as lower-case text: true gives "True" from ToString, which
                // becomes "true".
                deleteSession.IsLogoutAllDevices = isLogoutAllDevices.ToString().ToLower();
                
                EvmevoRepository<DeleteIdentitySession>.Instance.Delete(deleteSession, () =>
                {
                    LogManager.Instance.LogInfo("Http delete session succeeded");
                    // Cleanup runs before the LogoutSuccess metric and ok, so ok sees the
                    // signed-out state.
                    ClearSessionAndCleanup();
                    MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.LogoutSuccess, null, null);
                    ok();
                }, (err) =>
                {
                    var reason = String.Format("Http delete session failed: code={0}, msg={1}", err.Code, err.Message);
                    LogManager.Instance.LogError(reason);
                    var errorTag = new KeyValuePair<string, string>("reason", reason);
                    MetricsManager.Instance.SendCustomEvent(
                        MetricsManagerEventType.LogoutError,
                        new List<KeyValuePair<string, string>>() { errorTag },
                        null);
                    error(err);
                }, true, false, true);
            }
            else
            {
                LogManager.Instance.LogWarning("Session is null");
                ok();
                ClearSessionAndCleanup();
            }
        }

        /// <summary>
        /// Local teardown used by Logout. ReleaseHandles must run before _currentDevice and
        /// _currentSession are nulled, because it removes the handlers through them. It then resets
        /// several local settings to defaults, disposes the native client, resolver and roster view
        /// model, clears features, Juggernaut, cookies and chat state, and in hybrid mode removes
        /// all browsers.
        /// </summary>
        public void ClearSessionAndCleanup()
        {
            LogManager.Instance.LogInfo("Start ClearSessionAndCleanup");

            CredentialsManager.Instance.ClearPassword();
            CredentialsManager.Instance.ClearSession();
            // Returns early if _currentDevice is already null, in which case no handle is removed.
            ReleaseHandles();
            PresenceManager.Instance.Clear();
            _currentDevice = null;
            LogManager.Instance.LogInfo("ClearSessionAndCleanup::set device to null");
            _currentSession = null;
            _currentIdentiySession = null;
            _contacts.Clear();
            // These assignments change AppSettings in memory; the Reset calls below each save the
            // config, which writes these values too.
            ConfigManager.AppSettings.AlwaysUseMicAndSpeakers = false;
            ConfigManager.AppSettings.DefaultUsePersonalIDForInstantMeeting = true;
            ConfigManager.AppSettings.DefaultUsePersonalIDForScheduleMeeting = true;
            ConfigManager.AppSettings.IsConferenceRoomComputer = false;
            ConfigManager.AppSettings.ShouldPopOutVideo = false;
            ConfigManager.AppSettings.IsSuppressNotifications = false;
            TextConversationManager.Instance.CleanupConversationViewModels();
            ResetVideoAlwaysInFront();
            ResetDefaultCalendarApplication();
            ResetShowPreviewForMyVideo();
            ChatRoomManager.Instance.Cleanup();
            // Disposed on every logout, whichever mode was active; the next sign-in starts the
            // native client again through InitChimeClient.
            ChimeClientManager.Instance.Dispose();
            ResolverManager.Instance.Dispose();
            FeatureManager.Instance.ResetSavedFeatures();

            // The roster view model is disposed and detached so the next sign-in builds a new one.
            if (AppWindowViewModel.Instance != null && AppWindowViewModel.Instance.RosterViewModel != null)
            {
                AppWindowViewModel.Instance.RosterViewModel.Dispose();
                AppWindowViewModel.Instance.RosterViewModel = null;
            }            

            JuggernautManager.Instance.Cleanup();
            RestRequestManager.Instance.ClearCookies();            
            ChatBootstrapHelper.Cleanup();
            UIHelper.ResetScale();
            // IsHybridMode is still readable here because _isDesktopExpressEnabled is not reset by
            // this method.
            if (this.IsHybridMode)
            {
                JSInjectionHelper.RemoveAllBrowsers(true);
            }

            LogManager.Instance.LogInfo("Finish ClearSessionAndCleanup");
        }

        /// <summary>
        /// Only noisy meetings can ring. A noisy ad hoc meeting always rings; any other noisy
        /// meeting rings when ForceRing is set or the CallThisDevice setting is on. Example: noisy,
        /// not ad hoc, ForceRing false, CallThisDevice false returns false and logs why.
        /// </summary>
        public bool IsRingable(Meeting meeting)
        {
            // Quiet meetings skip every other check and fall through to the log line and false.
            if (meeting.IsNoisy)
            {
                //meeting.IsAdhocMeeting pertains to the bug where the primary meeting id was not being
                //set in the meeting object. Therefore events were not being populating in the delegate because
                //IsRingable was returning false. Make sure not to ring for other people's adhoc meetings
                if (!meeting.IsAdhocMeeting)
                {
                    if (meeting.ForceRing || GetCallThisDevice())
                        return true;
                }
                else
                {
                    return true;
                }
            }
            LogManager.Instance.LogInfo(string.Format("IsRingable:: false, isNoisy={0}, forceRing={1}, meetingClass={2}, callThisDevice={3}",
                meeting.IsNoisy, meeting.ForceRing, meeting.Class, GetCallThisDevice()));
            return false;
        }

        /// <summary>
        /// Subscribes the five push handlers for native mode. It needs _currentDevice and an
        /// identity session with a Profile, and logs and returns otherwise. When no Juggernaut
        /// server is configured, a non-blank SessionId is also required and default Juggernaut
        /// settings are written before subscribing.
        /// </summary>
        public void AcquireHandles()
        {
            var device = _currentDevice;
            if (device == null)
            {
                LogManager.Instance.LogError("UserManager:: AcquireHandles: device is null");
                return;
            }

            var session = _currentIdentiySession;
            if (session == null || session.Profile == null)
            {
                LogManager.Instance.LogError("UserManager:: AcquireHandles: session or profile is null");
                return;
            }
            // IsNullOrEmpty here: a server setting of only spaces counts as configured.
            if (string.IsNullOrEmpty(ConfigManager.AppSettings.JuggernautServer))
            {
                if(string.IsNullOrWhiteSpace(session.SessionId))
                {
                    LogManager.Instance.LogError("session.SessionId is null");
                    return;
                }
                // add default juggernaut settings if there is none in Evmevo.config (e.g. when it's the first time to sign in)
                JuggHelper.UpdateJuggSettings(Endpoint.JUG, true);
            }

            // Four subscriptions go on the device; presence goes on the session, on the profile's
            // presence channel.
            SubscribeToMeetingPushNotifs(device);
            SubscribeToChatPushNotifs(device);
            SubscribeToProfilePushNotifs(device);
            SubscribeToPresencePushNotifs(session);
            SubscribeToLogPushNotifs(device);
        }

        /// <summary>
        /// Each new Meeting pushed on the device channel goes through IsRingable, and ringable ones
        /// raise IncomingCallEvent. Used alone in hybrid mode and as part of AcquireHandles in
        /// native mode.
        /// </summary>
        private void SubscribeToMeetingPushNotifs(WindowsDevice device)
        {
            if (device == null)
            {
                LogManager.Instance.LogError("UserManager:: SubscribeToMeetingPushNotifs, can't subscribe to the device channel for meeting because device is null.");
                return;
            }
            LogManager.Instance.LogInfo("UserManager:: SubscribeToMeetingPushNotifs, try to subscribe to the device channel for meeting.");

            // The ringtone setting is read when the call arrives, so a changed setting applies to
            // the next call.
            meetingCreateActionHandle = device.AddCreateAction<Meeting>((meeting) =>
            {
                LogManager.Instance.LogInfo("Juggernaut says New Incoming Call of type: ", meeting.Class);
                if (IsRingable(meeting))
                {
                    EventManager.Instance.Send(new IncomingCallEvent()
                    {
                        Meeting = meeting,
                        PlayAudio = GetPlayCallRingtone()
                    });
                }
            });
        }

        /// <summary>
        /// Raises IncomingMentionEvent for every pushed mention, including one that carries no
        /// message.
        /// </summary>
        private void SubscribeToChatPushNotifs(WindowsDevice device)
        {
            chatRoomMentionCreateActionHandle = device.AddCreateAction<ChatRoomMention>((mention) =>
            {
                LogManager.Instance.LogInfo("Juggernaut says you have been mentioned");
                // The pushed message carries neither its room nor the mention; both come from the
                // mention record around it.
                var message = mention.ChatRoomMessage;
                if (message != null)
                {
                    message.RoomId = mention.RoomID;
                    message.ChatRoomName = mention.ChatRoom?.Name;
                    message.IsCurrentMentioned = true;
                }
                // The event carries the whole mention record; the message inside it has already
                // been enriched above.
                EventManager.Instance.Send(new IncomingMentionEvent
                {
                    ReceivedMention = mention
                });
            });
        }

        /// <summary>
        /// Profile updates are merged by UpdateProfile before ProfileUpdateEvent is sent, so
        /// listeners read the new values. Settings updates arrive as create actions and copy
        /// PaywallSettings onto both the device profile and the Session profile.
        /// </summary>
        private void SubscribeToProfilePushNotifs(WindowsDevice device)
        {
            profileUpdateActionHandle = device.AddUpdateAction<Profile>((profile) =>
            {
                LogManager.Instance.LogInfo("Juggernaut says your profile info have been updated");
                this.UpdateProfile(profile);
                EventManager.Instance.Send(new ProfileUpdateEvent());
            });

            // Registered with AddCreateAction although it carries updated settings, so
            // ReleaseHandles removes it with RemoveCreateAction.
            paywallUpdateActionHandle = device.AddCreateAction<ProfileSettingsUpdate>((profileSettingsUpdate) =>
            {
                LogManager.Instance.LogInfo("Juggernaut says profile settings were updated.");
                device.Profile.PaywallSettings = profileSettingsUpdate.PaywallSettings;
                this._currentSession.Profile.PaywallSettings = profileSettingsUpdate.PaywallSettings;
            });
        }

        /// <summary>
        /// Subscribes on the identity session itself, on the profile's presence channel, rather
        /// than on the device channel.
        /// </summary>
        private void SubscribeToPresencePushNotifs(IdentitySession session)
        {
            presenceUpdateHandle = session.AddUpdateAction<Presence>((update) =>
            {
                // A null update is logged as Idle, but the null itself is what PresenceManager
                // receives.
                var newStatus = update == null ? Profile.AvailabilityEnum.Idle : update.PresenceStatus;
                LogManager.Instance.LogInfo("Juggernaut says ProfilePresenceUpdate for current user, status=", newStatus);
                PresenceManager.Instance.UpdateProfilePresence(update, false);
            }, session.Profile.PresenceChannel);
        }

        /// <summary>
        /// A ClientLogRequest push sends feedback with the fixed RequestComments text; the second
        /// argument is passed as true.
        /// </summary>
        private void SubscribeToLogPushNotifs(WindowsDevice device)
        {
            clientLogRequestActionHandle = device.AddCreateAction<ClientLogRequest>((clientLogRequest) =>
            {
                LogManager.Instance.LogInfo("Juggernaut says relay sent a request for client logs.");
                FeedbackHelper.SendFeedBack(RequestComments, true);
            });
        }

        /// <summary>
        /// Copies name, display name, email and the vanity fields from the pushed profile onto the
        /// device's profile, then points Session.Profile at that same object. A null incoming
        /// profile or a device without a profile is ignored.
        /// </summary>
        private void UpdateProfile(Profile profile)
        {
            if (profile == null) { return; }
            var currentUser = _currentDevice.Profile;
            if (currentUser == null) { return; }

            currentUser.FullName = profile.FullName;
            currentUser.DisplayName = profile.DisplayName;
            currentUser.Email = profile.Email;

            var vanityName = currentUser.VanityName;
            // A VanityName is created when the current profile has none, so the vanity fields
            // always have a place to land.
            if (vanityName == null) { vanityName = new VanityName(); }
            vanityName.DisplayVanityUrlPrefix = profile.DisplayVanityUrlPrefix;
            vanityName.DisplayVanityUrl = profile.DisplayVanityUrl;
            vanityName.Name = profile.Name;
            vanityName.VanityUrl = profile.VanityUrl;
            vanityName.MeetingJoinUrl = profile.MeetingJoinUrl;

            currentUser.VanityName = vanityName;

            // Session.Profile and the device profile become the same object after this assignment.
            this._currentSession.Profile = currentUser;
        }

        /// <summary>
        /// Sends the device token and the client version code to the server; the result is only
        /// logged. Does nothing for a null device.
        /// </summary>
        private void UpgradeDevice(WindowsDevice device)
        {
            if (device == null) { return; }

            var capabilities = new Capabilities();
            capabilities.ClientVersionNumber = 
                SystemHelper.Instance.GetClientMetaData().AppVersionCode;
            if (this.IsHybridMode)
            {
                LogManager.Instance.LogInfo("Upgrading the device with V2 capabilities...");
                // CCP is set only in hybrid mode; native sign-ins send the version code alone.
                capabilities.CCP = "2";
            }

            var upgradeRequest = new DeviceUpgradeRequest() { DeviceToken = device.DeviceToken, Capabilities = capabilities };

            // Fire-and-forget Put: no callback reaches the caller, so sign-in continues whatever
            // the outcome.
            EvmevoRepository<DeviceUpgradeRequest>.Instance.Put(upgradeRequest, (updated) =>
                {
                    LogManager.Instance.LogInfo("Successfully upgraded the device with V2 capabilities.");
                },
                (error) =>
                {
                    LogManager.Instance.LogError("Failed to upgrade the device with V2 capabilities: ", error.Code, " - ", error.Message);
                }, true);
        }

        /// <summary>
        /// Retrieves the contact from the supplied list of
        /// contact based on the supplied profile ID.
        /// </summary>
        /// <param name="profileID"></param>
        /// <param name="contacts"></param>
        /// <returns></returns>
        private bool TryGetContact(string profileID, IList<Contact> contacts, out Contact contact)
        {
            // Finds the first contact whose Profile.Id equals profileID (ordinal, case-sensitive);
            // contacts without a Profile are skipped. A blank id or null list returns false
            // without logging, while no match logs an error and returns false.
            bool tryGetContactSucceeded = false;
            contact = null;

            if (string.IsNullOrEmpty(profileID) || contacts == null)
            {
                return tryGetContactSucceeded;
            }

            // FirstOrDefault: with duplicate profile ids only the first contact is returned.
            contact = contacts.FirstOrDefault(c => (c.Profile != null && c.Profile.Id == profileID));

            if (contact == null)
            {
                LogManager.Instance.LogError(String.Format("Unable to retrieve the contact associated with Prodile ID: {0}", profileID));
            }
            else
            {
                tryGetContactSucceeded = true;
            }

            return tryGetContactSucceeded;
        }

        /// <summary>
        /// Release json action handles
        /// </summary>
        public void ReleaseHandles()
        {
            // Everything is removed through the current device, so this must run before the device
            // is cleared; with no device, the stored handles stay as they are.
            var device = _currentDevice;
            if (device == null)
            {
                return;
            }

            if (meetingCreateActionHandle != null)
            {
                device.RemoveCreateAction(meetingCreateActionHandle);
                meetingCreateActionHandle = null;
            }

            if (textMessageCreateActionHandle != null)
            {
                device.RemoveCreateAction(textMessageCreateActionHandle);
                textMessageCreateActionHandle = null;
            }

            if (textMessageUpdateActionHandle != null)
            {
                device.RemoveUpdateAction(textMessageUpdateActionHandle);
                textMessageUpdateActionHandle = null;
            }

            if (chatRoomMentionCreateActionHandle != null)
            {
                device.RemoveCreateAction(chatRoomMentionCreateActionHandle);
                chatRoomMentionCreateActionHandle = null;
            }

            if (profileUpdateActionHandle != null)
            {
                device.RemoveUpdateAction(profileUpdateActionHandle);
                profileUpdateActionHandle = null;
            }

            if (paywallUpdateActionHandle != null)
            {
                device.RemoveCreateAction(paywallUpdateActionHandle);
                paywallUpdateActionHandle = null;
            }

            if (presenceUpdateHandle != null)
            {
                _currentSession.RemoveCreateAction(presenceUpdateHandle);
                presenceUpdateHandle = null;
            }
        }

        /// <summary>
        /// Session object associated with the current user
        /// </summary>
        public Session Session
        {
            get { return _currentSession; }
            set { _currentSession = value; }
        }

        /// <summary>
        /// Session object associated with the current user
        /// </summary>
        public IdentitySession IdentitySession
        {
            get { return _currentIdentiySession; }
            set { _currentIdentiySession = value; }
        }

        /// <summary>
        /// ReachabilityConfig object associated with the current user
        /// </summary>
        public ReachabilityConfig ReachabilityConfig
        {
            get { return _reachabilityConfig; }
            set { _reachabilityConfig = value; }
        }


        /// <summary>
        /// Prefers the identity session's Profile; only without one does it fall back to the
        /// anonymous Principal, and returns null when neither exists.
        /// </summary>
        public Profile GetUser()
        {
            var session = _currentIdentiySession;
            if (session != null )
            {
                return session.Profile;
            }
            if( anonymousSession != null )
            {
                return anonymousSession.Principal;
            }
            return null;
        }

        public WindowsDevice GetDevice()
        {
            return _currentDevice;
        }

        #region features

        /// <summary>
        /// The function to check enabled features for the current user
        /// </summary>
        /// <returns>The list of enabled features</returns>
        public List<string> GetFeaturesForCurrentUser()
        {
            // Returns the profile's own Features list when available, so callers share it;
            // otherwise a new empty list.
            List<string> features = new List<string>();
            if(_currentSession != null && _currentSession.Profile != null && _currentSession.Profile.Features != null)
            {
                features = _currentSession.Profile.Features;
            }
            return features;
        }

        #endregion

        /// <summary>
        /// Gets video always in front setting for the current user
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        /// <returns>VideoAlwaysInFront setting</returns>
        public bool GetVideoAlwaysInFront()
        {
            return ConfigManager.AppSettings.VideoAlwaysInFront;
        }

        /// <summary>
        /// Saves video always in front setting for the current user
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        public void SaveVideoAlwaysInFront(bool videoAlwaysInFront)
        {
            ConfigManager.AppSettings.VideoAlwaysInFront = videoAlwaysInFront;
            // Every Save setter writes the whole config at once, so each Reset call costs one
            // config save.
            ConfigManager.Save();
        }

        /// <summary>
        /// Resets video always in front setting for the current user
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        public void ResetVideoAlwaysInFront()
        {
            // False is the reset value for video-always-in-front.
            SaveVideoAlwaysInFront(false);
        }

        /// <summary>
        /// Gets show coach mark setting
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        /// <returns>ShowCoachMarks setting</returns>
        public bool GetShowCoachMarks()
        {
            return ConfigManager.AppSettings.ShowCoachMarks;
        }

        /// <summary>
        /// Saves show coach mark setting
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        public void SaveShowCoachMarks(bool showCoachMarks)
        {
            ConfigManager.AppSettings.ShowCoachMarks = showCoachMarks;
            ConfigManager.Save();
        }

        /// <summary>
        /// Gets notify for all call events setting for the current user
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        /// <returns>NotifyForAllCallEvents setting</returns>
        public bool GetNotifyForAllCallEvents()
        {
            return ConfigManager.AppSettings.NotifyForAllCallEvents;
        }

        /// <summary>
        /// Saves notify for all call events setting for the current user
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        public void SaveNotifyForAllCallEvents(bool notifyForAllCallEvents)
        {
            ConfigManager.AppSettings.NotifyForAllCallEvents = notifyForAllCallEvents;
            ConfigManager.Save();
        }

        /// <summary>
        /// Resets notify for all call events setting for the current user
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        public void ResetNotifyForAllCallEvents()
        {
            // Resetting turns notifications for all call events back on.
            SaveNotifyForAllCallEvents(true);
        }

        /// <summary>
        /// Gets show preview for my video setting when viewing my video
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        /// <returns>ShowPreviewForMyVideo setting</returns>
        public bool GetShowPreviewForMyVideo()
        {
            return ConfigManager.AppSettings.ShowPreviewForMyVideo;
        }

        /// <summary>
        /// Saves show preview for my video setting when viewing my video
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        public void SaveShowPreviewForMyVideo(bool showPreviewForMyVideo)
        {
            ConfigManager.AppSettings.ShowPreviewForMyVideo = showPreviewForMyVideo;
            ConfigManager.Save();
        }

        /// <summary>
        /// Resets show preview for my video setting when viewing my video
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        public void ResetShowPreviewForMyVideo()
        {
            // Resetting shows the self-video preview again.
            SaveShowPreviewForMyVideo(true);
        }

        /// <summary>
        /// Gets skip plugin update check setting when initializing a call
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        /// <returns>SkipPluginUpdateCheck setting</returns>
        public bool GetSkipPluginUpdateCheck()
        {
            return ConfigManager.AppSettings.SkipPluginUpdateCheck;
        }

        /// <summary>
        /// Saves skip plugin update check when initializing a call
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        public void SaveSkipPluginUpdateCheck(bool skipPluginUpdateCheck)
        {
            ConfigManager.AppSettings.SkipPluginUpdateCheck = skipPluginUpdateCheck;
            ConfigManager.Save();
        }

        /// <summary>
        /// Resets skip plugin update check setting when initializing a call
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        public void ResetSkipPluginUpdateCheck()
        {
            // Resetting brings the plugin update check back.
            SaveSkipPluginUpdateCheck(false);
        }

        /// <summary>
        /// Gets default calendar application setting
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        /// <returns>DefaultCalendarApplication setting</returns>
        public string GetDefaultCalendarApplication()
        {
            return ConfigManager.AppSettings.DefaultCalendarApplication;
        }

        /// <summary>
        /// Saves default calendar application
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        public void SaveDefaultCalendarApplication(string defaultCalendarApplication)
        {
            ConfigManager.AppSettings.DefaultCalendarApplication = defaultCalendarApplication;
            ConfigManager.Save();
        }

        /// <summary>
        /// Gets call this device setting
        /// </summary>
        /// <returns>CallThisDevice setting</returns>
        public bool GetCallThisDevice()
        {
            // Read on every IsRingable call, so a change applies to the next pushed meeting.
            return ConfigManager.AppSettings.CallThisDevice;
        }

        /// <summary>
        /// Gets play audio when receiving incoming call using the ringtone
        /// </summary>
        /// <returns>PlayCallRingtone setting</returns>
        public bool GetPlayCallRingtone()
        {
            // Read when each incoming call event is built, not when the subscription is made.
            return ConfigManager.AppSettings.PlayCallRingtone;
        }

        /// <summary>
        /// Resets default calendar application
        /// We don't need to save this setting in the cloud at the moment
        /// </summary>
        public void ResetDefaultCalendarApplication()
        {
            // The reset value is the empty string, not null.
            SaveDefaultCalendarApplication(string.Empty);
        }

        #region contact

        public void SaveUserContacts(IList<Contact> contacts)
        {
            // Clears and refills under a lock on the list itself, so the reference other code
            // holds stays the same object.
            lock (_contacts)
            {
                _contacts.Clear();
                foreach (Contact c in contacts)
                {
                    _contacts.Add(c);
                }
            }
        }

        /// <summary>
        /// ToList builds a new list, so callers can change the result without touching the cache.
        /// </summary>
        public List<Contact> GetUserContacts()
        {
            //mimic the Win app contacts Count (minus the current user)
            return _contacts.Where(x => !x.Profile.IsCurrentUser).ToList();
        }

        #endregion

        /// <summary>
        /// Serves the cache when fetchFromServer is false and the cache holds contacts other than
        /// the current user. Otherwise loads from the server, hands the result to completed,
        /// optionally refreshes presence for every contact's profile id, and stores the list
        /// through Instance. On failure completed gets null plus the message, and a general error
        /// is shown.
        /// </summary>
        public void LoadUserContacts(Action<IList<Contact>, string> completed, bool updatePresence = true, bool fetchFromServer = false)
        {
            LogManager.Instance.LogInfo("Loading user contacts...");

            // The cache check goes through GetUserContacts, so a cache holding only the current
            // user still triggers a server load.
            if (!fetchFromServer)
            {
                var existing = GetUserContacts();
                if (existing != null && existing.Count > 0)
                {
                    LogManager.Instance.LogInfo("Contacts already loaded; skip server call.");
                    if (completed != null)
                    {
                        completed(existing, null);
                    }
                    return;
                }
            }

            // The two null arguments are passed to Load as given.
            EvmevoRepository<Contact>.Instance.Load(null, null, (contacts) =>
            {
                LogManager.Instance.LogInfo("Successfully loaded user contacts; count: ", contacts.Count());
                if (completed != null)
                {
                    completed(contacts, null);
                }

                if (updatePresence)
                {
                    // Presence is requested for every loaded contact, including the current user's
                    // entry.
                    var profileIds = contacts.Select(c => c.Profile.Id).ToList();
                    PresenceManager.Instance.UpdatePresences(profileIds);
                }

                // Goes through Instance, so an installed mock receives the contacts. It runs after
                // completed, so a completed handler that reads GetUserContacts still sees the
                // earlier cache.
                Instance.SaveUserContacts(contacts);
            }, (err) =>
            {
                LogManager.Instance.LogError(string.Format("Error loading contacts.... Error: {0} - {1}", err.Code, err.Message));
                if (completed != null)
                {
                    completed(null, err.Message);
                }
                err.ShowGeneralError(false);
            }, true);
        }

        #region chat row

        /// <summary>
        /// Same in-place refill as SaveUserContacts, locked on the room list.
        /// </summary>
        public void SaveChatRooms(IList<ChatRoom> rooms)
        {
            lock (_rooms)
            {
                _rooms.Clear();
                foreach (var r in rooms)
                {
                    _rooms.Add(r);
                }
            }
        }

        public List<ChatRoom> GetChatRooms()
        {
            // Returns the cached list itself, not a copy; changes by callers alter the cache.
            return _rooms;
        }

        #endregion

        /// <summary>
        /// Adds a contact by creating an Invite for the profile; succeeded receives true or false
        /// and may be null. A null profile returns without calling succeeded.
        /// </summary>
        public void AddContact(Profile profile, Action<bool> succeeded)
        {
            if (profile == null) { return; }

            LogManager.Instance.LogInfo(" Adding Profile ", profile.Id, " to user contacts...");

            var invite = new Invite() { Profile = profile };
            // The ok value of the create callback is not inspected; reaching it counts as success.
            invite.Create((ok) =>
            {
                LogManager.Instance.LogInfo("Successfully added Profile ", profile.Id, " to user contacts");
                if (succeeded != null) { succeeded(true); }
            }, (error) =>
            {
                LogManager.Instance.LogError(String.Format("Failed to add profile {0} to contacts; error: {1} - {2}", profile.Id, error.Code, error.Message));
                if (succeeded != null) { succeeded(false); }
            });
        }

        /// <summary>
        /// Deletes the contact on the server and reports through succeeded, which is called without
        /// a null check here, unlike in AddContact. The cached list is not changed. A null contact
        /// returns without a callback.
        /// </summary>
        public void DeleteContact(Contact contact, Action<bool> succeeded)
        {
            if (contact == null) { return; }

            LogManager.Instance.LogInfo("Deleting contact ", contact.Id);
            EvmevoRepository<Contact>.Instance.Delete(contact, () =>
            {
                LogManager.Instance.LogInfo(String.Format("Successfully removed Contact with ID {0}; profile ID: {1}", contact.Id, contact.Profile.Id));
                succeeded(true);
            }, (error) =>
            {
                LogManager.Instance.LogError(String.Format("Failed to delete Contact with ID {0}; profile ID: {1}; error: {2} - {3}", contact.Id, contact.Profile.Id, error.Code, error.Message));
                succeeded(false);
            }, true, true);

        }

        /// <summary>
        /// Looks the contact up by profile id in the cache when it has entries, otherwise loads the
        /// list from the server, searches that and stores it as the new cache. A blank id returns
        /// without calling succeeded; a lookup miss or load failure reports false.
        /// </summary>
        public void DeleteContact(string contactProfileID, Action<bool> succeeded)
        {
            if (string.IsNullOrEmpty(contactProfileID)) { return; }
            Contact contact = null;

            //first, search on our local contact list for the contact to delete
            if (_contacts.Count > 0)
            {
                // The search covers the raw cache, including the current user's contact.
                if (TryGetContact(contactProfileID, _contacts, out contact))
                {
                    DeleteContact(contact, succeeded);
                }
                else
                {
                    succeeded(false);
                }
            }
            else
            {
                //if not available, try to get the list of contacts from
                //service and search the list for contact to delete
                EvmevoRepository<Contact>.Instance.Load(null, null, (contacts) =>
                {
                    //search through the list of contact to find the contact to delete
                    if (TryGetContact(contactProfileID, contacts, out contact))
                    {
                        DeleteContact(contact, succeeded);
                    }
                    else
                    {
                        succeeded(false);
                    }

                    //update local contact list
                    SaveUserContacts(contacts);
                },
                (error) =>
                {
                    succeeded(false);
                }, true);
            }
        }

        /// <summary>
        /// Posts the filter both in the request body and as the q query parameter. completed gets
        /// the filter text back with the results, which lets a caller match results to the query
        /// that produced them. A blank filter or null completed does nothing; onError is optional.
        /// </summary>
        public void SearchThroughAllRegisteredContacts(string filterText, Action<string, IList<ContactSelectFilterResultForRegistered>> completed, Action<string> onError)
        {
            if (string.IsNullOrWhiteSpace(filterText) || completed == null) return;
            LogManager.Instance.LogInfo("Searching for contacts... Filter text size: ", filterText.Length);
            var request = new ContactSelectFilterResultForRegistered
            {
                QueryString = filterText,
            };

            // The query parameter and the body field carry the same unmodified text.
            var queryParams = new Dictionary<string, object>();
            queryParams.Add("q", filterText);

            // Only the length of the filter text is logged, not the text itself.
            EvmevoRepository<ContactSelectFilterResultForRegistered>.Instance.LoadByPost(request, queryParams, (result) =>
            {
                LogManager.Instance.LogInfo(string.Format("Successfully returned {0} contacts; filter text size: {1}", result.Count, filterText.Length));
                completed(filterText, result);
            }, (err) =>
            {
                if (onError != null)
                {
                    onError(err.Message);
                }
            }, true);
        }

        /// <summary>
        /// Wraps the callback-based Get in a TaskCompletionSource. An error completes the task with
        /// null rather than faulting it, so awaiting callers must check for null.
        /// </summary>
        private Task<ServiceConfig> RetrieveUpdatedServiceConfigAsync()
        {
            LogManager.Instance.LogInfo("UserManager::RetrieveUpdatedServiceConfigAsync:: Retrieving updated service config...");
            var taskSource = new TaskCompletionSource<ServiceConfig>();

            EvmevoRepository<ServiceConfigRequest>.Instance.Get(null, null, (serviceConfig) =>
            {
                LogManager.Instance.LogInfo("UserManager::RetrieveUpdatedServiceConfigAsync:: Successfully retrieved the updated service config.");
                // TrySetResult ignores a second completion, so a repeated callback cannot throw
                // here.
                taskSource.TrySetResult(serviceConfig.ServiceConfig);
            }, (error) =>
            {
                LogManager.Instance.LogError("UserManager::RetrieveUpdatedServiceConfigAsync:: Failed to retrieve the updated service config. Error code: ", error.Code, "Error message: ", error.Message);
                // Null stands for failure; the caller keeps its old config when it sees it.
                taskSource.TrySetResult(null);

            }, true);

            return taskSource.Task;
        }

        public bool DoesContactPassFilter(Contact contact, string filterText)
        {
            // Case-insensitive prefix match tried in order on first name, last name, display name,
            // email, email domain and full name, stopping at the first hit. A null contact or
            // profile, or a blank filter, gives false. Example: filter "ann" matches a FirstName
            // "Anna".
            bool doesContactPassFilter = false;
            var contactProfile = contact == null ? null : contact.Profile;
            if (contactProfile == null || string.IsNullOrWhiteSpace(filterText))
            {
                return doesContactPassFilter;
            }

            doesContactPassFilter = (contactProfile.FirstName != null && contactProfile.FirstName.StartsWith(filterText, StringComparison.OrdinalIgnoreCase));

            if (!doesContactPassFilter)
            {
                doesContactPassFilter = (contactProfile.LastName != null && contactProfile.LastName.StartsWith(filterText, StringComparison.OrdinalIgnoreCase));
            }

            if (!doesContactPassFilter)
            {
                doesContactPassFilter = (contactProfile.DisplayName != null && contactProfile.DisplayName.StartsWith(filterText, StringComparison.OrdinalIgnoreCase));
            }

            if (!doesContactPassFilter)
            {
                doesContactPassFilter = (contactProfile.Email != null && contactProfile.Email.StartsWith(filterText, StringComparison.OrdinalIgnoreCase));
            }

            if (!doesContactPassFilter)
            {
                // The domain is checked only when Email is also present.
                doesContactPassFilter = (contactProfile.Email != null && contactProfile.EmailDomain != null && contactProfile.EmailDomain.StartsWith(filterText, StringComparison.OrdinalIgnoreCase));
            }

            if (!doesContactPassFilter)
            {
                doesContactPassFilter = (contactProfile.FullName != null && contactProfile.FullName.StartsWith(filterText, StringComparison.OrdinalIgnoreCase));
            }

            return doesContactPassFilter;
        }

        public bool IsHybridModeSet
        {
            get
            {
                // False until Init has processed the hybrid flag; stays true after that, since no
                // code here resets the field.
                return this._isDesktopExpressEnabled != null;
            }
        }

        public bool IsHybridMode
        {
            get
            {
                // True only with no anonymous session and the flag explicitly true; a null flag
                // counts as false.
                return anonymousSession == null && (this._isDesktopExpressEnabled == true);
            }
        }

        public bool IsAnonymous
        {
            get
            {
                // Follows anonymousSession alone; AnonymousLogout and ResetAnonymousSession make
                // it false.
                return anonymousSession != null;
            }
        }

        public bool ConferenceAttendeeRemovalFeatureEnabled
        {
            get
            {
                return this._conferenceAttendeeRemovalFeatureEnabled;
            }
        }
    }   
}
