/*
 * Identifies the service endpoints that IEndpointManager resolves or overrides, with DEFAULT as
 * the zero value.
 */
using RenveDex.Controls;
using RenveDex.Helpers;
using RenveDex.Meetings;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Properties;
using RenveDex.ViewModels;

namespace RenveDex.Managers
{
    public enum Endpoint
    {
        DEFAULT,
        ID,
        CCP,
        CHAT,
        JUG,
        REACHABILITY,
        CONTACT,
        PRESENCE,
        PROFILE,
        JUG_DEFAULT,
        FEATURE,
        TURN,
    }
}
