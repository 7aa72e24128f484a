/*
 * Meeting subtype listed from CCP /joinable_meetings; its IsEvmevoEnabled returns true
 * unconditionally.
 */
using RenveDex.Models.Attributes;

namespace RenveDex.Models
{
    [ResourceInfo("/joinable_meetings", 
    	ServiceEndpoint = Managers.Endpoint.CCP, 
    	RemoteType="joinable_meetings")]
	public class JoinableMeeting:Meeting
	{
		public bool IsEvmevoEnabled()
		{
			return true;
		}
	}
}
