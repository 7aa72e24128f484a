/*
 * Declares one method that returns a JuggernautResult for a host string.
 */
namespace RenveDex.Managers.Reachability
{
    public interface IJuggernautReachability
    {
        JuggernautResult ReachabilityForUrl(string host);
    }
}
