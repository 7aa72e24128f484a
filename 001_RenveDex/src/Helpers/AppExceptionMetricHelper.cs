/*
 * Reports an app exception to the metrics manager as one key/value custom event of the
 * AppException type. If the exception name is null or empty, it logs and returns without sending.
 */
using System.Collections.Generic;
using RenveDex.Managers;
using System;

namespace RenveDex.Helpers
{
    public class AppExceptionMetricHelper
    {
        public void SendMetrics(string exceptionKey, string exceptionName)
        {
            // Any failure in the metrics call is logged as an error and does not propagate to the
            // caller.
            try
            {
                if (string.IsNullOrEmpty(exceptionName))
                {
                    LogManager.Instance.LogInfo(String.Format("AppExceptionMetricHelper::SendMetrics:: called with empty ExceptionName ", exceptionName));
                    return;
                }
                var customEvents = new List<KeyValuePair<String, String>>()
                                   {
                                       new KeyValuePair<String, String>(exceptionKey, exceptionName)
                                   };
                MetricsManager.Instance.SendCustomEvent(MetricsManagerEventType.AppException, customEvents);
            }
            catch (Exception ex)
            {
                LogManager.Instance.LogError("Could not send app exception metrics in Metrics manager : ", ex.Message);
            }


        }
    }
}
