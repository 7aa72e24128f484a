/*
 * Meeting subtype fetched by its own path, which binds MeetingId rather than the inherited Id, so
 * MeetingId must be set first.
 */
using System;

using RenveDex.Models.Serialization;
using RenveDex.Models.Attributes;

namespace RenveDex.Models
{
    [ResourceInfo("/meetings/{meetingid}", 
        ServiceEndpoint = Managers.Endpoint.CCP,
        RemoteType = "meetings",
        URLParameterBindings = new String[] {"meetingid", "MeetingId"})]
	public class MeetingRetrieval: Meeting
	{
        public String MeetingId { get; set; }
    }
}
