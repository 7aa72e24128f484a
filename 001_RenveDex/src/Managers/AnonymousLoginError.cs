using RenveDex.Helpers;

namespace RenveDex.Managers
{
    /// <summary>
    /// Guest sign-in failures found on the client side, numbered as the server numbers them.
    /// </summary>
    public class AnonymousLoginError
    {
        public enum ErrorCodes
        {
            MeetingNotStarted = AnonymousLoginErrorCodes.MeetingNotStarted,
            MeetingAlreadyEnded = AnonymousLoginErrorCodes.MeetingEnded,
            PinAlreadyInUser = AnonymousLoginErrorCodes.PinInUse
        }
    }
}
