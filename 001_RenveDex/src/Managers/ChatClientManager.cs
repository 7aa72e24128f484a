using RenveDex.Chat;
using System;

namespace RenveDex.Managers
{
    /// This is a singleton chat client manager, exposing a single instance of a chat client for all application users
    /// Access the Client object through the Instance singleton
    public sealed class ChatClientManager : IChatClientManager, IDisposable
    {
        #region Consts
        public const int MessageDefaultLimit = 50;
        public const int RoomDefaultLimit = 100;
        #endregion Consts

        #region Private data members
        /// <summary>
        /// Static, so Instance, InitChatClient and Dispose all serialize on one lock across every
        /// manager object.
        /// </summary>
        private static object _syncRoot = new Object();
        private IChatClient _chatClient;
        private static volatile IChatClientManager _instance;
        private bool disposed;
        #endregion

        #region construction
        private ChatClientManager()
        {
            disposed = false;
        }
        #endregion construction

        #region Public members
        /// <summary>
        /// A way to init the chat client
        /// </summary>
        public void InitChatClient()
        {
            LogManager.Instance.LogInfo("ChatClientManager.InitChatClient:: try to acquire lock");
            lock (_syncRoot)
            {
                LogManager.Instance.LogInfo("ChatClientManager.InitChatClient:: acquired lock");
                try
                {
                    // Creates at most one client per manager. Repeat calls only log.
                    if (_chatClient == null)
                    {
                        _chatClient = new ChatClient();
                        LogManager.Instance.LogInfo("ChatClientManager.InitChatClient:: created chat client");
                    }
                    else
                    {
                        LogManager.Instance.LogInfo("ChatClientManager.InitChatClient:: chat client was already created");
                    }
                }
                catch(ApplicationException exp)
                {
                    LogManager.Instance.LogError(String.Format("Error creating chat client. {0}", exp.Message));
                }
            }
        }

        /// <summary>
        /// return the chat client
        /// if false is returned, it means the chat client was already created and the caller should go to the login window, so the we
        /// we be created again, and the external Client will be replaced with a new instance
        /// </summary>
        public bool TryGetChatClient(out IChatClient chatClient)
        {
            // Returns false both before InitChatClient has succeeded and after Dispose, because
            // Dispose nulls the client.
            chatClient = _chatClient;

            if (chatClient == null)
            {
                LogManager.Instance.LogInfo("ChatClientManager.TryGetChatClient:: chatClient is disposed");
                return false;
            }
            
            return true;
        }

        public static IChatClientManager Instance
        {
            get
            {
                if (_instance == null) // we use this check to avoid use of lock if the instance already exist
                {
                    lock (_syncRoot)
                    {
                        // Re-check under the lock, since another thread may have created the
                        // manager between the first check and acquiring the lock. The volatile
                        // field makes the finished instance visible to threads that skip the lock.
                        if (_instance == null)
                        {
                            _instance = new ChatClientManager();
                            LogManager.Instance.LogInfo("ChatClientManager:: created ChatClientManager Instance");
                        }
                    }
                }

                return _instance;
            }
        }

        public static void SetMock(IChatClientManager mock)
        {
            // The next Instance read returns the mock and never creates a real manager.
            _instance = mock; ;
        }

        public static void ResetMock()
        {
            // Does not dispose the previous instance. The next Instance read creates a real
            // manager.
            _instance = null;
        }
        #endregion Public members

        #region IDisposable Support
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        public void Dispose()
        {
            LogManager.Instance.LogInfo(String.Format("Disposing Chat Client Manager explicitly"));
            Dispose(true);
            //This object will be cleaned up by the Dispose method.
            //Therefore, you should call GC.SupressFinalize to
            //take this object off the finalization queue 
            //and prevent finalization code for this object
            //from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code.
        /// If disposing equals false, the method has been called by the 
        /// runtime from inside the finalizer.
        /// true if explicit call
       private void Dispose(bool disposing)
        {
            if (disposed == true)
            {
                LogManager.Instance.LogInfo("ChatClientManager:: already disposed, do nothing");
                return;
            }

            lock (_syncRoot)
            {
                LogManager.Instance.LogInfo("ChatClientManager:: acquired lock");
                if (_chatClient != null)
                {
                    // Runs under the same lock as InitChatClient, so a client cannot be created
                    // while this one is being torn down.
                    _chatClient.Dispose();
                    _chatClient = null;
                }
                
                // Clearing the shared instance makes the next Instance call build a fresh manager,
                // with no client and not marked disposed, instead of handing out this disposed
                // one.
                _instance = null;
            }

            disposed = true;
            LogManager.Instance.LogInfo(String.Format("ChatClientManager:: finish setting disposed to true and instance to null"));
        }

        // Use C# destructor syntax for finalization code.
        //This destructor will run only if the Dispose method
        //does not get called.
        ~ChatClientManager()
        {
            Dispose(false);
        }
        #endregion
    }
}
