/*
 * Sends DTMF input to a call through the CCP dtmf action. {call_id} is bound to Call.Id, so Call
 * must be set, and Dtmf is serialized as "dtmf".
 */
using System;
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
    [ResourceInfo("/calls/{call_id}/dtmf", ServiceEndpoint = Endpoint.CCP, URLParameterBindings = new string[] { "call_id", "Call.Id" })]
    public class DtmfSend : EvmevoModel
    {
        [DeserializeFrom("/")]
        public Call Call { get; set; }

        [SerializeTo("dtmf")]
        public String Dtmf { get; set; }
    }
}
