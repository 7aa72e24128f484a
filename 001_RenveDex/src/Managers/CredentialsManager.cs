/*
 * Holds the session token in memory as a read-only SecureString inside a disposable Credentials
 * object. A lazily created CredentialsManager singleton moves tokens between that object,
 * protected storage and the application settings. SaveCredentials copies the caller's token, so
 * the caller may dispose its own object afterwards. GetCredentials rebuilds the in-memory copy
 * from protected storage whenever it is missing or empty. Sessions are kept as JSON in protected
 * storage and parsed back on demand, and tests replace the singleton through SetMock and clear it
 * with ResetMock.
 */
using System;
using System.Configuration;
using System.Net;
using System.Security;
using RenveDex.Helpers;
using RenveDex.Models;

namespace RenveDex.Managers
{
    public class Credentials : IDisposable
    {
        private bool _disposed;
        private readonly SecureString _token = new SecureString();

        public Credentials(string token)
        {
            // A null or blank token leaves the secure string empty, so AreValid reports false.
            if (!string.IsNullOrWhiteSpace(token))
            {
                foreach (char c in token)
                {
                    _token.AppendChar(c);
                }
            }
            // After this the token can't be appended to.
            _token.MakeReadOnly();
        }

        public string Token
        {
            get
            {
                // Each read copies the secure contents back into an ordinary string.
                return _disposed ? string.Empty : new NetworkCredential(string.Empty, _token).Password;
            }
        }

        public bool AreValid
        {
            get
            {
                // False both after disposal and for an empty token.
                return !_disposed && _token.Length > 0;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Calls after the first do nothing.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _token.Dispose();
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    public class CredentialsManager : ICredentialsManager
    {
        private Credentials _credentials;

        private static ICredentialsManager _instance;

        public static ICredentialsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Created on first access; after ResetMock the next access builds a fresh
                    // manager with no in-memory token.
                    _instance = new CredentialsManager();
                }
                return _instance;
            }
        }

        public static void SetMock(ICredentialsManager mock)
        {
            _instance = mock;
        }

        public static void ResetMock()
        {
            _instance = null;
        }

        #region ICredentialsManager

        public bool SaveCredentials(Credentials credentials)
        {
            // The previous in-memory copy is disposed before it is replaced.
            _credentials?.Dispose();

            _credentials = new Credentials(credentials.Token);

            ProtectedStorageHelper.AuthToken = credentials.Token;

            LogManager.Instance.LogInfo("Successfully saved token", false);

            // Always true; no path here reports failure.
            return true;
        }

        public void ClearPassword()
        {
            // The Save inside ResetCredentials persists these cleared values together with the
            // cleared token.
            ConfigManager.AppSettings.Password = string.Empty;
            ConfigManager.AppSettings.Session = string.Empty;
            ResetCredentials();
        }

        public string GetCredentials()
        {
            // An empty token also counts as invalid, so while storage holds no token each call
            // reads protected storage again.
            if (_credentials == null || !_credentials.AreValid)
            {
                _credentials = new Credentials(ProtectedStorageHelper.AuthToken);
            }

            return _credentials.Token;
        }

        public void ResetCredentials()
        {
            try
            {
                // Settings and storage are cleared and saved before the in-memory copy is dropped.
                ConfigManager.AppSettings.AuthToken = string.Empty;
                ProtectedStorageHelper.AuthToken = null;

                ConfigManager.Save();

                if (_credentials != null)
                {
                    _credentials.Dispose();
                    _credentials = null;
                }
            }
            catch (ConfigurationErrorsException e)
            {
                // Only configuration errors are caught here; ConfigManager.Save already logs its
                // own exceptions.
                LogManager.Instance.LogError("ResetCredentials failed=" + e.Message);
            }
        }

        public void SaveSession(IdentitySession session)
        {
            // A null session leaves the stored session unchanged.
            if (session != null)
            {
                ProtectedStorageHelper.Session = session.SessionJson;
            }
        }

        public void ClearSession()
        {
            ProtectedStorageHelper.Session = string.Empty;
        }

        public bool TryGetSession(out IdentitySession session)
        {
            session = null;

            var sessionJson = ProtectedStorageHelper.Session;

            if (!string.IsNullOrWhiteSpace(sessionJson))
            {
                session = IdentitySession.GetSession(sessionJson);
            }

            // True only when stored JSON was present and GetSession returned a session.
            return session != null;
        }

        #endregion
    }
}
