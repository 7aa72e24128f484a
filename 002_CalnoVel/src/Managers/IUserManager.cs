using System;
using CalnoVel.Models;

namespace CalnoVel.Managers
{
    /// <summary>
    /// The signed-in identity session and device, as the add-in uses them.
    /// </summary>
    public interface IUserManager
    {
        IdentitySession IdentitySession { get; set; }

        void CreateIdentitySession(String token, Action<IdentitySession> ok, Action<String> error);

        void CreateIdentitySessionFromConfig(Action<IdentitySession> ok, Action<String> err);

        void Logout(Action ok, Action<String> error);

        Profile GetUser();

        WindowsDevice GetDevice();
    }
}
