/*
 * Request model for an action on a meeting at the CCP endpoint. The path takes Meeting.Id and
 * Action, and Meeting.End creates it with MeetingAction.end.
 */
using RenveDex.Models.Attributes;

namespace RenveDex.Models
{
    [ResourceInfo("/meetings/{Id}/{action}", 
    	ServiceEndpoint = Managers.Endpoint.CCP,
        URLParameterBindings = new string[] {
            "Id", "Meeting.Id",
            "action", "Action"
        })]
    public class EndCallAction : EvmevoModel
    {
        public EndCallAction() { }
    	public EndCallAction(Meeting meeting, MeetingAction action)
    	{
    		this.Meeting = meeting;
            this.Action = action;
    	}

    	public Meeting Meeting
    	{
    		get;
    		set;
    	}

        public MeetingAction Action
    	{
    		get;
    		set;
    	}
    }
}
