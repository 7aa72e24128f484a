/*
 * Lazily creates one shared resolver from the push service record of the current session and hands
 * it out through TryGetResolver. Creation uses double-checked locking over a static volatile
 * field, and failures are not cached, so each later call retries until a resolver initializes.
 * Dispose releases the resolver and clears the field, after which the next TryGetResolver builds a
 * new one.
 */
using RenveDex.Models;
using System;

using RenveDex.Resolver;

namespace RenveDex.Managers
{
    /// <summary>
    /// Helper class that helps to return a Resolver instance, the instance has
    /// to be initialized only once
    /// </summary>
    public sealed class ResolverManager : IDisposable
    {
        private static ResolverManager _instance = new ResolverManager();

        private static volatile RenveDex.Resolver.Resolver _resolver;
        private static readonly object _syncLock = new object();

        /// <summary>
        /// Singleton object accessor
        /// </summary>
        public static ResolverManager Instance
        {
            get
            {
                return _instance;
            }
        }

        private ResolverManager()
        {
        }

        /// <summary>
        /// Try to get the Resolver object
        /// </summary>
        /// <param name="resolver">Resolver object</param>
        /// <returns>true if the Resolver object available, false otherwise</returns>
        public bool TryGetResolver(out RenveDex.Resolver.Resolver resolver)
        {
            // Callers see null whenever the method returns false.
            resolver = null;

            if (_resolver == null)
            {
                lock (_syncLock)
                {
                    if (_resolver == null)
                    {
                        LogManager.Instance.LogInfo("ResolverManager:: Setting the endpoint resolver...");
                        string resolverPushServiceRecord = string.Empty;

                        // The signed-in identity session is preferred; the anonymous session's
                        // inner Session is the fallback when no identity session exists.
                        var identitySession = UserManager.Instance.IdentitySession;
                        if (identitySession == null)
                        {
                            var anonymousSession = UserManager.Instance.GetAnonymousSession();
                            if (anonymousSession != null)
                            {
                                identitySession = anonymousSession.Session;
                            }
                        }

                        if (identitySession != null && identitySession.ServiceConfig != null &&
                            identitySession.ServiceConfig.PushConfig != null)
                        {
                            resolverPushServiceRecord = identitySession.ServiceConfig.PushConfig.PushServiceRecord;
                        }

                        // A missing or blank record sends a failure metric and returns; leaving
                        // the lock releases it and the field stays null, so the next call tries
                        // again.
                        if (string.IsNullOrWhiteSpace(resolverPushServiceRecord))
                        {
                            LogManager.Instance.LogWarning("ResolverManager:: pushServiceRecord is null, use WebsocketUrl instead");
                            MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.PushEndPointResolverInitFailure);
                            return false;
                        }

                        var newResolver = new RenveDex.Resolver.Resolver();
                        newResolver.Init(resolverPushServiceRecord);
                        // A resolver that fails to initialize is dropped and never stored.
                        if (!newResolver.Inited)
                        {
                            MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.PushEndPointResolverInitFailure);
                            return false;
                        }
                        // Only a fully initialized resolver is published, so the unlocked null
                        // check above never hands out one whose Init has not finished.
                        _resolver = newResolver;
                    }
                }
            }

            resolver = _resolver;

            return true;
        }

        public void Dispose()
        {
            LogManager.Instance.LogInfo("ResolverManager: disposing");
            // Disposal takes the same lock as creation, so it cannot run while a resolver is being
            // built and published.
            lock (_syncLock)
            {
                LogManager.Instance.LogInfo("ResolverManager: acquired lock");
                if  (_resolver != null)
                {
                    _resolver.Dispose();
                    _resolver = null;
                }
            }
        }
    }
}
