/*
 * Maps Endpoint values to URIs: Init takes a ServiceConfig, GetUri looks one up, and
 * UpdateEndpoint replaces one from a string.
 */
using System;

using RenveDex.Controls;
using RenveDex.Helpers;
using RenveDex.Meetings;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.ViewModels;
using RenveDex.Properties;

namespace RenveDex.Managers
{
    public interface IEndpointManager
    {
        Uri GetUri(Endpoint serviceEndpoint);
        void Init(ServiceConfig serviceConfig);
        void UpdateEndpoint(Endpoint endpoint, String endpointUriString);
    }
}
