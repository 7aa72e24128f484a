using System;
using CalnoVel.Models;
using Endpoint = RenveDex.Managers.Endpoint;

namespace CalnoVel.Managers
{
    /// <summary>
    /// Base addresses of the services, taken from the settings and from the session's service config.
    /// </summary>
    public interface IEndpointManager
    {
        void Init(IdentitySession session);

        Uri GetUri(Endpoint serviceEndpoint);

        void SetAuthToken(string token);
    }
}
