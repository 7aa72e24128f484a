/*
 * Saves and clears credentials and identity sessions. TryGetSession signals through its bool
 * result whether a session was found.
 */
using System;
using RenveDex.Models;
using System.Security;

namespace RenveDex.Managers
{
    public interface ICredentialsManager
    {
        bool SaveCredentials(Credentials credentials);
        void ClearPassword();
        void ClearSession();
        String GetCredentials();
        void ResetCredentials();
        void SaveSession(IdentitySession session);
        bool TryGetSession(out IdentitySession session);
    }
}
