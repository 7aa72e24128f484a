/*
 * Callback interface told of connection, of disconnection with an integer error code, and of
 * messages given either as parsed fields with a sender Profile or as a raw string.
 */
using RenveDex.Models;

namespace RenveDex.Managers
{
    public interface IJuggernautEventHandler
    {
        string Channel
        {
            get;
            set;
        }
        
        void Connected(IJuggernaut juggernaut);

        void Disconnected(int error, IJuggernaut juggernaut);

        void ReceivedMessage(IJuggernaut juggernaut, string channel, string type, string className, string record, Profile from);

        void ReceivedMessageRaw(IJuggernaut juggernaut, string message);
    }
}
