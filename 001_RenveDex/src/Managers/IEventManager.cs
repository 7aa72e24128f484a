/*
 * Publish and subscribe by message type. Recipients register actions, optionally under a token
 * string, Send delivers a message with or without that token, and Unregister removes
 * registrations.
 */
using RenveDex.Models.Repositories;
using System;
using System.Windows.Threading;

namespace RenveDex.Managers
{
    public interface IEventManager
    {
        void Register<T>(Object recipient, Action<T> action);
        void Register<TMessage>(Object recipient, String eventToken, Action<TMessage> action);
        void Send<T>(T message);
        void Send<T>(T message, String token);
        void Unregister<T>(Object recipient);
        void UnregisterAll(Object recipient);
    }
}
