using RenveDex.Managers;
using RenveDex.Models.Attributes;

namespace RenveDex.Models
{
    /// <summary>
    /// Posting this mutes every participant of the bound call but the sender; Call.SendMuteAll
    /// sends it.
    /// </summary>
    [ResourceInfo("/calls/{call_id}/mute_all", ServiceEndpoint = Endpoint.CCP, URLParameterBindings = new string[] { "call_id", "Call.Id" })]
    public class CallMuteAllAction : EvmevoModel
    {
        public CallMuteAllAction()
        {
        }

        public CallMuteAllAction(Call call)
        {
            this.Call = call;
        }

        public Call Call { get; set; }
    }
}
