using System;
using CalnoVel.Models;
using RenveDex.Helpers;
using Credentials = RenveDex.Managers.Credentials;

namespace CalnoVel.Managers
{
    /// <summary>
    /// Keeps the add-in's session token and session in protected storage, with the token cached in
    /// memory.
    /// </summary>
    public class CredentialsManager
    {
        private Credentials _credentials;

        private static CredentialsManager _instance;

        public static CredentialsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CredentialsManager();
                }
                return _instance;
            }
        }

        public bool SaveCredentials(Credentials credentials)
        {
            _credentials?.Dispose();
            // The caller disposes the instance passed in right after this call, so the token is copied.
            _credentials = new Credentials(credentials.Token);
            ProtectedStorageHelper.AuthToken = credentials.Token;
            LogManager.Instance.LogInfo("Successfully saved token", false);
            return true;
        }

        /// <summary>
        /// The caller owns and disposes the returned credentials.
        /// </summary>
        public Credentials GetCredentials()
        {
            if (_credentials == null || !_credentials.AreValid)
            {
                _credentials = new Credentials(ProtectedStorageHelper.AuthToken);
            }
            return new Credentials(_credentials.Token);
        }

        /// <summary>
        /// Forgets the saved password and session and the token.
        /// </summary>
        public void ClearPassword()
        {
            Properties.Settings.Default.Password = string.Empty;
            ProtectedStorageHelper.Session = string.Empty;
            ProtectedStorageHelper.AuthToken = null;
            _credentials?.Dispose();
            _credentials = null;
        }

        public void SaveSession(IdentitySession session)
        {
            if (session != null)
            {
                ProtectedStorageHelper.Session = session.SessionJson;
            }
        }

        /// <summary>
        /// False when no session is stored or the stored text is no session.
        /// </summary>
        public bool TryGetSession(out IdentitySession session)
        {
            session = null;
            var sessionJson = ProtectedStorageHelper.Session;
            if (!string.IsNullOrWhiteSpace(sessionJson))
            {
                session = IdentitySession.GetSession(sessionJson);
            }
            return session != null;
        }
    }
}
