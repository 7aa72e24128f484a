/*
 * Declares the proxy scheme enum and the proxy settings struct. A default proxy_param_t has null
 * strings, port 0 and scheme PROXY_SCHEME_DIRECT, since that member is 0.
 */
namespace RenveDex.Managers
{
    public enum proxy_scheme_t
    {
        PROXY_SCHEME_DIRECT = 0,
        PROXY_SCHEME_WPAD = 1,
        PROXY_SCHEME_PAC = 2,
        PROXY_SCHEME_HTTP = 3,
        PROXY_SCHEME_SOCKS = 4
    }

    public struct proxy_param_t
    {
        public string server;
        public ushort port;
        public proxy_scheme_t scheme;
        public string username;
        public string password;
    }
}
