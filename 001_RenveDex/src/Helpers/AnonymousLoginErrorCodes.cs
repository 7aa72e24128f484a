/*
 * Integer codes for anonymous login failures. -1 covers unknown errors, and PinNotStarted (6001)
 * lies outside the 10001–10003 range.
 */
namespace RenveDex.Helpers
{
    public static class AnonymousLoginErrorCodes
    {
        public const int UnknownError = -1;
        public const int MeetingNotStarted = 10001;
        public const int MeetingEnded = 10002;
        public const int PinInUse = 10003;
        public const int PinNotStarted = 6001;
    }
}
