/*
 * Calls the CCP disable_mute_on_join action for a call. {call_id} is bound to Call.Id, so Call
 * must be set before the request, and the response root maps back onto Call.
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
    [ResourceInfo("/calls/{call_id}/disable_mute_on_join", ServiceEndpoint = Endpoint.CCP, URLParameterBindings = new string[] { "call_id", "Call.Id" })]
    public class DisableMuteOnJoin : EvmevoModel
    {
        [DeserializeFrom("/")]
        public Call Call { get; set; }
    }
}
