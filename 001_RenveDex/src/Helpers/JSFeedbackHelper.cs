/*
 * Sends log files to the browser page as base64 inside a JavaScript call and routes the page's
 * answer back to the caller. UploadDiagnosticsLogs creates a fresh GUID context ID and stores the
 * caller's callback under it in a static map. It then runs a script carrying the same ID, and the
 * page later calls onLogsSubmitted with that context ID and a reference ID; that method finds the
 * callback, hands it the reference ID and drops the entry. UploadMeetingLogs sends a meeting's
 * logs and comments the same way but registers no callback. Both build their script with
 * GetFeedbackLogScript and run it through JSInjectionHelper on the default browser.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;

using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.Helpers
{
    public class JSFeedbackHelper
    {
        /// <summary>
        /// Maps each context ID to the callback waiting for its reference ID. It is static and
        /// concurrent, so any instance's onLogsSubmitted can complete a registration made by the
        /// static upload methods. Each entry is removed once its callback has run.
        /// </summary>
        private static readonly ConcurrentDictionary<String, Action<string>> _logCallbacks = new ConcurrentDictionary<string, Action<string>>();

        /// <summary>
        /// Builds a call of the form f('...'). The log is serialized to JSON, and that JSON text is
        /// then written as a single-quoted JavaScript string literal with quotes and backslashes
        /// escaped, so the page function receives a string it must parse rather than an object.
        /// </summary>
        private static string GetFeedbackLogScript(string functionText, ExpressFeedbackLog feedbackLog)
        {
            var sb = new StringBuilder();
            using (var sw = new System.IO.StringWriter(sb))
            {
                var json = new System.IO.StringWriter();
                using (JsonWriter writer = new JsonTextWriter(json))
                {
                    var serializer = new JsonSerializer();
                    sw.Write(functionText);
                    sw.Write("(");
                    serializer.Serialize(writer, feedbackLog);
                }
                // The JSON writer is disposed before this line, which flushes its buffer into
                // json; reading json inside the using block could give incomplete text.
                sw.Write(JsonConvert.ToString(json.ToString(), '\''));
                sw.Write(")");
            }
            return sb.ToString();
        }

        public void onLogsSubmitted(string referenceJSON)
        {
            try
            {
                // Sample JSON string: > {"contextID":"968433cc-f5c2-427f-8e8f-fa77d95c6c71","referenceID":"313705a1-43d6-46a5-8106-d76bc00460a6"}
                FeedbackReference feedbackReference = Newtonsoft.Json.JsonConvert.DeserializeObject<FeedbackReference>(referenceJSON);

                string referenceID = feedbackReference.ReferenceID;
                string contextID = feedbackReference.ContextID;

                // Validate feedbackReference
                if (referenceID == null || contextID == null){
                    return;
                }

                Action<string> callback;
                // A missing entry means the ID was never registered or its callback already ran,
                // so a repeated reply for the same context is only logged.
                if (!_logCallbacks.TryGetValue(contextID, out callback))
                {
                    LogManager.Instance.LogWarning("No callback found for context ", contextID);
                    return;
                }
                
                callback(referenceID);
                // Removal comes after the call, so the entry is consumed once the callback has
                // returned.
                _logCallbacks.TryRemove(contextID, out callback);

            }catch(Exception ex)
            {
                // Bad JSON, a JSON null (which makes feedbackReference null) or a throwing
                // callback all end here; the error is logged and not rethrown.
                LogManager.Instance.LogError("Failed to process the feedback reference info : ", ex.Message, " - ", ex.StackTrace);
                return;
            }
        }

        public static void RegisterLogsCallback(string contextID, Action<string> callback)
        {
            // TryAdd keeps the first callback for an ID, so a second registration with the same ID
            // is dropped and only logged.
            if (!_logCallbacks.TryAdd(contextID, callback))
            {
                // The same ID is already included in the list
                LogManager.Instance.LogWarning("The callback with the context ID ", contextID, " was already added...");
                return;
            }
        }

        public static async void UploadDiagnosticsLogs(string logFileName, byte[] fileBytes, Action<string> callback)
        {
            try
            {
                // A new GUID per upload gives each callback its own key. It is registered before
                // the script runs so that a reply arriving quickly still finds it.
                string contextID = Guid.NewGuid().ToString();
                string functionText = "window.express.logHelper.onUploadDiagnosticsLogsRequested" ;
                LogManager.Instance.LogInfo("Submitting the logs through the browser... ", contextID, " - ", fileBytes.Length);

                // Register for the call back
                RegisterLogsCallback(contextID, callback);

                ExpressFeedbackLog feedbackLog = new ExpressFeedbackLog()
                {
                    ContextID = contextID,
                    FileName = logFileName,
                    Base64BinaryData = Convert.ToBase64String(fileBytes)
                };

                // When no default browser is set yet, the script is queued and the default
                // response, with Success false, comes back at once. In that case the error below
                // is logged even though the script runs later.
                var response = await JSInjectionHelper.EvaluateScriptAsync(GetFeedbackLogScript(functionText,feedbackLog), true);
                if (!response.Success)
                {
                    LogManager.Instance.LogError("Failed to execute the script...");
                }                
            }
            catch(Exception ex)
            {
                LogManager.Instance.LogError("Failed to send a message through the browser ", logFileName, " : ", ex.Message, " - ", ex.StackTrace);
            }
        }

        public static async void UploadMeetingLogs(string callID, string logFileName, string logComments, byte[] fileBytes)
        {
            try
            {
                LogManager.Instance.LogInfo("Submitting the logs through the browser... ", callID, " - ", fileBytes.Length);

                string functionText = "window.express.logHelper.onUploadMeetingLogsRequested" ;

                // No ContextID is set and no callback is registered, so nothing waits on a reply
                // for meeting logs.
                ExpressFeedbackLog feedbackLog = new ExpressFeedbackLog()
                {
                    MeetingID = callID,
                    FileName = logFileName,
                    Base64BinaryData = Convert.ToBase64String(fileBytes),
                    Comments = logComments
                };

                var response = await JSInjectionHelper.EvaluateScriptAsync(GetFeedbackLogScript(functionText,feedbackLog), true);
                if (!response.Success)
                {
                    LogManager.Instance.LogError("Failed to execute the script...");
                }                
            }
            catch(Exception ex)
            {
                LogManager.Instance.LogError("Failed to send a message through the browser : ", ex.Message, " - ", ex.StackTrace);
            }
        }
    }
}
