/*
 * Stops recording a call through the CCP stop_recording action. {call_id} is bound to Call.Id, so
 * Call must be set, and the response maps onto Call.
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
    [ResourceInfo("/calls/{call_id}/stop_recording", ServiceEndpoint = Endpoint.CCP, URLParameterBindings = new string[] { "call_id", "Call.Id" })]
    public class StopRecording : EvmevoModel
    {
        [DeserializeFrom("/")]
        public Call Call { get; set; }
    }
}
