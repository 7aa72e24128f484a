/*
 * Holds one shared ChimeServicesClient and hands out it and its meeting, chat and bot sub-clients
 * to callers. Callers reach the manager through the lazily created static Instance and call
 * InitChimeClient to build the client. After that they use the TryGet methods, which report false
 * while no client exists. Dispose tears down the client and clears the static instance, so the
 * next Instance access yields a new manager with no client until InitChimeClient runs again. A
 * static lock serializes creation, initialization and disposal, and SetMock lets tests swap in
 * another IChimeClientManager.
 */
using System;

using RenveDex.Chat;
using RenveDex.ChimeServices;
using RenveDex.Meetings;
using RenveDex.Bot;

namespace RenveDex.Managers
{

    /// <summary>
    /// Helper Class that helps to return ChimeServicesClient instance, the instance has to be initialized only once
    /// </summary>
    public sealed class ChimeClientManager : IChimeClientManager, IDisposable
    {
        /// <summary>
        /// Default message limit 50 used to check for message history.
        /// </summary>
        public const int MessageDefaultLimit = 50;

        /// <summary>
        /// Default message limit 100 used for room search/list APIs.
        /// </summary>
        public const int RoomDefaultLimit = 100;

        /// <summary>
        /// Static lock shared by Instance, InitChimeClient and Dispose, so creating the singleton,
        /// building the client and tearing it down do not overlap, even across different manager
        /// objects.
        /// </summary>
        private static readonly Object _syncRoot = new Object();
        /// <summary>
        /// Null until InitChimeClient succeeds and again after Dispose; every TryGet method treats
        /// null as unavailable.
        /// </summary>
        private RenveDex.ChimeServices.ChimeServicesClient _chimeClient;

        //We break normal singleton pattern here so we can mock ChimeClientManager for unit testing
        private static volatile IChimeClientManager _instance;

        /// <summary>
        /// Set by the first Dispose so repeated calls, including the finalizer's, return early
        /// without touching the client again.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Default constructor
        /// </summary>
        private ChimeClientManager()
        {
            disposed = false;
        }

        /// <summary>
        /// Creates the ChimeServicesClient once and sets its session token
        /// </summary>
        public void InitChimeClient(string config, string sessionToken, bool initBotClient)
        {
            LogManager.Instance.LogInfo("ChimeClientManager.InitChimeClient:: try to acquire lock");
            lock (_syncRoot)
            {
                LogManager.Instance.LogInfo("ChimeClientManager.InitChimeClient:: acquired lock");
                try
                {
                    // Only the first successful call builds the client; later calls keep the
                    // existing one and ignore their config, session token and bot flag.
                    if (_chimeClient == null)
                    {
                        _chimeClient = new RenveDex.ChimeServices.ChimeServicesClient(config, initBotClient);
                        // The client is stored before its token is set, so if SetSessionToken
                        // throws an ApplicationException the error is logged but the client stays
                        // stored.
                        _chimeClient.SetSessionToken(sessionToken);
                        LogManager.Instance.LogInfo("ChimeClientManager.InitChimeClient:: created chime client");
                    }
                    else
                    {
                        LogManager.Instance.LogInfo("ChimeClientManager.InitChimeClient:: chime client was already created");
                    }
                }
                catch (ApplicationException e)
                {
                    // Only ApplicationException is caught; if construction itself fails the field
                    // stays null so a later call can retry, and other exception types reach the
                    // caller.
                    LogManager.Instance.LogError(string.Format("Error creating chat client. {0}", e.Message));
                    return;
                }
            }
        }

        /// <summary>
        /// Getter for ChimeServicesClient instance
        /// </summary>
        public RenveDex.ChimeServices.ChimeServicesClient ChimeServicesClient => _chimeClient;

        /// <summary>
        /// tryGetChimeClient
        /// </summary>
        public bool TryGetChimeClient(out RenveDex.ChimeServices.ChimeServicesClient chimeServiceClient)
        {
            chimeServiceClient = _chimeClient;
            // The field is null both before InitChimeClient has ever succeeded and after disposal;
            // the out value is simply the field as read.
            if (chimeServiceClient == null)
            {
               LogManager.Instance.LogInfo("ChimeClientManager.TryGetChimeClient:: chimeClient is disposed");
               return false;
            }

            return true;
        }

        /// <summary>
        /// TryGetMeetingClient
        /// </summary>
        public bool TryGetMeetingClient(out RenveDex.Meetings.IMeetingClient meetingClient)
        {
            var client = ChimeServicesClient;

            if (client == null)
            {
                meetingClient = null;
                LogManager.Instance.LogInfo("ChimeClientManager.TryGetMeetingClient:: client is disposed");
                return false;
            }

            // False here means the services client exists but exposes no meeting client, unlike
            // the earlier branch where no services client exists at all.
            meetingClient = client.MeetingClient;
            return meetingClient != null;
        }

        public bool TryGetChatClient(out RenveDex.Chat.IChatClient chatClient)
        {
            var client = ChimeServicesClient;
            if (client == null)
            {
                chatClient = null;
                LogManager.Instance.LogInfo("ChimeClientManager.TryGetChatClient:: client is disposed");
                return false;
            }

            chatClient = client.ChatClient;
            return chatClient != null;
        }

        public bool TryGetBotClient(out RenveDex.Bot.BotClient botClient)
        {
            var client = ChimeServicesClient;
            if (client == null)
            {
                botClient = null;
                LogManager.Instance.LogInfo("ChimeClientManager.TryGetChatClient:: client is disposed");
                return false;
            }

            botClient = client.BotClient;
            return botClient != null;
        }

        public static IChimeClientManager Instance
        {
            get
            {
                // Double-checked locking: the unlocked check keeps the common path lock-free, the
                // volatile field makes a published instance visible, and the second check inside
                // the lock stops two threads that both saw null from creating two managers.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ChimeClientManager();

                            LogManager.Instance.LogInfo("ChimeClientManager:: created ChimeClientManager Instance");
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Used for unit testing only
        /// </summary>
        public static void SetMock(IChimeClientManager mock)
        {
            // Replaces the shared instance outright; code that already fetched Instance keeps its
            // old reference.
            _instance = mock;
        }

        /// <summary>
        /// Used for unit testing only
        /// </summary>
        public static void ResetMock()
        {
            _instance = null;
        }

        public void Dispose()
        {
            LogManager.Instance.LogInfo($"Disposing ChimeClientManager explicitly");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                LogManager.Instance.LogInfo("ChimeClientManager:: already disposed, do nothing");
                return;
            }

            // Teardown runs under the same lock as creation, so an InitChimeClient or Instance
            // call cannot interleave with disposing the client and clearing the instance.
            lock (_syncRoot)
            {
                LogManager.Instance.LogInfo("ChimeClientManager:: acquired lock");
                if (_chimeClient != null)
                {
                    _chimeClient.Dispose();
                    _chimeClient = null;
                }

                // Clearing the static instance means the next Instance access builds a fresh
                // manager, which needs InitChimeClient before any TryGet method succeeds.
                _instance = null;
            }

            disposed = true;
            LogManager.Instance.LogInfo($"ChimeClientManager:: finish setting disposed to true and instance to null");
        }

        ~ChimeClientManager()
        {
            // The finalizer runs the same teardown; Dispose calls SuppressFinalize, so this path
            // only runs for managers never disposed explicitly.
            Dispose(false);
        }
    }
}
