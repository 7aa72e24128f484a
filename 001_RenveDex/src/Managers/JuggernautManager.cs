/*
 * Provides a lazily created, shared IJuggernautManager that forwards most calls to a wrapped
 * IJuggernaut. The Instance getter uses double-checked locking to build the singleton with a new
 * Juggernaut, and the internal setter lets code in the same assembly replace it. AddChannelAction
 * turns the untyped channel callback into a typed one by resolving the message's class name in T's
 * namespace and deserializing the record into that type. Cleanup disposes the client and clears
 * the singleton.
 */
using System;
using RenveDex.Models;
using RenveDex.Models.Serialization;
using System.Reflection;

namespace RenveDex.Managers
{
    public class JuggernautManager : IJuggernautManager
    {
        private static IJuggernautManager managerInstance = null;
        private static object instanceLock = new object();
        private IJuggernaut jugInstance;
        public IJuggernaut juggernautInstance 
        {
            get
            { 
                return jugInstance;
            }
            set
            {
                jugInstance = value;
            }
        }

        public static IJuggernautManager Instance
        {
            get
            {
                if (managerInstance == null)
                {
                    lock (instanceLock)
                    {
                        if (managerInstance == null)
                        {
                            // The manager and its client are created together, so the default
                            // instance starts with a non-null jugInstance.
                            managerInstance = new JuggernautManager() { jugInstance = new Juggernaut() };
                        }
                    }
                }

                return managerInstance;
            }
            internal set
            {
                lock (instanceLock)
                {
                    managerInstance = value;
                }
            }
        }

        public void UpdateSettings(string host, ushort port, bool secure, string juggUri, bool connect = true)
        {
            LogManager.Instance.LogInfo("Juggernaut updatesettings");
            juggernautInstance.Host = host;
            juggernautInstance.Port = port;
            juggernautInstance.Secure = secure;
            juggernautInstance.JuggernautUri = juggUri;
            // With connect false the values are only stored; otherwise Reconnect is called with
            // force set to true.
            if (connect)
                juggernautInstance.Reconnect(true);
        }

        public object AddConnectionAction(Action action)
        {
            return jugInstance.AddConnectionAction(action);
        }

        public void RemoveConnectionAction(object handle)
        {
            jugInstance.RemoveConnectionAction(handle);            
        }

        public object AddDisconnectionAction(Action<int> action)
        {
            return jugInstance.AddDisconnectionAction(action);
        }

        public void RemoveDisconnectionAction(object handle)
        {
            jugInstance.RemoveDisconnectionAction(handle);            
        }

        public object AddChannelAction<T>(string channel, Action<string, T> action) where T : new()
        {
            return jugInstance.AddChannelAction(channel, (type, className, record, from) =>
            {
                // Only these five action types are turned into objects; any other type is logged
                // as a warning and dropped.
                switch (type)
                {
                    case "create":
                    case "update":
                    case "delete":
                    case "destroy":
                    case "publish":
                    {
                        Type T1 = typeof(T);
                        // For T in namespace RenveDex.Models and className "Item", this looks up
                        // "RenveDex.Models.Item". Type.GetType returns null for a name it cannot
                        // resolve, and IsAssignableFrom(null) is false, so an unknown class also
                        // skips the message.
                        Type T2 = Type.GetType(T1.Namespace + "." + className);

                        // Subtype is not a subtype of T, so ignore it
                        if (!typeof(T).IsAssignableFrom(T2))
                            return;
                        
                        // A non-null record goes to EvmevoSerialization's generic FromWire, called
                        // through reflection and closed over the resolved subtype T2 rather than
                        // T. A null record yields a default-constructed T2.
                        T inst = record != null
                            ? (T)EvmevoSerialization.Instance.GetType().GetMethod("FromWire").MakeGenericMethod(T2).Invoke(EvmevoSerialization.Instance, new object[] { record })
                            : (T)Activator.CreateInstance(T2);
                        // Objects that implement IJuggernautAction get the sender Profile set
                        // before the callback runs.
                        var subscribable = inst as IJuggernautAction;
                        if (subscribable != null)
                            subscribable.From = from;
                        
                        action(type, inst);
                    }
                    break;
                    default:
                        LogManager.Instance.LogWarning("Ignoring unknown action type: " + type);
                        break;
                }
            });
        }

        public void SendMessage<T>(string channel, string type)
        {
            jugInstance.SendMessage<T>(channel, type);
        }

        public void RemoveChannelAction(object handle)
        {
            jugInstance.RemoveChannelAction(handle);
        }

        public void DebugPrintStats()
        {
            jugInstance.DebugPrintStats();
        }

        public void Cleanup()
        {
            jugInstance.Dispose();
            // After this, the next Instance access builds a new manager and Juggernaut.
            managerInstance = null;
        }

        public string SessionID { get { return jugInstance.SessionID; } }

        public Juggernaut.JuggernautConnectionState State
        {
            get { return jugInstance.State; }
        }
    }
}
