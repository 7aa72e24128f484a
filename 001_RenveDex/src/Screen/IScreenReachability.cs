/*
 * Answers whether the given URL can be reached, as a true or false result.
 */
namespace RenveDex.Screen
{
    public interface IScreenReachability
    {
        bool ReachabilityForUrl(string url);
    }
}
