/*
 * Result of a push host test: its display text shows the tested host, and it names fixed resource
 * keys for the error cause and effect, which the base Result resolves into text.
 */
using RenveDex.Properties;

namespace RenveDex.Managers.Reachability
{
    public class JuggernautResult : ReachabilityManager.Result
    {
        public JuggernautResult(string svc, bool success) : base(svc, success) { }

        public override string DisplayService
        {
            get { return string.Format(Resources.JuggernautResult_DisplayService_Connecting_to_push_host__0_, Service); }
        }

        protected override string ErrorEffect
        {
            get { return "ReachabilityErrJuggEffect"; }
        }

        protected override string ErrorCause
        {
            get { return "ReachabilityErrJuggCause"; }
        }

    }
}
