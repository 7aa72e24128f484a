/*
 * Describes an action on one call participation for the CCP service. The resource path is filled
 * from Participation.Id and Action, so both must be set before the model is sent.
 */
using RenveDex.Models.Attributes;

namespace RenveDex.Models
{
    [ResourceInfo("/call_participations/{callparticipation.id}/{action}", 
    	ServiceEndpoint = Managers.Endpoint.CCP,
        URLParameterBindings = new string[] {
            "callparticipation.id", "Participation.Id",
            "action", "Action"
            })]
    public class CallParticipationAction : EvmevoModel
    {
        // Leaves Participation and Action null, so set both before sending.
        public CallParticipationAction() { }
        public CallParticipationAction(CallParticipation participation, ParticipationAction action)
        {
            this.Participation = participation;
            this.Action = action;
        }

    	public CallParticipation Participation
    	{
    		get;
    		set;
    	}

        public ParticipationAction Action
        {
            get;
            set;
        }
    }
}
