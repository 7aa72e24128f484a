/*
 * Model for a call's CCP non_speakers resource. It derives from CallParticipation rather than
 * EvmevoModel, and {call_id} is bound to Call.Id.
 */
using RenveDex.ViewModels;
using Newtonsoft.Json;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;
using RenveDex.Managers;
using System.Windows;
using RenveDex.Helpers;
using RenveDex.Models.Repositories;

namespace RenveDex.Models
{
    [ResourceInfo("/calls/{call_id}/non_speakers", ServiceEndpoint = Endpoint.CCP, URLParameterBindings = new string[] { "call_id", "Call.Id" })]
    public class CallNonSpeakers : CallParticipation
    {
        [DeserializeFrom("/")]
        public Call Call { get; set; }
    }

}
