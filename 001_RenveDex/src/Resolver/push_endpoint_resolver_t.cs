/*
 * Function table of a native resolver; each delegate field marshals as a function pointer, in
 * declared order.
 */
namespace RenveDex.Resolver
{
    public struct push_endpoint_resolver_t
    {
        public ResolverGetEndpoint GetEndpoint;
        public ResolverGetEndpointSync GetEndpointSync;
        public ResolverDestory Destroy;
    }
}
