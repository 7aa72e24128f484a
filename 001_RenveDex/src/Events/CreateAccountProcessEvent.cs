namespace RenveDex.Events
{
    /// <summary>
    /// Moves the sign-in window to a step of the create-account flow.
    /// </summary>
    public class CreateAccountProcessEvent : EvmevoBaseEvent
    {
        public CreateAccountStep CreateAccountStep { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
