/*
 * Declares the contract for a Juggernaut client: connection settings (host, port, secure flag, URI
 * and headers), registration of event handlers and of channel, connection and disconnection
 * callbacks, and calls to send, publish, reconnect and dispose. Each Add...Action method returns
 * an object handle, and that handle is what the matching Remove...Action method takes back.
 */
using System;
using RenveDex.Models;
using RenveDex.Models.Serialization;
using System.Collections.Specialized;
using RestSharp;
using System.Net.Security;

namespace RenveDex.Managers
{
    public interface IJuggernaut
    {
        string Host
        {
            get;
            set;
        }

        int Port
        {
            get;
            set;
        }

        bool Secure
        {
            get;
            set;
        }

        string JuggernautUri
        {
            get;
            set;
        }
        
        NameValueCollection Headers
        {
            get;
            set;
        }

        void AddEventHandler(IJuggernautEventHandler handler);
        
        void RemoveEventHandler(IJuggernautEventHandler handler);

        void RemoveAllHandlers();
        
        /// <summary>
        /// The callback gets three strings and a Profile; JuggernautManager.AddChannelAction reads
        /// them as action type, class name, serialized record and sender.
        /// </summary>
        object AddChannelAction(string channel, Action<string, string, string, Profile> action);

        object AddChannelActionRaw(string channel, Action<string> action);
        
        void RemoveChannelAction(object handle);

        object AddConnectionAction(Action action);

        void RemoveConnectionAction(object handle);

        object AddDisconnectionAction(Action<int> action);

        void RemoveDisconnectionAction(object handle);

        void RemoveAllActions();
        
        void SendMessage<T>(string channel, string type);

        void PublishMessage(string channel, string data);

        void Reconnect(bool force = true);

        void DebugPrintStats();

        string SessionID { get; }

        void Dispose();
        
        Juggernaut.JuggernautConnectionState State
        {
            get;
            set;
        }

        void GetEndpoint(Action<string> onPreGetEndpoint, Action<string> onPostGetEndpoint);
    } // end of IJuggernaut


}
