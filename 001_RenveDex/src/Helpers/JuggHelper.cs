/*
 * Applies a configured endpoint's URI to the juggernaut instance and reports push-endpoint fetch
 * results as metrics. UpdateJuggSettings resolves the URI and hands host, port, secure flag and
 * path to the instance, if the manager has one. A static counter tracks failures since the last
 * success: each failure event increments it, and the success event reports it as NumRetries and
 * then resets it to zero.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using RenveDex.Managers;
using RenveDex.Managers.Juggernaut;

namespace RenveDex.Helpers
{
    public static class JuggHelper
    {
        static int numOfRetries;             

        public static void UpdateJuggSettings(RenveDex.Managers.Endpoint jugEndpoint, bool connect=true)
        {
            Uri jugURI = EndpointManager.Instance.GetUri(jugEndpoint);
            if (jugURI != null)
            {
                // Only an https scheme counts as secure, compared case-insensitively; http, for
                // example, gives false.
                bool isSecure = Uri.UriSchemeHttps.Equals(jugURI.Scheme, StringComparison.OrdinalIgnoreCase);
                Managers.Juggernaut.IJuggernaut juggernaut;
                if (Managers.Juggernaut.JuggernautManager.Instance.TryGetJuggernaut(out juggernaut))
                {
                    // When the manager has no instance, the settings are not applied and nothing
                    // is logged.
                    juggernaut.UpdateSettings(jugURI.Host, (ushort) jugURI.Port, isSecure, jugURI.AbsolutePath,connect);
                }
            }
            else
            {
                LogManager.Instance.LogError("JuggHelper: jugg uri is null");
            }
        }

        /// <summary>
        /// Reports the number of failures since the last success, then resets the counter; for
        /// example, two failures then a success send NumRetries 2 and leave 0.
        /// </summary>
        public static void CreateGetPushEndpointSucessEvent()
        {
            List<KeyValuePair<string, double>> metricsList = new List<KeyValuePair<string, double>>
            {
                new KeyValuePair<string, double>("NumRetries", numOfRetries)
            };             
            
            MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.GetPushEndpointSuccess, null, metricsList );

            Interlocked.Exchange(ref numOfRetries, 0);
        }

        public static void CreateGetPushEndpointFailureEvent()
        {
            MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.GetPushEndpointFailure);
            Interlocked.Increment(ref numOfRetries);
        }

        public static int GetNumOfRetries()
        {
            return numOfRetries;
        }
    }
}
