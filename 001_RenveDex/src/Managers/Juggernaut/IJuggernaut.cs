/*
 * Declares the push channel contract at two levels. IJuggernaut holds one connection with
 * per-channel, connection and disconnection handlers. IJuggernautManager adds typed channel
 * handlers, endpoint lookup and cleanup, and exposes the inner connection through
 * TryGetJuggernaut. Handlers are registered by Add methods that return an object handle and are
 * dropped by passing that handle to the matching Remove method.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RenveDex.Models;

namespace RenveDex.Managers.Juggernaut
{
    public interface IJuggernaut
    {
        string SessionID { get; }

        Juggernaut.JuggernautConnectionState State { get; }

        /// <summary>
        /// Handles are typed as object, so the compiler does not stop a handle from one Add method
        /// from reaching a different Remove method; keep each handle with its own pair.
        /// </summary>
        object AddChannelAction(string channel, Action<string, string, string, Profile> action);

        object AddChannelActionRaw(string channel, Action<string> action);

        void RemoveChannelAction(object handle);

        object AddConnectionAction(Action action);

        void RemoveConnectionAction(object handle);

        object AddDisconnectionAction(Action<int> action);

        void RemoveDisconnectionAction(object handle);

        void RemoveAllActions();

        void PublishMessage<T>(string channel, string type);

        void PublishMessage(string channel, string data);

        List<string> GetActiveChannels();

        void UpdateSettings(string host, ushort port, bool secure, string juggUri, bool connect = true);

        void DispatchMessage(string messageText);
    }

    public interface IJuggernautAction
    {
        Profile From { get; set; }
    }

    public interface IJuggernautEventHandler
    {
        string Channel { get; set; }

        void Connected(IJuggernaut juggernaut);

        void Disconnected(int error, IJuggernaut juggernaut);

        void ReceivedMessage(IJuggernaut juggernaut, string message);
    }

    public interface IJuggernautManager
    {
        Task InitAsync(string sessionToken, bool isHybridClient);

        /// <summary>
        /// Because of the new() constraint, T must have a public parameterless constructor.
        /// </summary>
        object AddChannelAction<T>(string channel, Action<string, T> action) where T : new();

        void RemoveChannelAction(object handle);

        void SendMessage<T>(string channel, string type);

        void ProcessReceivedMessage(string messageText);

        void GetEndpoint(Action<string> onPreGetEndpoint, Action<string> onPostGetEndpoint);

        Task<string> GetEndpointAsync();

        string SessionID { get; }

        void DebugPrintStats();

        void Cleanup();

        bool TryGetJuggernaut(out IJuggernaut juggernaut);

        Juggernaut.JuggernautConnectionState State { get; }
    }
}
