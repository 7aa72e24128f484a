/*
 * Higher-level facade over an IJuggernaut that applies connection settings, with an optional
 * reconnect. It registers typed channel callbacks, whose payloads arrive as instances of T, and
 * connection and disconnection callbacks that are identified by returned handles.
 */
using System;
namespace RenveDex.Managers
{
    public interface IJuggernautManager
    {
        void UpdateSettings(string host, ushort port, bool secure, string juggUri, bool connect = true);
        
        object AddConnectionAction(Action action);
                        
        void RemoveConnectionAction(object handle);
        
        object AddDisconnectionAction(Action<int> action);

        void RemoveDisconnectionAction(object handle);

        object AddChannelAction<T>(string channel, Action<string, T> action) where T : new();

        void RemoveChannelAction(object handle);

        void SendMessage<T>(string channel, string type);

        string SessionID { get; }

        void DebugPrintStats();

        void Cleanup();

        IJuggernaut juggernautInstance { get; set;
        }

        Juggernaut.JuggernautConnectionState State { get; }
    }
}
