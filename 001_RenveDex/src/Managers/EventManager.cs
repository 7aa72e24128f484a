/*
 * Routes registration, sending and unregistration through MVVM Light's shared Messenger.Default
 * behind the IEventManager interface. Instance is created lazily and can be replaced by SetMock
 * for tests.
 */
using System;
using GalaSoft.MvvmLight.Messaging;

namespace RenveDex.Managers
{
    public class EventManager : IEventManager
    {

        public static IEventManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EventManager();
                }

                return instance;
            }
        }

        private EventManager() { }


        public static void SetMock(IEventManager mock)
        {
            // Registrations already made in Messenger.Default stay in place when the mock is
            // swapped in.
            instance = mock;
        }

        public static void ResetMock()
        {
            instance = null;
        }

        #region IEventManager interface
        /// <summary>
        /// The members are explicit interface implementations, so they can be reached only through
        /// an IEventManager reference such as Instance.
        /// </summary>
        void IEventManager.Register<TMessage>(object recipient, Action<TMessage> action)
        {
            Messenger.Default.Register<TMessage>(recipient, action);
        }

        void IEventManager.Register<TMessage>(object recipient, string eventToken, Action<TMessage> action)
        {
            Messenger.Default.Register<TMessage>(recipient, eventToken, action);
        }

        void IEventManager.Send<TMessage>(TMessage message)
        {
            Messenger.Default.Send<TMessage>(message);
        }

        void IEventManager.Send<TMessage>(TMessage message, string token)
        {
            // A message sent with a token reaches only recipients registered with that same token.
            Messenger.Default.Send<TMessage>(message, token);
        }

        void IEventManager.Unregister<TMessage>(object recipient)
        {
            Messenger.Default.Unregister<TMessage>(recipient);
        }

        void IEventManager.UnregisterAll(object recipient)
        {
            // Removes every registration of recipient across all message types.
            Messenger.Default.Unregister(recipient);
        }
        #endregion

        private static IEventManager instance;
    }
}
