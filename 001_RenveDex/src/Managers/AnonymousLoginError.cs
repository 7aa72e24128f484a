namespace RenveDex.Managers
{
    /// <summary>
    /// Error codes of a failed anonymous sign-in, as LoginHelper.HandleAnonymousLoginError reads them.
    /// </summary>
    public class AnonymousLoginError
    {
        public enum ErrorCodes
        {
            MeetingNotStarted = 10001,
            MeetingAlreadyEnded = 10002,
            PinAlreadyInUser = 10003
        }
    }
}
