/*
 * Request model for the CCP remove_speakers action. {call_id} in the path is bound to Call.Id, so
 * Call must be set before sending. The participation ids are sent as "participation_ids".
 */
using System;
using System.Collections.Generic;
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
    [ResourceInfo("/calls/{call_id}/remove_speakers", ServiceEndpoint = Endpoint.CCP, URLParameterBindings = new string[] { "call_id", "Call.Id" })]
    public class CallRemoveSpeakers : EvmevoModel
    {
        [DeserializeFrom("/")]
        public Call Call { get; set; }

        [SerializeTo("participation_ids")]
        public List<String> ParticipationIds { get; set; }
    }
}
