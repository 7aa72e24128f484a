/*
 * Lists the connection events raised to the app, numbered from 1, and the callback that receives
 * them; StateMessage chooses which event to send for each native state change.
 */
using RenveDex.Managers;
namespace RenveDex.AudioSingleton
{
    public class ConnectionEvent
    {
        public enum Event
        {
            RECONNECT_START = 1,
            RECONNECT_OK,
            RECONNECT_FAILED,
            RECONNECT_CANCELLED,
            CONNECTION_FAILURE,
            SERVER_HUNGUP,
            SERVER_HUNGUP_CALL_FULL,
            SERVER_HUNGUP_OTHER_DEVICE,
            SERVER_HUNGUP_DISCONNECT_AUDIO,
            PROXY_AUTH_ERROR,
            START_AUDIO
        }
        public delegate void Callback(Event connection_event);
    }
}
