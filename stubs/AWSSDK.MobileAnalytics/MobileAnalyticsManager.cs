// Stand-in for the mobile-analytics manager of the AWS SDK (AWSSDK.MobileAnalytics): only the members this project
// calls. Nothing is recorded remotely: a custom event keeps its attributes and metrics, and RecordEvent drops it.
using System;
using System.Collections.Generic;
using Amazon.Runtime;
using Amazon.Runtime.Internal;

namespace Amazon.MobileAnalytics.MobileAnalyticsManager
{
    public class MobileAnalyticsManagerConfig
    {
        public bool AllowUseDataNetwork { get; set; }
        public ClientContextConfig ClientContextConfiguration { get; set; }
    }

    public class MobileAnalyticsManager : IDisposable
    {
        private static readonly Dictionary<string, MobileAnalyticsManager> instances = new Dictionary<string, MobileAnalyticsManager>();
        private readonly string appId;

        private MobileAnalyticsManager(string appId)
        {
            this.appId = appId;
        }

        // One manager per application id, until it is disposed.
        public static MobileAnalyticsManager GetOrCreateInstance(string appId, AWSCredentials credentials, RegionEndpoint regionEndpoint, MobileAnalyticsManagerConfig maConfig)
        {
            // This stub ignores the credentials, region and config. The SDK's manager uses them to
            // send events to the service.
            lock (instances)
            {
                MobileAnalyticsManager manager;
                if (!instances.TryGetValue(appId, out manager))
                    instances[appId] = manager = new MobileAnalyticsManager(appId);
                return manager;
            }
        }

        /// <summary>
        /// This stub drops the event. The SDK's manager queues it and submits it to the service in
        /// the background.
        /// </summary>
        public void RecordEvent(CustomEvent customEvent)
        {
        }

        public void Dispose()
        {
            lock (instances)
                instances.Remove(appId);
        }
    }

    public class CustomEvent
    {
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();
        private readonly Dictionary<string, double> metrics = new Dictionary<string, double>();

        private readonly string eventType;

        public CustomEvent(string eventType)
        {
            this.eventType = eventType;
        }

        public void AddAttribute(string attributeName, string attributeValue) => attributes[attributeName] = attributeValue;

        public void AddGlobalAttribute(string attributeName, string attributeValue) => attributes[attributeName] = attributeValue;

        public void AddMetric(string metricName, double metricValue) => metrics[metricName] = metricValue;
    }
}
