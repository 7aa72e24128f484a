/*
 * Keeps a process-wide map from Endpoint values to base URIs for services. The private constructor
 * seeds the DEFAULT and ID entries from the sign-in URL setting. Init later adds the CCP and
 * PROFILE entries from a signed-in session's service configuration, and GetUri reads whichever
 * entries exist. URI failures are reported as ErrorEvent messages through the event manager
 * instead of being thrown.
 */
using RenveDex.Managers;
using RenveDex.Events;
using CalnoVel.Models;
using CalnoVel.Properties;
using System;
using System.Collections.Generic;

namespace CalnoVel.Managers
{
    public sealed class EndpointManager : IEndpointManager
    {
        /// <summary>
        /// Holds only URIs that were built successfully, so a key stays missing until its URI has
        /// parsed.
        /// </summary>
        private readonly Dictionary<Endpoint, Uri> _dictResourceHost = new Dictionary<Endpoint, Uri>();

        private EndpointManager()
        {
            try
            {
                // Both entries come from one setting, so they either both parse or both fail, and
                // a null or malformed setting leaves the map empty.
                _dictResourceHost[Endpoint.DEFAULT] = new Uri(Properties.Settings.Default.IdentitySignInUrl);
                _dictResourceHost[Endpoint.ID] = new Uri(Properties.Settings.Default.IdentitySignInUrl);
            }
            catch (ArgumentNullException)
            {
                var eventManager = EventManager.Instance;
                eventManager.Send(new ErrorEvent { Message = "NullException thrown from EndpointManager" });
            }
            catch (UriFormatException e)
            {
                var eventManager = EventManager.Instance;
                eventManager.Send(new ErrorEvent { Message = e.Message + " thrown from EndpointManager" });
            }
        }

        public void Init(IdentitySession session)
        {
            // A null session, or any null configuration level below it, returns without an error
            // event and leaves earlier entries usable.
            if (session == null)
            {
                return;
            }
            ServiceConfig serviceConfig = session.ServiceConfig;
            InitEndpoint(serviceConfig);
        }

        private void InitEndpoint(ServiceConfig serviceConfig)
        {
            if (serviceConfig == null)
            {
                return;
            }
            ConferenceConfig conferenceConfig = serviceConfig.ConferenceConfig;
            if (conferenceConfig == null)
            {
                return;
            }
            ProfileConfig profileConfig = serviceConfig.ProfileConfig;
            if (profileConfig == null)
            {
                return;
            }
            try
            {
                // CCP is written before PROFILE. If the profile URL is bad, CCP already holds the
                // new URI while PROFILE keeps any earlier value.
                _dictResourceHost[Endpoint.CCP] = new Uri(conferenceConfig.RestUrl);
                _dictResourceHost[Endpoint.PROFILE] = new Uri(profileConfig.RestUrl);
            }
            catch (ArgumentNullException)
            {
                var eventManager = EventManager.Instance;
                eventManager.Send(new ErrorEvent { Message = "NullException thrown from EndpointManager:InitEndpoint" });
            }
            catch (UriFormatException e)
            {
                var eventManager = EventManager.Instance;
                eventManager.Send(new ErrorEvent { Message = e.Message + " thrown from EndpointManager:InitEndpoint" });
            }
        }

        /// <summary>
        /// Created during type initialization, so the constructor's seeding and any ErrorEvent
        /// happen on first use of the class.
        /// </summary>
        private static IEndpointManager _instance = new EndpointManager();
        public static IEndpointManager Instance { get { return _instance; } }
        public Uri GetUri(Endpoint serviceEndpoint)
        {
            Uri uri;
            // Returns null for an endpoint that was never set, for example CCP before Init has run
            // with a full configuration.
            return _dictResourceHost.TryGetValue(serviceEndpoint, out uri) ? uri : null;
        }

        public void SetAuthToken(string token)
        {
            using (var credentials = new Credentials(token))
            {
                CredentialsManager.Instance.SaveCredentials(credentials);
            }
        }
    }
}
