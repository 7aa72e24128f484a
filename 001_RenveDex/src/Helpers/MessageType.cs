/*
 * Push message kinds, with Unknown as the zero default.
 */
namespace RenveDex.Helpers
{
    public enum MessageType
    {
        Unknown,
        PushSubscribe,
        PushUnsubscribe
    };
}
