/*
 * Turns an auth token into a signed-in state and takes it back out. CreateIdentitySession creates
 * a new IdentitySession through the repository, and CreateIdentitySessionFromConfig rebuilds one
 * from saved credentials. Both hand off to Init, which configures endpoints, puts the token on
 * RestRequestManager, then fetches the profile's vanity name and schedule-meeting info in sequence
 * before calling ok. The current session and device live in the shared instance and are read
 * through IdentitySession, GetUser and GetDevice, while Logout deletes the remote session and
 * clears the local one whether or not that delete succeeds.
 */
using RenveDex.Helpers;
using CalnoVel.Models;
using CalnoVel.Models.Repositories;
using System;
using System.Collections.Generic;
using System.Windows;
using ScheduleMeetingInfoPath = RenveDex.Models.ScheduleMeetingInfoPath;

namespace CalnoVel.Managers
{
    public class UserManager : IUserManager
    {
        private const string RequestComments = "[SUBMITTED SILENTLY IN RESPONSE TO MISSION CONTROL REQUEST]";

        /// <summary>
        /// Shared instance; SetMock swaps it and ResetMock lets the next read create a new one.
        /// </summary>
        private static IUserManager _instance;
        private IdentitySession _currentIdentiySession;        // Used as the global identity session
        /// <summary>
        /// Set from the session's device in Init or CreateIdentitySessionFromConfig; Logout does
        /// not reset it.
        /// </summary>
        private WindowsDevice _currentDevice = null;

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

        public static void SetMock(IUserManager mock)
        {
            _instance = mock;
        }

        public static void ResetMock()
        {
            _instance = null;
        }

        /// <summary>
        /// Creates identity sessions with a given auth token. 
        /// This method is called when a login process is completed. Or when an app has valid id token cached. 
        /// </summary>
        public void CreateIdentitySession(String token, Action<IdentitySession> ok, Action<String> error)
        {
            LogManager.Instance.LogInfo("Trying to create identity session.", false);
            // The session sent to the repository carries a new WindowsDevice and the token; the
            // reply is then checked for Id and SessionToken.
            var s = new IdentitySession();
            var u = SystemHelper.Instance;

            s.Device = new WindowsDevice();
            s.Token = token;

            EvmevoRepository<IdentitySession>.Instance.Create(s, (IdentitySession session) =>
            {
                // A reply that is null or lacks its Id or SessionToken is dropped without calling
                // ok or error, so the caller gets no callback in that case.
                if (session != null && session.Id != null && session.SessionToken != null)
                {
                    //Save the credentials here                   
                    CredentialsManager.Instance.SaveSession(session);

                    // Or initialise application with an existing session. 
                    Init(ok, error, session);
                }
            }, (IEvmevoRepositoryError err) =>
            {
                // Failures reach the caller as formatted text and are also recorded as a
                // LoginError metric.
                string msg = String.Format("Error creating identity session, code = {0}, msg = {1}", err.Response, err.Message);
                if (error != null)
                    error(msg);
                var reason = new KeyValuePair<string, string>("reason", msg);
                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.LoginError, new List<KeyValuePair<string, string>>() { reason });
            }, false);
        }

        private void Init(Action<IdentitySession> ok, Action<String> error, IdentitySession session)
        {
            {   //Normal log-in
                // EndpointManager must be initialised first, because SetAuthToken attaches the
                // token cookie only to endpoints it can resolve.
                EndpointManager.Instance.Init(session);
                LogManager.Instance.LogInfo("EndpointManager is initialized.", false);

                IRestRequestManager restMgr = RestRequestManager.Instance;
                restMgr.SetAuthToken(session.SessionToken);
                LogManager.Instance.LogInfo("Set token to RestRequestManager.", false);

                // Once the cookie and the saved credentials hold the token, the in-memory session
                // copy is blanked before settings are saved.
                session.SessionToken = String.Empty;
                Properties.Settings.Default.Save();

                if (null != session.Device)
                {
                    _currentDevice = session.Device;
                    _currentDevice.Profile = session.Profile;
                }

                var currentProfile = session.Profile;
                // With no profile, Init stops here: neither callback runs and, on the
                // CreateIdentitySession path, the session is never stored.
                if (currentProfile != null)
                {
                    currentProfile.Self = true;
                    var vanity = new VanityName() { ProfileId = currentProfile.Id };

                    LogManager.Instance.LogInfo("Try to get vanity.", false);
                    // The vanity name and then the schedule-meeting info are fetched one after the
                    // other; only when both succeed is the session stored, ok called and
                    // LoginSuccess recorded.
                    EvmevoRepository<VanityName>.Instance.Get(vanity, null, (VanityName v) =>
                    {
                        currentProfile.VanityName = v;
                        //To show add-in icon (For a user has Pro right.)
                        LogManager.Instance.LogInfo("Try to get schedule meeting info.", false);
                        EvmevoRepository<ScheduleMeetingInfo>.Instance.Get(new ScheduleMeetingInfo() { Profile = currentProfile, Path = ScheduleMeetingInfoPath.personal_pin_info }, null, (ScheduleMeetingInfo smi) =>
                        {
                            currentProfile.ScheduleMeetingInfo = smi;
                            session.Profile = currentProfile;

                            this._currentIdentiySession = session;

                            LogManager.Instance.LogInfo("Successfully get schedule meeting info.", false);

                            if (ok != null)
                            {
                                ok(session);
                            }
                            MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.LoginSuccess);
                        }, (IEvmevoRepositoryError err) =>
                        {
                            LogManager.Instance.LogInfo("Failed get schedule meeting info, err = ", err.Message, false);
                            // A paywall error gets the upgrade message; any other failure reports
                            // err.Response.
                            if (err.IsPaywallDisabledError(false))
                            {
                                if (error != null)
                                    error("Example Meetings Pro is required to use this feature. Contact sales to upgrade or start a free trial.");
                            }
                            else
                            {
                                if (error != null)
                                    error("Error getting ScheduleMeetingInfo..." + err.Response);
                            }
                        }, true);

                    }, (IEvmevoRepositoryError err) =>
                    {
                        LogManager.Instance.LogInfo("Failed get vanity name, err = ", err.Message, false);
                        if (error != null)
                            error("Error getting vanity name..." + err.Response);
                    }, true);
                }
            }
        }

        public void CreateIdentitySessionFromConfig(Action<IdentitySession> ok, Action<String> err)
        {
            LogManager.Instance.LogInfo("Trying to create identity session from saved config.", false);
            // The token string is copied into the session before the using block disposes the
            // credentials.
            using (var credentials = CredentialsManager.Instance.GetCredentials())
            {
                if (credentials == null || !credentials.AreValid)
                {
                    if (err != null)
                        err("Credential is invalid");
                    return;
                }

                IdentitySession session;
                if (CredentialsManager.Instance.TryGetSession(out session))
                {
                    session.SessionToken = credentials.Token;
                    // On this path the session and device are stored before Init runs, so they
                    // stay set even if the later profile lookups fail.
                    this._currentIdentiySession = session;
                    this._currentDevice = session.Device;
                    if (null != _currentDevice)
                        _currentDevice.Profile = session.Profile;

                    Init(ok, err, session);
                }
                else
                {
                    if (err != null)
                        err("Failed to get session from saved config");
                }
            }
        }

        public void Logout(Action ok, Action<String> error)
        {
            // The saved password is cleared first, whether or not a session exists and whether or
            // not the remote delete succeeds.
            CredentialsManager.Instance.ClearPassword();    // Remove any saved password
            var session = _currentIdentiySession;
            if (session != null)
            {
                EvmevoRepository<IdentitySession>.Instance.Delete(session,
                    () =>
                    {
                        ClearSessionAndCleanup();
                        ok();
                        MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.LogoutSuccess);
                    },
                    (IEvmevoRepositoryError err) =>
                    {
                        // The local session is cleared even when the remote delete fails, so the
                        // user ends up logged out locally either way.
                        ClearSessionAndCleanup();
                        if (err != null)
                        {
                            err.ShowGeneralError(true);
                        }
                        string msg = string.Format(
                            "Http delete session failed: code={0}, msg={1}",
                            err.Code, err.Message);

                        LogManager.Instance.LogError(msg);
                        var reason = new KeyValuePair<string, string>("reason", msg);
                        MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.LogoutError, new List<KeyValuePair<string, string>>() { reason });
                        error(msg);
                    },
                    true, false, false);
            }
            else
            {
                // With no current session only local state is cleared, and neither ok nor error is
                // called.
                ClearSessionAndCleanup();
            }
        }

        private void ClearSessionAndCleanup()
        {
            _currentIdentiySession = null;
        }

        /// <summary>
        /// Identity Session object.
        /// </summary>
        public IdentitySession IdentitySession
        {
            get { return _currentIdentiySession; }
            // Setting this replaces the session directly without running Init.
            set { _currentIdentiySession = value; }
        }

        /// <summary>
        /// The user's profile.
        /// </summary>
        /// <returns></returns>
        public Profile GetUser()
        {
            var sess = _currentIdentiySession;
            // Null when no session is held.
            return sess != null ? sess.Profile : null;
        }

        /// <summary>
        /// The user's device.
        /// </summary>
        /// <returns></returns>
        public WindowsDevice GetDevice()
        {
            return _currentDevice;
        }
    }
}
