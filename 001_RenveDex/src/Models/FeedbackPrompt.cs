/*
 * Fetches the rating prompt for one call from the CCP endpoint. The call id fills the {call_id}
 * part of the resource path through its URL binding.
 */
using System;
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// Which rating prompt, if any, to show after the bound call.
    /// </summary>
    [ResourceInfo("/calls/{call_id}/feedback_prompt", ServiceEndpoint = Endpoint.CCP, URLParameterBindings = new string[] { "call_id", "CallId" })]
    public class FeedbackPrompt : EvmevoModel
    {
        public string CallId { get; set; }

        [DeserializeFrom("prompt")]
        public MeetingPrompt Prompt { get; set; }

        // A failure is logged with the call id before it is handed on. The error callback may be
        // null, and the failure is still logged.
        public static void GetFeedbackPrompt(string callId, Action<FeedbackPrompt> ok, Action<IEvmevoRepositoryError> error)
        {
            EvmevoRepository<FeedbackPrompt>.Instance.Get(new FeedbackPrompt { CallId = callId }, null, ok, err =>
            {
                LogManager.Instance.LogError("Error getting feedback prompt for call " + callId + ": " + err.Message);
                error?.Invoke(err);
            });
        }
    }
}
