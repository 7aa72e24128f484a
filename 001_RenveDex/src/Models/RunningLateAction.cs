/*
 * Reports running late on a call. The path is /calls/{Call.Id}/{Action}, and the body carries
 * ring_in.
 */
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    [ResourceInfo("/calls/{Id}/{action}", 
    	ServiceEndpoint = Managers.Endpoint.CCP,
        URLParameterBindings = new string[] {
            "Id", "Call.Id",
            "action", "Action"
        },
        RemoteType="running_late_action")]
    public class RunningLateAction : EvmevoModel
    {
        public RunningLateAction() { }
        // Fixes Action to running_late_actions, so the path for call 7 is
        // /calls/7/running_late_actions. ringIn is sent unchanged as ring_in.
        public RunningLateAction(Call call, int ringIn)
    	{
            this.RingIn = ringIn;
    		this.Call = call;
            this.Action = "running_late_actions";
    	}

        [SerializeTo("ring_in")]
        public int RingIn { get; set; }

    	public Call Call
    	{
    		get;
    		set;
    	}

        public string Action
        {
            get;
            set;
        }
    }
}
