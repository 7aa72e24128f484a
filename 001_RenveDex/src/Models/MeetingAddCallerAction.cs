/*
 * Adds an attendance to a meeting at CCP. The path takes Meeting.Id, and the body carries only the
 * Profile's Id under profile_id.
 */
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    [ResourceInfo("/meetings/{meeting_id}/attendances", 
    	ServiceEndpoint = Managers.Endpoint.CCP, 
    	RemoteType = "attendance",
    	URLParameterBindings = new string[] {"meeting_id", "Meeting.Id"})]
    public class MeetingAddCallerAction : EvmevoModel
    {
    	public Meeting Meeting
    	{
    		get;
    		set;
    	}

        [SerializeRefPropertyTo("Id", "profile_id")]
		public Profile Profile
    	{
    		get;
    		set;
    	}
    }
}
