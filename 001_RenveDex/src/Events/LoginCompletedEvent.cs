using RenveDex.Models;

namespace RenveDex.Events
{
    /// <summary>
    /// Sign-in finished: in the client after sign-in or sign-up, in the add-in with its outcome.
    /// </summary>
    public class LoginCompletedEvent : EvmevoBaseEvent
    {
        public bool IsNewlySignedUp { get; set; }
        public bool IsSuccess { get; set; }
        public Profile[] PeopleInvited { get; set; }
    }
}
