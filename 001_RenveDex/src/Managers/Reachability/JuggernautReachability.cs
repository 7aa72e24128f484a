/*
 * Tests whether a push host accepts a socket connection within ten seconds. ReachabilityForUrl
 * wraps the private test and turns any exception into a failed result labelled with the URL's
 * scheme and authority. Reachable starts the connection on a worker thread and waits on a local
 * monitor that every connection event pulses. It then hands closing the client to another thread
 * it never joins.
 */
using System;
using System.Collections.Specialized;
using System.Web;

using SocketIOClient;

using RenveDex.Helpers;

namespace RenveDex.Managers.Reachability
{
    public class JuggernautReachability : IJuggernautReachability
    {
        /// <summary>
        /// Query parameter read from the tested URL and sent again as the header below.
        /// </summary>
        private const string REACHABILITY_TOKEN_PARAM = "reachability_token";
        private const string REACHABILITY_TOKEN_HEADER = "X-Reachability-Token";
        private const int CONNECTION_TEST_TIMEOUT = 10000; // in milliseconds
        private static JuggernautReachability _instance = null;
        /// <summary>
        /// Shared instance, created on first access.
        /// </summary>
        public static JuggernautReachability Instance
        {
            get
            {
                if (null == _instance)
                {
                    _instance = new JuggernautReachability();
                }
                return _instance;
            }
        }

        private JuggernautReachability() { }

        /// <summary>
        /// Exceptions, such as new Uri failing on an unparsable URL, are caught here and reported
        /// as an unreachable result.
        /// </summary>
        public JuggernautResult ReachabilityForUrl(string url)
        {
            bool reached;
            try
            {
                reached = Instance.Reachable(url);
            }
            catch (Exception exc)
            {
                reached = false;
                LogManager.Instance.LogInfo("Reachability: Exception testing Juggernaut Reachability.\n" + exc.ToString());
            }
            return new JuggernautResult(serviceName(url), reached);
        }

        private bool Reachable(string url)
        {
            NameValueCollection valueCollection = new NameValueCollection();

            Uri uri = new Uri(url);
            // Get returns null when the parameter is absent; the header is then added with a null
            // value.
            string reachabilityToken = HttpUtility.ParseQueryString(uri.Query).Get(REACHABILITY_TOKEN_PARAM);

            valueCollection.Add(REACHABILITY_TOKEN_HEADER, reachabilityToken);
            // Scheme, authority and path with the query dropped, so the token travels only as a
            // header.
            string path = uri.GetLeftPart(UriPartial.Path);

            object syncAccess = new object();
            bool reachable = false;

            SocketIOClient.Client client = new SocketIOClient.Client(path, valueCollection);

            // With a device, the client only gets the user agent. Without one, an anonymous
            // session, if present, also supplies the push URI and session id. With neither, no
            // user agent is set.
            if (UserManager.Instance.GetDevice() != null)
            {
                client.UserAgent = RenveDex.Helpers.SystemHelper.Instance.UserAgent;
            }
            else
            {
                var session = UserManager.Instance.GetAnonymousSession();
                if (session != null)
                {
                    client.JuggernautUri = session.JuggernautUri;
                    client.JuggernautUuid = session.JuggernautSessionUuid;
                    client.UserAgent = RenveDex.Helpers.SystemHelper.Instance.UserAgent;
                }
            }

            client.ClientWebProxy = (System.Net.WebProxy)ProxyHelper.GetWebProxy(uri);
            // Only connect marks success; every other event just wakes the waiting thread, so a
            // failure ends the wait before the timeout.
            client.On("connect", fn =>
            {
                lock (syncAccess)
                {
                    reachable = true;
                    System.Threading.Monitor.Pulse(syncAccess);
                }
            });
            client.SocketConnectionClosed += (evt, args) =>
            {
                lock (syncAccess)
                {
                    System.Threading.Monitor.Pulse(syncAccess);
                }
            };

            client.Error += (evt, args) =>
            {
                lock (syncAccess)
                {
                    System.Threading.Monitor.Pulse(syncAccess);
                }
            };
            client.On("disconnect", fn =>
            {
                lock (syncAccess)
                {                    
                    System.Threading.Monitor.Pulse(syncAccess);
                }
            });
            client.On("error", data =>
            {
                lock (syncAccess)
                {
                    System.Threading.Monitor.Pulse(syncAccess);
                }
            });

            // Connects to the Juggernaut Url in a separate thread. Otherwise, the Juggernaut connect blocks on Incapsula. 
            System.Threading.Thread connectThread = new System.Threading.Thread(
                delegate()
                {
                    try
                    {
                        client.Connect();
                    }
                    catch (Exception e)
                    {
                        lock (syncAccess)
                        {
                            LogManager.Instance.LogError("Exception thrown in JuggernautReachability SocketIOClient.Connect:" + e);
                            System.Threading.Monitor.Pulse(syncAccess);
                        }
                    }
                });
            connectThread.Start();

            // Waits up to CONNECTION_TEST_TIMEOUT ms. A pulse is not remembered: if connect fires
            // before this lock is taken, the wait runs to the timeout, but reachable is already
            // true, so the result is still success.
            lock (syncAccess)
            {
                System.Threading.Monitor.Wait(syncAccess, CONNECTION_TEST_TIMEOUT);
            }

            // Don't use join or syncAccess here becuause we don't care what happens.
            System.Threading.Thread closeThread = new System.Threading.Thread(
                delegate()
                {
                    try
                    {
                        client.Close();
                    }
                    catch (Exception e)
                    {
                        LogManager.Instance.LogError("Exception thrown in JuggernautReachability SocketIOClient.Close:" + e);
                    }
                }
            );
            // The result is returned without waiting for Close to finish.
            closeThread.Start();

            return reachable;
        }

        /// <summary>
        /// Returns the URL's scheme and authority with path and query dropped, used as the result's
        /// service name; throws on an unparsable URL.
        /// </summary>
        public static string serviceName(string url)
        {
            Uri uri = new Uri(url);
            return uri.GetLeftPart(UriPartial.Authority);
        }
    }
}
