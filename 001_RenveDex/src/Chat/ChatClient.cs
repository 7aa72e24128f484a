/*
 * Wraps a native messaging client, whose messaging_client_t function table comes from
 * chime_client_t.GetMessagingClient, behind IChatClient. All state is static, so every instance
 * shares one native client, one set of delegates and the pending-request dictionaries. A request
 * stores a callback record under an integer context id taken from its hash, runs the native call
 * and checks its synchronous code. The native side later calls the matching Handle*Callback with
 * that id, which marshals the result into models and calls ok or err. Unsolicited native events
 * are published through EventManager, and Dispose clears pending records and makes request methods
 * skip their native calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using RenveDex.ChimeServices;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Models;
using RenveDex.Managers;

namespace RenveDex.Chat
{

    /// <summary>
    /// Every field is static, and most methods are too; the instance members are the public
    /// IChatClient methods and Dispose, which forward to or act on the shared static state. Because
    /// of this, creating a second instance replaces the delegates, client handle and function table
    /// that the first instance also uses.
    /// </summary>
    public class ChatClient : IChatClient, IDisposable
    {
        #region Native code wrappers
        #region structs, callbacks delegates and fields

        /// <summary>
        /// Filled by GetCallacksHandle with the event handler delegates and then marshalled to
        /// unmanaged memory. Keeping it in a static field keeps those delegates reachable for as
        /// long as the native side may call through their function pointers.
        /// </summary>
        private static event_callbacks_t _callbacks = new event_callbacks_t();
        /// <summary>
        /// Event handler delegates assigned in Init and copied into _callbacks. Holding them in
        /// static fields stops the garbage collector from reclaiming delegates whose function
        /// pointers the native client keeps.
        /// </summary>
        private static ChatClientConversationHandler _conversationUpdateHandler = null;
        private static ChatClientConversationMessageHandler _messageHandler = null;
        private static ChatClientConversationMessageHandler _messageReceiptHandler = null;
        private static ChatClientConversationListHandler _favoriteConversationsChangeHandler = null;
        private static ChatClientConversationListHandler _recentConversationsChangeHandler = null;
        private static ChatClientEventCallbacksDestroy _callbacksDestroy = null;

        /// <summary>
        /// Completion delegates passed to the native async calls, one field per native callback
        /// signature. Several requests share one: _messagingCallback completes deletes, membership
        /// changes, conversation visibility, mute options, read markers, favorites and downloads,
        /// and _updateRoomCallback completes both GetRoom and UpdateRoom.
        /// </summary>
        private static conversation_callback_t _startConversationCallback = null;
        private static conversation_callback_t _getConversationCallback = null;
        private static conversation_message_callback_t _conversationMessageCallback = null;
        private static conversation_messages_list_callback_t _conversationMessageListCallback = null;
        private static conversations_list_callback_t _conversationsListCallback = null;
        private static messaging_callback_t _messagingCallback = null;
        private static room_callback_t _createRoomCallback = null;
        private static room_list_callback_t _getRoomsCallback = null;
        private static room_callback_t _updateRoomCallback = null;
        private static room_message_callback_t _roomMessageCallback = null;
        private static room_messages_list_callback_t _roomMessageListCallback = null;
        private static room_callback_t _openRoomCallback = null;
        private static messaging_callback_t _setRoomVisibilityCallback = null;
        private static messaging_callback_t _setVisibleRoomPositionCallback = null;
        private static attachment_progress_callback_t _downloadProgressCallback = null;
        private static search_results_callback_t _searchResultsCallback = null;
        private static customer_feedback_callback_t _sendCustomerFeedbackCallback = null;
        private static conversations_rooms_list_callback_t _bootstrapCallback = null;

        /// <summary>
        /// Stored by Init from the constructor arguments. The native client itself is created from
        /// the values passed to Init, not read back from these fields.
        /// </summary>
        private static chime_client_t _chimeClient;
        private static IntPtr _chimeServicesHandle;
        private static IntPtr _configHandle;

        /// <summary>
        /// Read without the lock by request methods and by event handlers running on native
        /// threads. volatile makes the true that Dispose writes under the lock visible to those
        /// readers. Init sets it back to false, so a new instance reopens the shared client for
        /// requests.
        /// </summary>
        private static volatile bool _disposed = false;
        /// <summary>
        /// Managed copy of the native function table; each native request in this class is a call
        /// through one of its delegate fields.
        /// </summary>
        private static messaging_client_t _client;
        /// <summary>
        /// Native client pointer written by GetMessagingClient. TryGetClientHandle treats zero as
        /// no client, and callback records capture its value at creation so handlers can compare it
        /// with the current one.
        /// </summary>
        private static IntPtr _clientHandle;
        /// <summary>
        /// Unmanaged copy of _callbacks handed to GetMessagingClient, kept in a static field for
        /// the lifetime of the client.
        /// </summary>
        private static IntPtr _callbacksHandle;
        /// <summary>
        /// Serialises native client creation in Init with the teardown in Dispose.
        /// </summary>
        private static readonly object LockClientHandle = new object();

        /// <summary>
        /// Pending-request dictionaries, one per completion kind, keyed by the context id that the
        /// native call carries back to its handler. A handler removes its entry only after success;
        /// on failure, on a handle mismatch or on a token refresh the entry stays until Dispose
        /// clears it. The key is the record's GetHashCode, so TryAdd fails on a hash already
        /// present, and the request is then dropped after a log line.
        /// </summary>
        private static readonly ConcurrentDictionary<int, ChatActionCallBack<List<TextConversation>>> _conListCallbacks = new ConcurrentDictionary<int, ChatActionCallBack<List<TextConversation>>>();

        /// <summary>
        /// Records here also carry PtrArgs, the unmanaged profile id array, which
        /// HandleStartConversationCallback frees after a successful start.
        /// </summary>
        private static readonly ConcurrentDictionary<int, ChatActionCallBackWithPtr<TextConversation>> _startConCallbacks =
            new ConcurrentDictionary<int, ChatActionCallBackWithPtr<TextConversation>>();

        private static readonly ConcurrentDictionary<int, ChatActionCallBack<TextConversation>> _updateConversationCallbacks =
            new ConcurrentDictionary<int, ChatActionCallBack<TextConversation>>();

        private static readonly ConcurrentDictionary<int, ChatActionCallBack<TextMessage>> _sendMessCallbacks = new ConcurrentDictionary<int, ChatActionCallBack<TextMessage>>();

        private static readonly ConcurrentDictionary<int, ChatActionCallBack<MessageList<TextMessage>>> _messListCallbacks =
            new ConcurrentDictionary<int, ChatActionCallBack<MessageList<TextMessage>>>();

        /// <summary>
        /// Shared by every request completed through HandleMessagingCallback, which receives no
        /// payload and calls a parameterless success. Downloads also put their completion record
        /// here, under the same context id as their progress record.
        /// </summary>
        private static readonly ConcurrentDictionary<int, ChatActionCallBack> _genericMessCallbacks = new ConcurrentDictionary<int, ChatActionCallBack>();

        private static readonly ConcurrentDictionary<int, ChatActionCallBack<ChatRoom>> _createChatRoomCallbacks =
            new ConcurrentDictionary<int, ChatActionCallBack<ChatRoom>>();

        private static readonly ConcurrentDictionary<int, ChatActionCallBack<List<ChatRoom>>> _getChatRoomCallbacks =
            new ConcurrentDictionary<int, ChatActionCallBack<List<ChatRoom>>>();

        /// <summary>
        /// Shared by _GetRoom and _UpdateRoom because both complete through _updateRoomCallback and
        /// HandleUpdateRoomCallback.
        /// </summary>
        private static readonly ConcurrentDictionary<int, ChatActionCallBack<ChatRoom>> _chatRoomCallbacks = new ConcurrentDictionary<int, ChatActionCallBack<ChatRoom>>();

        private static readonly ConcurrentDictionary<int, ChatActionCallBack<ChatRoomMessage>> _sendRoomMessCallbacks =
            new ConcurrentDictionary<int, ChatActionCallBack<ChatRoomMessage>>();

        private static readonly ConcurrentDictionary<int, ChatActionCallBack<MessageList<ChatRoomMessage>>> _getRoomMessCallbacks =
            new ConcurrentDictionary<int, ChatActionCallBack<MessageList<ChatRoomMessage>>>();

        private static readonly ConcurrentDictionary<int, ChatActionCallBack> _setRoomVisCallbacks = new ConcurrentDictionary<int, ChatActionCallBack>();

        private static readonly ConcurrentDictionary<int, ChatActionCallBack> _setVisibleRoomPositionCallbacks =
            new ConcurrentDictionary<int, ChatActionCallBack>();

        private static readonly ConcurrentDictionary<int, ChatActionCallBack<ChatRoom>> _openChatRoomCallbacks =
            new ConcurrentDictionary<int, ChatActionCallBack<ChatRoom>>();

        /// <summary>
        /// Progress records for downloads, stored under the context id of the matching completion
        /// record in _genericMessCallbacks. HandleProgressCallBack gets the same context and uses
        /// it to find them.
        /// </summary>
        private static readonly ConcurrentDictionary<int, ChatFuncCallBack<int, bool>> _progressCallbacks = new ConcurrentDictionary<int, ChatFuncCallBack<int, bool>>();

        private static readonly ConcurrentDictionary<int, ChatActionCallBack<MessageList<MessageSearchResult>>> _getSearchResultsCallbacks =
            new ConcurrentDictionary<int, ChatActionCallBack<MessageList<MessageSearchResult>>>();

        private static readonly ConcurrentDictionary<int, ChatActionCallBack<string>> _sendFeedbackCallbacks = new ConcurrentDictionary<int, ChatActionCallBack<string>>();

        private static readonly ConcurrentDictionary<int, ChatActionCallBack<Bootstrap>> _bootstrapCallbacks =
            new ConcurrentDictionary<int, ChatActionCallBack<Bootstrap>>();

        private const int REQUEST_TIMEOUT_MS = 15000;
        private const int CONNECT_TIMEOUT_MS = 5000;
        #endregion

        #region constructor

        /// <summary>
        /// Builds the shared native client through Init and logs. A failed client creation is only
        /// logged there, so the constructor returns normally and later requests find no client
        /// handle.
        /// </summary>
        public ChatClient(chime_client_t chimeClient, IntPtr chimeServicesHandle, IntPtr configHandle)
        {
            Init(chimeClient, chimeServicesHandle, configHandle);
            LogManager.Instance.LogInfo($"ChatClient:: created and inited", false);
        }

        /// <summary>
        /// The order matters. Delegate fields are assigned before GetCallacksHandle reads them into
        /// the callbacks struct, and that struct must exist before GetMessagingClient, which
        /// receives its pointer. Client creation runs under LockClientHandle so it cannot
        /// interleave with Dispose.
        /// </summary>
        private void Init(chime_client_t chimeClient, IntPtr chimeServicesHandle, IntPtr configHandle)
        {
            // Reset so that a client created after an earlier Dispose accepts requests and events
            // again.
            _disposed = false;
            _chimeClient = chimeClient;
            _chimeServicesHandle = chimeServicesHandle;
            _configHandle = configHandle;

           // Initialize callback handlers
            _messageHandler = ChatClientMessageHandler;
            _messageReceiptHandler = ChatClientMessageReceiptHandler;
            _favoriteConversationsChangeHandler = ChatClientFavoriteListHandler;
            _recentConversationsChangeHandler = ChatClientRecentListHandler;
            _callbacksDestroy = ChatClientEventsCallbackDestroy;

            // Initialize messaging_callbacks_t
            _startConversationCallback = HandleStartConversationCallback;
            _getConversationCallback = HandleGetConversationCallback;
            // An event handler assigned among the completion callbacks; GetCallacksHandle
            // registers it as new_conversation_handler.
            _conversationUpdateHandler = ConversationUpdateHandler;
            _conversationMessageCallback = HandleConversationMessageCallback;
            _conversationMessageListCallback = HandleConversationMessageListCallback;
            _conversationsListCallback = HandleConversationsListCallback;
            _messagingCallback = HandleMessagingCallback;
            _createRoomCallback = HandleCreateRoomCallback;
            _getRoomsCallback = HandleGetRoomsCallback;
            _updateRoomCallback = HandleUpdateRoomCallback;
            _roomMessageCallback = HandleSendRoomMessageCallback;
            _roomMessageListCallback = HandleGetRoomMessagesCallback;
            _setRoomVisibilityCallback = HandleSetRoomVisibilityCallback;
            _setVisibleRoomPositionCallback = HandleSetVisibleRoomPositionCallback;
            _openRoomCallback = HandleOpenRoomCallback;
            _downloadProgressCallback = HandleProgressCallBack;
            _searchResultsCallback = HandleSearchResultsCallback;
            _sendCustomerFeedbackCallback = HandleSendCustomerFeedbackCallback;
            _bootstrapCallback = HandleBootstrapCallback;

            // Need C# callbacks converted to C callbacks
            // have to keep the callbacks handle stored because the garbage collector can collect it causing black wizardry in the native code.
            _callbacksHandle = GetCallacksHandle();

            lock (LockClientHandle)
            {
                // A result of 0 means success. Any other value is only logged, and _client is then
                // left as it was.
                int result = chimeClient.GetMessagingClient(chimeServicesHandle, ref _clientHandle, configHandle, _callbacksHandle);
                if (result == 0)
                {
                    // Copies the native function table into a managed struct so its entries can be
                    // called as delegates.
                    _client = (messaging_client_t)Marshal.PtrToStructure(_clientHandle, typeof(messaging_client_t));
                }
                else
                {
                    // The numeric result goes to the log as a separate argument after the message
                    // text.
                    LogManager.Instance.LogError("Failed to create chime message client: result=", result);
                }
            }
        }


        #endregion

        #region private attribute class

        /// <summary>
        /// Per-request record. ClientHandle is the client handle at creation, Failure is the
        /// caller's error delegate, and Action is the native call itself, kept so CheckForRefresh
        /// can hand it to a token refresh. Subclasses add a success delegate with the payload type
        /// their handler produces.
        /// </summary>
        private class ChatActionCallBackBase
        {
            /// <summary>
            /// Null until the request method assigns it just before running it, and set back to
            /// null after one refresh. A second invalid-token result on the same record therefore
            /// goes to the failure path instead of another refresh.
            /// </summary>
            public Func<int> Action;
            public readonly Action<string, int> Failure;
            /// <summary>
            /// A new Guid per request, folded into the hash so two requests with the same delegates
            /// and UUID usually get different context ids.
            /// </summary>
            protected readonly Guid Id;
            /// <summary>
            /// Copied into the TextMessage or ChatRoomMessage built by the send-message handlers,
            /// so the returned model carries the UUID that was sent.
            /// </summary>
            public readonly string ClientUUID;
            public readonly IntPtr ClientHandle;

            protected ChatActionCallBackBase(IntPtr clientHandle, Action<string, int> failure, Guid guid, string clientUUID)
            {
                ClientHandle = clientHandle;
                Action = null;
                Failure = failure;
                Id = guid;
                ClientUUID = clientUUID;
            }

            /// <summary>
            /// Handlers pass the current static handle. A mismatch means the record was made for a
            /// different native client, for example before a new instance ran Init. The handler
            /// then returns without calling success or failure and leaves the entry in place.
            /// </summary>
            public bool ClientHandleIsSame(IntPtr clientHandle)
            {
                if (ClientHandle == clientHandle)
                {
                    return true;
                }

                LogManager.Instance.LogWarning($"Calling handle {_clientHandle} is not the same as context handle {clientHandle}");
                return false;
            }

            /// <summary>
            /// Only an invalid-session-token status with a stored call triggers a refresh. The
            /// stored call and the failure delegate go to Token.Refresh, and true tells the handler
            /// to stop without removing the entry. Because the stored call passes the same context
            /// id again, a replay completes against this same record.
            /// </summary>
            public bool CheckForRefresh(MESSAGING_RESULT status)
            {
                if (status == MESSAGING_RESULT.CHIME_MESSAGING_ERROR_INVALID_SESSION_TOKEN && Action != null)
                {
                    Token.Refresh(Action, Failure);
                    Action = null;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Combines argument hashes with seed 17 and multiplier 23, skipping nulls; no
            /// arguments give -1. For two values hashing to 5 and 7: 17*23+5 = 396, then 396*23+7 =
            /// 9115. In C#'s default unchecked context the arithmetic wraps on overflow, so the
            /// result may be negative.
            /// </summary>
            protected static int GetArgsHashCode(params Object[] argsArray)
            {
                if (argsArray == null || argsArray.Length == 0)
                {
                    return -1;
                }

                int hash = 17;

                for (int i = 0; i < argsArray.Length; i++)
                {
                    Object value = argsArray[i];
                    if (value != null)
                    {
                        hash = hash * 23 + value.GetHashCode();
                    }
                }

                return hash;
            }
        }

        /// <summary>
        /// Record for requests whose completion has no payload; its success delegate takes no
        /// arguments.
        /// </summary>
        private class ChatActionCallBack : ChatActionCallBackBase
        {
            public readonly Action Success;

            public ChatActionCallBack(IntPtr clientHandle, Action success, Action<string, int> failure, Guid
                guid, string clientUUID = null) : base(clientHandle, failure, guid, clientUUID)
            {
                Success = success;
            }

            /// <summary>
            /// The value returned here is the context id, used as the dictionary key and passed to
            /// native code as a pointer-sized integer.
            /// </summary>
            public override int GetHashCode()
            {
                return GetArgsHashCode(Success, Failure, Id, ClientUUID);
            }
        }

        /// <summary>
        /// Record for requests whose handler passes one decoded value, such as a room, a
        /// conversation list or a message page, to Success.
        /// </summary>
        private class ChatActionCallBack<TSuccess> : ChatActionCallBackBase
        {
            public readonly Action<TSuccess> Success;

            public ChatActionCallBack(IntPtr clientHandle, Action<TSuccess> success, Action<string, int> failure, Guid
                guid, string clientUUID = null) : base(clientHandle, failure, guid, clientUUID)
            {
                Success = success;
            }

            public override int GetHashCode()
            {
                return GetArgsHashCode(Success, Failure, Id, ClientUUID);
            }
        }


        /// <summary>
        /// Record for StartConversation. PtrArgs points at the unmanaged ArrayOfStrings built from
        /// the profile ids and must stay valid until the completion arrives.
        /// </summary>
        private class ChatActionCallBackWithPtr<TSuccess> : ChatActionCallBackBase
        {
            public readonly Action<TSuccess> Success;
            public readonly IntPtr PtrArgs;

            public ChatActionCallBackWithPtr(IntPtr clientHandle, Action<TSuccess> success, Action<string, int> failure, Guid guid, IntPtr ptrArgs,
                string clientUUID = null) : base(clientHandle, failure, guid, clientUUID)
            {
                Success = success;
                PtrArgs = ptrArgs;
                Action = null;
            }

            public override int GetHashCode()
            {
                return GetArgsHashCode(Success, Failure, Id, ClientUUID);
            }
        }

        /// <summary>
        /// Record whose success delegate returns a value; it is used for download progress, where
        /// the returned bool asks for cancellation.
        /// </summary>
        private class ChatFuncCallBack<TSuccess, TResult> : ChatActionCallBackBase
        {
            public readonly Func<TSuccess, TResult> Success;

            public ChatFuncCallBack(IntPtr clientHandle, Func<TSuccess, TResult> success, Action<string, int> failure, Guid
                guid, string clientUUID = null) : base(clientHandle, failure, guid, clientUUID)
            {
                Success = success;
            }

            public override int GetHashCode()
            {
                return GetArgsHashCode(Success, Failure, Id, ClientUUID);
            }
        }

        #endregion
        #region stringarray struct to pass C style string array
        /// <summary>
        /// Marshalled form of a string array: pointerToFirst is an unmanaged array of string
        /// pointers and numberOfStrings is its length. GetIntPtrForStringArray builds it and
        /// FreeStringArray walks it.
        /// </summary>
        public struct ArrayOfStrings
        {
            public IntPtr pointerToFirst;
            public int numberOfStrings;
        }
        #endregion

        /// <summary>
        /// Reads the static handle without the lock. A false result makes request methods skip the
        /// native call silently, so neither ok nor err runs, while the record added beforehand
        /// stays in its dictionary until Dispose.
        /// </summary>
        private static bool TryGetClientHandle(out IntPtr handle)
        {
            if (_clientHandle != IntPtr.Zero)
            {
                handle = _clientHandle;
                return true;
            }

            // Unexpected error if we get here.
            handle = IntPtr.Zero;
            return false;
        }

        #endregion

        #region BootStrap 
        /// <summary>
        /// Template for the async requests below. Create the record with the current handle and add
        /// it under its hash; then, only if a client exists and the client is not disposed, store
        /// and run the native call. A failed TryAdd returns without calling ok or err. The native
        /// call returns at once, and the decoded rooms, favorites and recent conversations arrive
        /// later in HandleBootstrapCallback.
        /// </summary>
        private static void _BootStrap(visibility_t visibility, Action<Bootstrap> ok, Action<string, int> err)
        {
            var boodstrapCb = new ChatActionCallBack<Bootstrap>(_clientHandle, ok, err, Guid.NewGuid());
            int contextId = boodstrapCb.GetHashCode();
            if (!_bootstrapCallbacks.TryAdd(contextId, boodstrapCb))
            {
                LogManager.Instance.LogError("ChatClient::Bootstrap - Could not add bootstrap callbacks dictionary.");
                return;
            }

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                LogManager.Instance.LogInfo("ChatClient::Bootstrap -bootstrapping...");

                // The closure captures the handle and context id, so a replay from CheckForRefresh
                // sends the same context and finds this record.
                boodstrapCb.Action = () => _client.BootstrapAsync(handle, visibility, 100, _bootstrapCallback, (IntPtr)contextId);
                // Only the synchronous return is checked here. A non-OK code goes to err through
                // HandleResult before this method returns.
                HandleResult(boodstrapCb.Action(), boodstrapCb.Failure);
            }
        }

        #endregion

        #region conversation subscribe/unsubscribe

        /// <summary>
        /// Synchronous call with no callback record. HandleResult gets no failure delegate, so a
        /// non-OK code other than NOT_IMPLEMENTED throws ApplicationException to the caller. An
        /// empty id only logs a warning.
        /// </summary>
        private static void _OpenConversation(string conversationId)
        {
            LogManager.Instance.LogInfo("ChatClient::OpenConversation - Subscribing conversation ", conversationId, " to Jugg notifications...");
            if (string.IsNullOrEmpty(conversationId))
            {
                LogManager.Instance.LogWarning("ChatClient::OpenConversation - Cancelling request, the conversation ID is empty.");
                return;
            }

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                HandleResult(_client.OpenConversation(handle, conversationId), null);
            }
        }

        /// <summary>
        /// Mirror of _OpenConversation, with the same validation and the same throwing behaviour on
        /// a native error.
        /// </summary>
        private static void _CloseConversation(string conversationId)
        {
            LogManager.Instance.LogInfo("ChatClient::CloseConversation - Unsubscribing conversation ", conversationId, " from Jugg notifications...");
            if (string.IsNullOrEmpty(conversationId))
            {
                LogManager.Instance.LogWarning("ChatClient::CloseConversation - Cancelling request, the conversation ID is empty.");
                return;
            }

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                HandleResult(_client.CloseConversation(handle, conversationId), null);
            }
        }

        /// <summary>
        /// Unlike the conversation variants, this passes a failure delegate that only logs, so a
        /// native error here is not thrown.
        /// </summary>
        private static void _CloseRoom(string roomId)
        {
            LogManager.Instance.LogInfo("ChatClient::CloseRoom - Unsubscribing room ", roomId, " from Jugg...");

            if (string.IsNullOrEmpty(roomId))
            {
                LogManager.Instance.LogWarning("ChatClient::CloseRoom - Cancelling request, the room ID is empty.");
                return;
            }

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                HandleResult(_client.CloseRoom(handle, roomId),
                    (error, code) =>
                    {
                        LogManager.Instance.LogError($"Failed to close Room {roomId}; error: {code} - {error}");
                    }
                );
            }
        }

        /// <summary>
        /// Maps a synchronous native return to an outcome. OK and NOT_IMPLEMENTED return quietly;
        /// any other code is logged with its number and enum name, then passed to failure with the
        /// original integer or, with no failure delegate, thrown as ApplicationException. For async
        /// requests failure is the caller's err, so err can run before the request method returns.
        /// </summary>
        private static void HandleResult(int result, Action<string, int> failure = null)
        {
            var status = (MESSAGING_RESULT) result;

            switch (status)
            {
                case MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK:
                case MESSAGING_RESULT.CHIME_MESSAGING_ERROR_NOT_IMPLEMENTED:
                    return;
            }

            string error =
                $"Error while executing Chat Client call... Error Code {result.ToString()} - {status}.";
            LogManager.Instance.LogError(error);
            if (failure != null)
            {
                failure(error, result);
            } 
            else
            {
                throw new ApplicationException(error);
            }
        }
        #endregion 

        #region methods for managing rooms

        /// <summary>
        /// Forwards to _GetRooms with the visible filter; the completion arrives in
        /// HandleGetRoomsCallback.
        /// </summary>
        public void _GetVisibleRooms(Action<List<ChatRoom>> ok, Action<string, int> err)
        {
            _GetRooms(visibility_query_states.visible, ok, err);
        }

        /// <summary>
        /// Completes through HandleMessagingCallback, which calls ok with no payload. The room id
        /// is not validated.
        /// </summary>
        private static void _DeleteRoom(string roomId, Action ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack(_clientHandle, ok, err, Guid.NewGuid());
            int contextId = cb.GetHashCode();
            if (!_genericMessCallbacks.TryAdd(contextId, cb))
            {
                LogManager.Instance.LogError("ChatClient::DeleteRoom - Could not add to messaging callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo("ChatClient::DeleteRoom - Deleting room ", roomId, "...");
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.DeleteRoomAsync(handle, roomId, _messagingCallback, (IntPtr)contextId);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Same pattern as _DeleteRoom, with the profile id of the member to add.
        /// </summary>
        private static void _AddMemberToRoom(string roomId, string profileId, Action ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack(_clientHandle, ok, err, Guid.NewGuid());
            int contextId = cb.GetHashCode();
            if (!_genericMessCallbacks.TryAdd(contextId, cb))
            {
                LogManager.Instance.LogError("ChatClient::AddMemberToRoom - Could not add to messaging callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo($"ChatClient::AddMemberToRoom - Adding member {profileId} to room {roomId}...");
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.AddMemberToRoomAsync(handle, roomId, profileId, _messagingCallback, (IntPtr)contextId);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// role is passed through unchanged to the native membership update; the completion comes
        /// through HandleMessagingCallback.
        /// </summary>
        private static void _UpdateMembershipInRoom(string roomId, string profileId, room_membership_role_t role, Action ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack(_clientHandle, ok, err, Guid.NewGuid());
            int contextId = cb.GetHashCode();
            if (!_genericMessCallbacks.TryAdd(contextId, cb))
            {
                LogManager.Instance.LogError("ChatClient:: Could not add to messaging callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo($"ChatClient:: Upading membership of {profileId} in room {roomId}...");

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () =>
                    _client.UpdateRoomMembershipAsync(handle, roomId, profileId, role, _messagingCallback, (IntPtr)contextId);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// The log line sits inside the handle check, so nothing is logged when there is no client.
        /// </summary>
        private static void _RemoveMembershipInRoom(string roomId, string profileId, Action ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack(_clientHandle, ok, err, Guid.NewGuid());
            int contextId = cb.GetHashCode();
            if (!_genericMessCallbacks.TryAdd(contextId, cb))
            {
                LogManager.Instance.LogError("ChatClient::RemoveMembershipInRoom - Could not add to messaging callbacks dictionary.");
                return;
            }

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                LogManager.Instance.LogInfo($"ChatClient::RemoveMembershipInRoom - Removing member {profileId} from room {roomId}...");

                cb.Action = () =>
                    _client.RemoveMembershipInRoomAsync(handle, roomId, profileId, _messagingCallback, (IntPtr)contextId);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Completes through HandleOpenRoomCallback, which passes the opened room to ok.
        /// </summary>
        private static void _OpenRoom(string roomId, Action<ChatRoom> ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack<ChatRoom>(_clientHandle, ok, err, Guid.NewGuid());
            int contextId = cb.GetHashCode();
            if (!_openChatRoomCallbacks.TryAdd(contextId, cb))
            {
                LogManager.Instance.LogError("ChatClient::OpenRoom - Could not add to open room callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo("ChatClient:: Subscribing room ", roomId, " to Jugg notifications...");
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.OpenRoomAsync(handle, roomId, _openRoomCallback, (IntPtr)contextId);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Synchronous and without a failure delegate, so a native error throws to the caller. An
        /// empty id returns after a warning.
        /// </summary>
        private static void _SetTypingIndicatorOn(string conversationId)
        {
            LogManager.Instance.LogInfo("ChatClient::SetTypingIndicatorOn - calling sdk SetTypingIndicatorOn for conversation ", conversationId);

            if (string.IsNullOrEmpty(conversationId))
            {
                LogManager.Instance.LogWarning("ChatClient::SetTypingIndicatorOn - cancelling request, the conversation ID is empty.");
                return;
            }

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                HandleResult(_client.SetTypingIndicatorOn(handle, conversationId), null);
            }
        }

        /// <summary>
        /// Counterpart of _SetTypingIndicatorOn, with the same validation and error behaviour.
        /// </summary>
        private static void _SetTypingIndicatorOff(string conversationId)
        {
            LogManager.Instance.LogInfo("ChatClient::SetTypingIndicatorOff - calling sdk SetTypingIndicatorOff for conversation ", conversationId);

            if (string.IsNullOrEmpty(conversationId))
            {
                LogManager.Instance.LogWarning("ChatClient::SetTypingIndicatorOff - cancelling request, the conversation ID is empty.");
                return;
            }

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                HandleResult(_client.SetTypingIndicatorOff(handle, conversationId), null);
            }
        }

        /// <summary>
        /// Callers pass a zero-based position and the native call receives it plus one, so 0
        /// becomes 1 and 4 becomes 5. uint.MaxValue wraps to 0 in the default unchecked context.
        /// The log line shows the shifted value.
        /// </summary>
        private static void _SetVisibleRoomPosition(string roomId, uint position, Action ok, Action<string, int> err)
        {
            position = position + 1;
            var cb = new ChatActionCallBack(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_setVisibleRoomPositionCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::SetVisibleRoomPosition Could not add to Visible room callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo($"ChatClient::SetVisibleRoomPosition Updating the position of the room {roomId} to {position}...");

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () =>
                    _client.SetVisibleRoomPositionAsync(handle, roomId, position, _setVisibleRoomPositionCallback, (IntPtr)contextid);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Completes through HandleMessagingCallback with a parameterless ok.
        /// </summary>
        private static void _SetConversationVisibility(string convId, visibility_t visibility, Action ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_genericMessCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::SetConversationVisibility - Could not add to messaging callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo($"ChatClient::SetConversationVisibility - Updating visibility option for conversation {convId} to {visibility}...");

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.SetConversationVisibilityAsync(handle, convId, visibility, _messagingCallback, (IntPtr)contextid);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Works in two steps: set the visibility, then fetch the room so ok receives its updated
        /// state. An error in the first step goes to err. An error while fetching the room is only
        /// logged, so in that case the caller gets neither ok nor err.
        /// </summary>
        private static void _ChangeRoomVisibility(string roomId, bool isVisible, Action<ChatRoom> ok, Action<string, int> err)
        {
            var visibility = isVisible ? visibility_t.visible : visibility_t.hidden;

            _SetRoomVisibility(roomId, visibility,
                () =>
                {
                    LogManager.Instance.LogInfo("ChatClient::ChangeRoomVisibility - Successfully marked room ", roomId, "  as ", visibility, "; retrieving the updated room...");

                    _GetRoom(roomId, (updatedRoom) =>
                        {
                            ok(updatedRoom);
                        },
                        (error, code) =>
                        {
                            LogManager.Instance.LogError("ChatClient::ChangeRoomVisibility - Failed to get the room associated with ID ", roomId);
                        });
                },
                (error, code) =>
                {
                    err(error, code);
                });
        }

        /// <summary>
        /// Uses its own dictionary and completion delegate rather than the generic messaging ones,
        /// and completes in HandleSetRoomVisibilityCallback.
        /// </summary>
        private static void _SetRoomVisibility(string roomId, visibility_t visibility, Action ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_setRoomVisCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::SetRoomVisibility - Could not add to room visibility callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo($"ChatClient::SetRoomVisibility - Updating visibility option for room {roomId} to {visibility}...");
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.SetRoomVisibilityAsync(handle, roomId, visibility, _setRoomVisibilityCallback, (IntPtr)contextid);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Full maps to always_notify, Muted to never_notify and OnlyDirect to direct_only_notify.
        /// Any other value keeps the never_notify default.
        /// </summary>
        private static notification_preferences_options_t _GetNotificationOption(ConversationMuteOption muteOption)
        {
            var notifOption = notification_preferences_options_t.never_notify;

            if (muteOption == ConversationMuteOption.Full)
            {
                notifOption = notification_preferences_options_t.always_notify;
            }
            else if (muteOption == ConversationMuteOption.Muted)
            {
                notifOption = notification_preferences_options_t.never_notify;
            }
            else if (muteOption == ConversationMuteOption.OnlyDirect)
            {
                notifOption = notification_preferences_options_t.direct_only_notify;
            }

            return notifOption;
        }

        /// <summary>
        /// The mapped option is passed for both preference arguments of the native call. The
        /// mapping runs before the TryAdd, though its result is used only after it.
        /// </summary>
        private static void _UpdateConversationMuteOption(string convID, ConversationMuteOption muteOption, Action succeeded, Action<string, int> error)
        {
            var cb = new ChatActionCallBack(_clientHandle, succeeded, error, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            var notifOption = _GetNotificationOption(muteOption);

            if (!_genericMessCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::UpdateConversationMuteOption - Could not add to messaging callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo($"ChatClient::UpdateConversationMuteOption - Updating notification preference to {muteOption} for conversation {convID}...");

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.SetConversationNotificationPreferencesAsync(handle, convID, notifOption, notifOption, _messagingCallback, (IntPtr)contextid);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Room counterpart of _UpdateConversationMuteOption, with the same mapping and the same
        /// option in both arguments.
        /// </summary>
        private static void _UpdateRoomMuteOption(string roomID, ConversationMuteOption muteOption, Action succeeded, Action<string, int> error)
        {
            var cb = new ChatActionCallBack(_clientHandle, succeeded, error, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            var notifOption = _GetNotificationOption(muteOption);

            if (!_genericMessCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::UpdateRoomMuteOption - Could not add to messaging callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo($"ChatClient::UpdateRoomMuteOption - Updating notification preference to {muteOption} for room {roomID}...");

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.SetRoomNotificationPreferencesAsync(handle, roomID, notifOption, notifOption, _messagingCallback, (IntPtr)contextid);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        #endregion

        #region Read markers

        /// <summary>
        /// messageId is passed to MarkLastMessageReadAsync as the conversation's last read message;
        /// the completion is parameterless.
        /// </summary>
        private static void _MarkMessageRead(string conversationId, string messageId, Action ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_genericMessCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::MarkMessageRead - Could not add to messaging callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo($"ChatClient::MarkMessageRead - Marking message {messageId} for conversation {conversationId} as read...");
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.MarkLastMessageReadAsync(handle, conversationId, messageId, _messagingCallback, (IntPtr)contextid);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Room counterpart of _MarkMessageRead, completing through HandleMessagingCallback.
        /// </summary>
        private static void _MarkRoomMessageRead(string roomId, string messageId, Action ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_genericMessCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::MarkRoomMessageRead - Could not add to messaging callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo($"ChatClient::MarkRoomMessageRead - Marking room message {messageId} as read... Room: {roomId}");
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.MarkLastRoomMessageReadAsync(handle, roomId, messageId, _messagingCallback, (IntPtr)contextid);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        #endregion

        #region methods for managing conversations and favorites

        /// <summary>
        /// Loads the recent list; the decoded conversations reach ok from
        /// HandleConversationsListCallback. ChatClientRecentListHandler calls this when the native
        /// side reports a change without sending the new list.
        /// </summary>
        private static void _GetRecentConversations(Action<List<TextConversation>> ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack<List<TextConversation>>(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_conListCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::GetRecentConversations Could not add to conversation callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo("ChatClient::GetRecentConversations Loading recent conversations...");
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                // A synchronous error is sent to err, so nothing is thrown on the native callback
                // thread when this runs from ChatClientRecentListHandler.
                cb.Action = () => _client.GetConversationsAsync(handle, filter_t.recent_conversations, _conversationsListCallback, (IntPtr)contextid);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Unlike _GetRecentConversations, HandleResult gets no failure delegate here, so a
        /// synchronous native error throws ApplicationException instead of reaching err.
        /// ChatClientFavoriteListHandler and GetPositionInFavorites both call this.
        /// </summary>
        private static void _GetFavoriteConversations(Action<List<TextConversation>> ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack<List<TextConversation>>(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_conListCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::GetFavoriteConversations - Could not add to convresation callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo("ChatClient::GetFavoriteConversations - Loading favorite conversations...");
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.GetConversationsAsync(handle, filter_t.favorite_conversations, _conversationsListCallback, (IntPtr)contextid);
                HandleResult(cb.Action());
            }
        }

        /// <summary>
        /// Marks a favorite through the same native entry point used for unfavoriting; the action
        /// value tells them apart. A synchronous error throws because no failure delegate is
        /// passed.
        /// </summary>
        private static void _MarkConversationFavorite(string conversationId, Action ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_genericMessCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::MarkConversationFavorite - Could not add to messaging callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo("ChatClient::MarkConversationFavorite - Marking conversation ", conversationId, " as favorite...");
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.MarkConversationFavorite(handle, conversationId, (int)recent_favorite_actions.favorite,
                    _messagingCallback, (IntPtr)contextid);
                HandleResult(cb.Action());
            }
        }

        /// <summary>
        /// Same zero-to-one shift as _SetVisibleRoomPosition, so position 0 is sent as 1. The
        /// shifted uint is cast to int for the native call, so values above int.MaxValue become
        /// negative in the default unchecked context.
        /// </summary>
        private static void _SetPositionInFavorites(string conversationId, uint position, Action ok, Action<string, int> err)
        {
            position = position + 1;
            var cb = new ChatActionCallBack(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_genericMessCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::SetPositionInFavorites - Could not add to messaging callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo($"ChatClient::SetPositionInFavorites - Updating the position of the conversation {conversationId} to {position}...");
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.SetConversationPositionInFavorites(handle, conversationId, (int)position, _messagingCallback, (IntPtr)contextid);
                HandleResult(cb.Action());
            }
        }

        /// <summary>
        /// Uses the unfavorite action of the same call _MarkConversationFavorite uses.
        /// </summary>
        private static void _RemoveConversationFromFavorites(string conversationId, Action ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_genericMessCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::RemoveConversationFromFavorites - Could not add to messaging callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo("ChatClient::RemoveConversationFromFavorites - Removing conversation ", conversationId, " from favorites list...");
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.MarkConversationFavorite(handle, conversationId,
                    (int)recent_favorite_actions.unfavorite, _messagingCallback, (IntPtr)contextid);
                HandleResult(cb.Action());
            }
        }

        /// <summary>
        /// Rejects a null or empty array, or any null or whitespace id, by calling err with -1
        /// synchronously. Otherwise the ids are copied to unmanaged memory, and the record keeps
        /// the pointer so HandleStartConversationCallback can free it after success.
        /// </summary>
        private static void _StartConversation(string[] profileIds, Action<TextConversation> ok, Action<string, int> err)
        {
            if (profileIds == null || (profileIds.Length == 0) || profileIds.Any(string.IsNullOrWhiteSpace))
            {
                string error = $"ChatClient::StartConversation - profileIds is null or at least one of the profile id is null";
                LogManager.Instance.LogError(error);
                if (err != null)
                {
                    err(error, -1);
                }

                return;
            }

            // Returns the unmanaged ArrayOfStrings block. The out copy supplies pointerToFirst,
            // which the native call receives together with the array length.
            var ptrProfIds = GetIntPtrForStringArray(profileIds, out var profIds);
            var cb = new ChatActionCallBackWithPtr<TextConversation>(_clientHandle, ok, err, Guid.NewGuid(), ptrProfIds);
            int contextid = cb.GetHashCode();
            if (!_startConCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::StartConversation - Could not add to start callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo("ChatClient::StartConversation - Initiating a conversation between ", profileIds.Length, " contacts...");
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.StartConversationAsync(handle, (uint)profileIds.Length, profIds.pointerToFirst,
                    _startConversationCallback, (IntPtr)contextid);
                // No failure delegate is passed here, so a synchronous native error throws to the
                // caller instead of reaching err.
                HandleResult(cb.Action());
            }
        }

        /// <summary>
        /// Completes in HandleGetConversationCallback. ChatClientMessageHandler uses this to attach
        /// the conversation to an incoming message.
        /// </summary>
        private static void _GetConversation(string conversationID, Action<TextConversation> ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack<TextConversation>(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_updateConversationCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::GetConversation - Could not add to update conversation callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo("ChatClient::GetConversation - Getting the conversation with ID ", conversationID);
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.GetConversationAsync(handle, conversationID, _getConversationCallback, (IntPtr)contextid);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// The query and paging token are passed as UTF-8 buffers and the dates as ISO 8601
        /// strings. max_results defaults to 50. To fetch the following page, pass the next value
        /// from the returned MessageList as next_token.
        /// </summary>
        private static void _Search(string query, string profile_id, string next_token, string type_id,
                                    resource_type_t type,
                                    Action<MessageList<MessageSearchResult>> ok,
                                    Action<string, int> err,
                                    uint max_results = 50,
                                    DateTime? afterDate = null,
                                    DateTime? beforeDate = null)
        {
            var cb = new ChatActionCallBack<MessageList<MessageSearchResult>>(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_getSearchResultsCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::Search - Could not add to Search callbacks dictionary.");
                return;
            }

            // DateTime.MaxValue for afterDate and DateTime.MinValue for beforeDate count as no
            // bound and become null, as does a missing value.
            string createdAfterDate = (afterDate.HasValue && !DateTime.MaxValue.Equals(afterDate.Value)) ? DateHelper.ConvertDateTimeToISO8601(afterDate.Value) : null;
            string createdBeforeDate = (beforeDate.HasValue && !DateTime.MinValue.Equals(beforeDate.Value)) ? DateHelper.ConvertDateTimeToISO8601(beforeDate.Value) : null;

            // A null query throws NullReferenceException here, after the record has been added.
            query = query.Trim();

            LogManager.Instance.LogInfo($"ChatClient::Search - Initiating message search; text size {query.Length}... Type: {type} - conv ID: {type_id}");

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                // The buffers are made inside the stored call, so a replay after token refresh
                // allocates fresh copies. They are freed right after the native call returns, so
                // the native side must have taken what it needs from them by then.
                cb.Action = () =>
                {
                    IntPtr queryPtr = NativeHelper.NativeUtf8FromString(query);

                    IntPtr nextPtr = NativeHelper.NativeUtf8FromString(next_token);

                    int returnValue = _client.SearchAsync(handle,
                                        queryPtr,
                                        profile_id,
                                        createdAfterDate,
                                        createdBeforeDate,
                                        type_id,
                                        type,
                                        max_results,
                                        nextPtr,
                                        _searchResultsCallback, (IntPtr)contextid);

                    Marshal.FreeHGlobal(queryPtr);
                    Marshal.FreeHGlobal(nextPtr);

                    return returnValue;
                };
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Two records share one context id: the completion record in _genericMessCallbacks, whose
        /// hash gives the key, and the progress record in _progressCallbacks. The file path is
        /// passed as a UTF-8 buffer that is freed after the native call returns.
        /// </summary>
        private static void _DownloadConversationAttachment(string conversationID, string messageID, string filePath, Func<int, bool> progressUpdated,Action completed, Action<string, int> failed)
        {
            var cb = new ChatActionCallBack(_clientHandle, completed, failed, Guid.NewGuid());
            var cbProgress = new ChatFuncCallBack<int, bool>(_clientHandle, progressUpdated, failed, Guid.NewGuid());
            // Only cb's hash is used; cbProgress is stored under the same key so both handlers
            // resolve the same context.
            int contextid = cb.GetHashCode();
            if (!_genericMessCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::DownloadConversationAttachment - Could not add to messaging callbacks dictionary.");
                return;
            }

            if (!_progressCallbacks.TryAdd(contextid, cbProgress))
            {
                LogManager.Instance.LogError("ChatClient::DownloadConversationAttachment - Could not add to progress callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo($"ChatClient::DownloadConversationAttachment - Initiating download for conversation {conversationID} - message {messageID} - Path: {filePath}");

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () =>
                {
                    IntPtr filePathPointer = NativeHelper.NativeUtf8FromString(filePath);

                    int retVal = _client.DownloadConversationAttachmentAsync(handle,
                                                    conversationID,
                                                    messageID,
                                                    filePathPointer,
                                                    _messagingCallback,
                                                    _downloadProgressCallback,
                                                    (IntPtr)contextid);

                    Marshal.FreeHGlobal(filePathPointer);
                    return retVal;
                };

                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Same structure as _DownloadConversationAttachment, for a room. The log line records only
        /// whether a path was supplied.
        /// </summary>
        private static void _DownloadRoomAttachment(string roomID, string messageID, string filePath, Func<int, bool> progressUpdated, Action completed, Action<string, int> failed)
        {
            var cb = new ChatActionCallBack(_clientHandle, completed, failed, Guid.NewGuid());
            var cbProgress = new ChatFuncCallBack<int, bool>(_clientHandle, progressUpdated, failed, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_genericMessCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::DownloadRoomAttachment - Could not add to messaging callbacks dictionary.");
                return;
            }

            if (!_progressCallbacks.TryAdd(contextid, cbProgress))
            {
                LogManager.Instance.LogError("ChatClient::DownloadRoomAttachment - Could not add to progress callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo($"ChatClient::DownloadRoomAttachment - Initiating download for Room {roomID} - message {messageID} - Path provided: {!string.IsNullOrWhiteSpace(filePath)}");

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () =>
                {
                    IntPtr filePathPointer = NativeHelper.NativeUtf8FromString(filePath);

                    int retVal = _client.DownloadRoomAttachmentAsync(handle,
                                                    roomID,
                                                    messageID,
                                                    filePathPointer,
                                                    _messagingCallback,
                                                    _downloadProgressCallback,
                                                    (IntPtr)contextid);

                    Marshal.FreeHGlobal(filePathPointer);
                    return retVal;
                };

                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Completes through _updateRoomCallback, the same handler _UpdateRoom uses, and shares
        /// _chatRoomCallbacks with it.
        /// </summary>
        private static void _GetRoom(string roomID, Action<ChatRoom> ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack<ChatRoom>(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_chatRoomCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::GetRoom - Could not add to update room callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo("ChatClient::GetRoom - Getting room ", roomID);
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.GetRoomAsync(handle, roomID, _updateRoomCallback, (IntPtr)contextid);
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// The room_t carrying the name buffer, privacy and type is built inside the stored call,
        /// so a replay rebuilds it. No failure delegate is passed, so a synchronous error throws.
        /// The created room arrives in HandleCreateRoomCallback.
        /// </summary>
        private static void _CreateRoom(string roomName, room_privacy_t roomPrivacy, room_type_t type, Action<ChatRoom> ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack<ChatRoom>(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            
            if (!_createChatRoomCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::CreateRoom - Could not add to create room callbacks dictionary.");
                return;
            }
            
            LogManager.Instance.LogInfo("ChatClient::CreateRoom Creating a new room... Name valid: ", !string.IsNullOrEmpty(roomName));
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () =>
                {
                    room_t room = new room_t();
                    var roomNamePtr = NativeHelper.NativeUtf8FromString(roomName);
                    room.name = roomNamePtr;
                    room.privacy = roomPrivacy;
                    room.type = type;
                    // The struct, with the name pointer inside it, is copied to unmanaged memory
                    // so the native call receives a pointer.
                    var roomPtr = NativeHelper.ConvertStructToPtr(typeof(room_t), room);

                    var retVal = _client.CreateRoomAsync(handle, roomPtr, _createRoomCallback, (IntPtr)contextid);

                    Marshal.FreeHGlobal(roomNamePtr);
                    return retVal;
                };

                HandleResult(cb.Action());
            }
        }

        /// <summary>
        /// Passes the fixed value 100 and a zero pointer alongside the filter and the callback. No
        /// failure delegate is given, so a synchronous error throws. The decoded list arrives in
        /// HandleGetRoomsCallback.
        /// </summary>
        private static void _GetRooms(visibility_query_states visibility, Action<List<ChatRoom>> ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack<List<ChatRoom>>(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_getChatRoomCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::GetRooms - Could not add to Room list callbacks dictionary.");
                return;
            }
            
            LogManager.Instance.LogInfo("ChatClient::GetRooms - Loading rooms... Visibility option: ", visibility);
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () => _client.GetRoomsAsync(handle, visibility, 
                    _getRoomsCallback, 100, IntPtr.Zero, (IntPtr)contextid);

                HandleResult(cb.Action());
            }
        }

        /// <summary>
        /// Same request as the visible and hidden variants, with the all filter.
        /// </summary>
        private static void _GetAllRooms(Action<List<ChatRoom>> ok, Action<string, int> err)
        {
            _GetRooms(visibility_query_states.all, ok, err);
        }

        /// <summary>
        /// Hidden-filter variant of _GetRooms.
        /// </summary>
        private static void _GetHiddenRooms(Action<List<ChatRoom>> ok, Action<string, int> err)
        {
            _GetRooms(visibility_query_states.hidden, ok, err);
        }

        /// <summary>
        /// Builds a room_t from the model and sends it. The completion goes through
        /// HandleUpdateRoomCallback, the same path as _GetRoom, which passes the room as the native
        /// side returns it. No failure delegate is passed, so a synchronous error throws.
        /// </summary>
        private static void _UpdateRoom(ChatRoom chatRoom, Action<ChatRoom> ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack<ChatRoom>(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_chatRoomCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::UpdateRoom - Could not add to room callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo("ChatClient::UpdateRoom - Updating room ", chatRoom.Id, "...");
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                // Privacy is always sent as public_room, whatever the model holds. IsOpen selects
                // invitation by all members or by administrators only, and IsVisible selects visible or hidden.
                cb.Action = () =>
                {
                    // Freed after UpdateRoomAsync returns, like the name buffer in _CreateRoom.
                    IntPtr roomNamePtr = NativeHelper.NativeUtf8FromString(chatRoom.Name);
                    var room = new room_t
                    {
                        room_id = chatRoom.Id,
                        name = roomNamePtr,
                        privacy = room_privacy_t.public_room,
                        invite_preference = chatRoom.IsOpen ? room_invite_preference_t.all_members_invite : room_invite_preference_t.administrators_invite_only,
                        visibility = chatRoom.IsVisible ? visibility_t.visible : visibility_t.hidden
                    };

                    var roomPtr = NativeHelper.ConvertStructToPtr(typeof(room_t), room);

                    var retVal = _client.UpdateRoomAsync(handle, roomPtr, _updateRoomCallback, (IntPtr)contextid);

                    Marshal.FreeHGlobal(roomNamePtr);
                    return retVal;
                };
              
                HandleResult(cb.Action());
            }
        }

        /// <summary>
        /// Only comments, the call's rating (as the audio-quality rating) and an optional file path
        /// are sent. When a file is given, its content type is always application/octet-stream. The
        /// other text arguments are sent as empty UTF-8 strings. The completion handler passes the
        /// SDK's reference id to ok.
        /// </summary>
        private static void _SendCustomerFeedback( string comments, string filePath, Action<string> ok, Action<string, int> err, uint audioQualityRating)
        {
            var cb = new ChatActionCallBack<string>(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_sendFeedbackCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::SendCustomerFeedback - Could not add to room callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo("ChatClient::SendCustomerFeedback...");

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () =>
                { 
                    IntPtr commentsPtr = NativeHelper.NativeUtf8FromString(comments);

                    int retVal = _client.SendCustomerFeedback(handle,
                                                     IntPtr.Zero,
                                                     commentsPtr,
                                                     audioQualityRating,
                                                     NativeHelper.NativeUtf8FromString(""),
                                                     0,
                                                     NativeHelper.NativeUtf8FromString(""),
                                                     string.IsNullOrEmpty(filePath) ? NativeHelper.NativeUtf8FromString("") : NativeHelper.NativeUtf8FromString(filePath),
                                                     string.IsNullOrEmpty(filePath) ? NativeHelper.NativeUtf8FromString("") : NativeHelper.NativeUtf8FromString("application/octet-stream"),
                                                     NativeHelper.NativeUtf8FromString(""),
                                                     _sendCustomerFeedbackCallback,
                                                     (IntPtr)contextid);

                    Marshal.FreeHGlobal(commentsPtr);
                    return retVal;
                };

                HandleResult(cb.Action());
            }
        }

        /// <summary>
        /// Makes three kinds of unmanaged memory: one ANSI copy per string, the pointer array
        /// holding them, and the ArrayOfStrings block returned here.
        /// </summary>
        private static IntPtr GetIntPtrForStringArray(string[] strings, out ArrayOfStrings profIds)
        {
            profIds = new ArrayOfStrings { pointerToFirst = ConvertStringArrayToIntPtr(strings), numberOfStrings = strings.Length };
            var ptrProfIds = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ArrayOfStrings)));
            Marshal.StructureToPtr(profIds, ptrProfIds, false);
            return ptrProfIds;
        }

        /// <summary>
        /// The record carries message.ClientUUID, which HandleConversationMessageCallback copies
        /// into the returned TextMessage. Content and the attachment file name go as UTF-8 buffers
        /// freed after the call; the content type goes as a managed string, null without an
        /// attachment. No failure delegate is passed, so a synchronous error throws.
        /// </summary>
        private static void _SendMessage(TextMessage message, Action<TextMessage> ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack<TextMessage>(_clientHandle, ok, err, Guid.NewGuid(), message.ClientUUID);
            int contextid = cb.GetHashCode();
            if (!_sendMessCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::SendMessage - Could not add to callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo($"ChatClient::SendMessage - Sending a message in the conversation {message.ConversationId}... Attachment included: {message.Attachment != null}");

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () =>
                {
                    IntPtr messageContentPtr = NativeHelper.NativeUtf8FromString(message.Content);

                    IntPtr attachmentPtr = AttachmentPtrFromString(message.Attachment);

                    var retVal = _client.SendConversationMessageAsync(handle, message.ConversationId, messageContentPtr,
                        attachmentPtr, message.Attachment == null ? null : message.Attachment.ContentType, IntPtr.Zero,
                        _conversationMessageCallback, _downloadProgressCallback, (IntPtr)contextid);

                    Marshal.FreeHGlobal(messageContentPtr);
                    Marshal.FreeHGlobal(attachmentPtr);

                    return retVal;
                };

                HandleResult(cb.Action());
            }
        }

        private static void _SendRoomMessage(ChatRoomMessage roomMessage, Action<ChatRoomMessage> ok, Action<string, int> err)
        {
            var cb = new ChatActionCallBack<ChatRoomMessage>(_clientHandle, ok, err, Guid.NewGuid(), roomMessage.ClientUUID);
            int contextid = cb.GetHashCode();
            if (!_sendRoomMessCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::SendRoomMessage - Could not add to callbacks dictionary.");
                return;
            }

            var mentionList = roomMessage.ChatRoomMentions;

            // The loop expects mentions sorted by Offset, non-overlapping and inside the content;
            // otherwise Substring gets a negative length or an out-of-range start and throws
            // ArgumentOutOfRangeException. For content "hi @bo x" and one mention at Offset 3,
            // Length 3, Replacement "<@id>", the result is "hi <@id> x".
            if (mentionList != null && mentionList.Count > 0)
            {
                var newContentBuilder = new StringBuilder();
                int offset = 0;
                string preContent = string.Empty;

                // Apparently the mention positions that are returned from the calculate mention result is the code unit position.
                // That tells me the native SDK is actually using UTF-16 end to end. That means this code that is intended to
                // handle multi-byte UTF-8 isn't going to be handled properly. Therefore I'm going to use C# methods to calculate
                // the mentions. Since C# uses UTF-16 as its string format everything should be good there. I can then pass them
                // to the SDK and hope for the best.
                for (int i = 0; i < mentionList.Count; i++)
                {
                    var mention = mentionList[i];

                    // The text between the previous mention's end and this mention's start; it is
                    // empty when two mentions touch.
                    preContent = roomMessage.Content.Substring(offset, mention.Offset - offset);
                    if (!string.IsNullOrEmpty(preContent))
                    {
                            newContentBuilder.Append(preContent);
                    }

                    newContentBuilder.Append(mention.Replacement);

                    // Moves past the replaced span in the original content, so later mentions'
                    // offsets still refer to the unmodified text.
                    offset = mention.Offset + mention.Length;
                }

                // Add the remaining chars
                newContentBuilder.Append(roomMessage.Content.Substring(offset));
                // The substitution is written back to the caller's message before the client
                // check, so Content changes even if nothing is sent. The stored call reads the
                // substituted text, so a replay does not substitute again.
                roomMessage.Content = newContentBuilder.ToString();
            }

            LogManager.Instance.LogInfo("ChatClient::SendRoomMessage - Sending a message to room ", roomMessage.RoomId, "... Attachment included: ", roomMessage.Attachment != null);
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () =>
                {
                    IntPtr messageContentPtr = NativeHelper.NativeUtf8FromString(roomMessage.Content);

                    IntPtr attachmentPtr = AttachmentPtrFromString(roomMessage.Attachment);

                    var retVal = _client.SendRoomMessageAsync(handle, roomMessage.RoomId, messageContentPtr,
                        attachmentPtr, roomMessage.Attachment == null ? null : roomMessage.Attachment.ContentType,
                        IntPtr.Zero, _roomMessageCallback, _downloadProgressCallback, (IntPtr)contextid);

                    Marshal.FreeHGlobal(messageContentPtr);
                    Marshal.FreeHGlobal(attachmentPtr);

                    return retVal;
                };

                // Unlike _SendMessage, this passes the failure delegate, so a synchronous error
                // reaches err.
                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Returns a UTF-8 copy of the file name, or a zero pointer for no attachment. The caller
        /// frees it, and Marshal.FreeHGlobal ignores a zero pointer.
        /// </summary>
        private static IntPtr AttachmentPtrFromString(Attachment attachment)
        {
            return attachment == null ? IntPtr.Zero : NativeHelper.NativeUtf8FromString(attachment.FileName);
        }

        /// <summary>
        /// Same paging model as _Search: limit defaults to 50 and next takes the token from the
        /// previous page. beforeDate and afterDate use the same no-bound sentinels, and the
        /// completion arrives in HandleConversationMessageListCallback.
        /// </summary>
        private static void _GetMessagesForConversation(string conversationId,
            Action<MessageList<TextMessage>> ok, Action<string, int> err,
            DateTime? beforeDate = null, DateTime? afterDate = null, string next = null, uint limit = 50)
        {
            var cb = new ChatActionCallBack<MessageList<TextMessage>>(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_messListCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::GetMessagesForConversation - Could not add to callbacks dictionary.");
                return;
            }

            string createdAfterDate = (afterDate.HasValue && !DateTime.MaxValue.Equals(afterDate.Value)) ? DateHelper.ConvertDateTimeToISO8601(afterDate.Value) : null;
            string createdBeforeDate = (beforeDate.HasValue && !DateTime.MinValue.Equals(beforeDate.Value)) ? DateHelper.ConvertDateTimeToISO8601(beforeDate.Value) : null;

            LogManager.Instance.LogInfo("ChatClient::GetMessagesForConversation - Retrieving messages for conversation ", conversationId, ", between ", createdBeforeDate, " and ", createdAfterDate);
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () =>
                {
                    var nextPtr = NativeHelper.NativeUtf8FromString(next);

                    var retVal = _client.GetConversationMessagesAsync(handle, conversationId, createdAfterDate, createdBeforeDate, limit, nextPtr,
                        _conversationMessageListCallback, (IntPtr)contextid);

                    Marshal.FreeHGlobal(nextPtr);
                    return retVal;
                };

                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Room counterpart of _GetMessagesForConversation, completing in
        /// HandleGetRoomMessagesCallback.
        /// </summary>
        private static void _GetRoomMessages(string roomId,
            Action<MessageList<ChatRoomMessage>> ok, Action<string, int> err,
            DateTime? beforeDate = null, DateTime? afterDate = null, string next = null, uint limit = 50)
        {
            var cb = new ChatActionCallBack<MessageList<ChatRoomMessage>>(_clientHandle, ok, err, Guid.NewGuid());
            int contextid = cb.GetHashCode();
            if (!_getRoomMessCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("ChatClient::GetRoomMessages - Could not add to callbacks dictionary.");
                return;
            }

            string createdAfterDate = (afterDate.HasValue && !DateTime.MaxValue.Equals(afterDate.Value)) ? DateHelper.ConvertDateTimeToISO8601(afterDate.Value) : null;
            string createdBeforeDate = (beforeDate.HasValue && !DateTime.MinValue.Equals(beforeDate.Value)) ? DateHelper.ConvertDateTimeToISO8601(beforeDate.Value) : null;

            LogManager.Instance.LogInfo("ChatClient::GetRoomMessages - Loading messages for room ", roomId, " between ", createdBeforeDate, " and ", createdAfterDate);

            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                cb.Action = () =>
                {
                    var nextPtr = NativeHelper.NativeUtf8FromString(next);

                    var retVal = _client.GetRoomMessagesAsync(handle, roomId, createdAfterDate, createdBeforeDate, limit, nextPtr,
                        _roomMessageListCallback, (IntPtr)contextid);

                    Marshal.FreeHGlobal(nextPtr);
                    return retVal;
                };

                HandleResult(cb.Action(), cb.Failure);
            }
        }

        /// <summary>
        /// Returned when there is no client. It is shared, so callers must only read it, as
        /// _GetMentions does.
        /// </summary>
        private readonly static List<mention_t> _emptyMentionList = new List<mention_t>();

        /// <summary>
        /// Synchronous: the native call writes a pointer to a mentions_list_t into a
        /// caller-allocated slot. The list holds mentions_count structs laid out one after another
        /// and read by stepping the size of mention_t; with a count of 2, the second is read at the
        /// base plus one struct size.
        /// </summary>
        private static List<mention_t> _CalculateMentions(string roomId, string content)
        {
            if (TryGetClientHandle(out IntPtr handle) && !_disposed)
            {
                var mentionsRet = new List<mention_t>();
                IntPtr listPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)));
                // Zeroing the slot first lets an untouched slot read as zero, which returns an
                // empty list.
                Marshal.WriteIntPtr(listPtr, IntPtr.Zero);
                IntPtr contentPtr = NativeHelper.NativeUtf8FromString(content);

                // A failure is only logged. If the SDK leaves the slot empty, an empty list is
                // returned.
                HandleResult(_client.CalculateMentions(handle, roomId, contentPtr, listPtr), (error, code) =>
                {
                    LogManager.Instance.LogError("ChatClient::CalculateMentions - Failed to get mentions for room ", roomId, $" error: {code} - {error}");
                });

                Marshal.FreeHGlobal(contentPtr);

                var pointer = (IntPtr)Marshal.PtrToStructure(listPtr, typeof(IntPtr));
                if (pointer == IntPtr.Zero)
                {
                    return mentionsRet;
                }
                // The header holds the count and a pointer to the first mention_t.
                var list = (mentions_list_t)Marshal.PtrToStructure(pointer, typeof(mentions_list_t));

                var pMention = list.mentions;

                for (var i = 0; i < (int)list.mentions_count; i++)
                {
                    var mention = (mention_t)Marshal.PtrToStructure(pMention, typeof(mention_t));

                    LogManager.Instance.LogInfo("ChatClient::CalculateMentions - adding mention... - length: ", mention.length,
                        " start position : ", mention.start_index, " , to list of received conversations.");

                    mentionsRet.Add(mention);

                    // Advances by the marshalled struct size, which is the stride of the native
                    // array.
                    pMention = IntPtr.Add(pMention, Marshal.SizeOf(typeof(mention_t)));
                }

                return mentionsRet;
            }

            return _emptyMentionList;
        }

        private static List<ChatRoomMention> _GetMentions(string roomId, string filter = null)
        {
            var retList = new List<ChatRoomMention>();

            LogManager.Instance.LogInfo("ChatClient::GetMentions - Getting mentions for room ", roomId, " ...");

            if (String.IsNullOrEmpty(roomId))
            {
                LogManager.Instance.LogWarning("ChatClient::GetMentions - Cancel request, the room ID is empty");
                return retList;
            }

            List<mention_t> mentions = _CalculateMentions(roomId,$"@{filter ?? string.Empty}");

            retList.AddRange(mentions.Select(ChatRoomMention.CreateInstance));

            return retList;
        }

        /// <summary>
        /// Template for the completion handlers. Look the context up and return if the record is
        /// missing. Stop on a token refresh or a different client handle, and pass a non-OK result
        /// to Failure. Otherwise decode the payload, call Success and then remove the entry. Only
        /// the success path removes it here; a record missing because Dispose cleared it just logs.
        /// </summary>
        private static void HandleOpenRoomCallback(IntPtr room, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_openChatRoomCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("ChatClient::HandleOpenRoomCallback - Unable to retrieve room opening callback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"ChatClient::HandleOpenRoomCallback - Error in open room; error message: {error_message} - code: {result}");
                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            // Copies the native room into a managed struct before building the model from it.
            var retRoom = (room_t)Marshal.PtrToStructure(room, typeof(room_t));
            if (cb.Success != null)
            {
                cb.Success(ChatRoom.CreateInstance(retRoom));
            }

            if (!_openChatRoomCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient::HandleOpenRoomCallback context was not in dictionary.");
                return;
            }
        }

        /// <summary>
        /// Same steps as HandleOpenRoomCallback with no payload; Success takes no arguments.
        /// </summary>
        private static void HandleSetVisibleRoomPositionCallback(MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_setVisibleRoomPositionCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("ChatClient::HandleSetVisibleRoomPositionCallback - Unable to retrieve set visible room position callback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"ChatClient::HandleSetVisibleRoomPositionCallback - Error in set visibile room position; error message: {error_message} - code: {result}");

                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            if (cb.Success != null)
            {
                cb.Success();
            }


            if (!_setVisibleRoomPositionCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient::HandleSetVisibleRoomPositionCallback context was not in dictionary.");
                return;
            }
        }

        /// <summary>
        /// Completes _SetRoomVisibility. On success, _ChangeRoomVisibility's ok then fetches the
        /// updated room.
        /// </summary>
        private static void HandleSetRoomVisibilityCallback(MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_setRoomVisCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("ChatClient::HandleSetRoomVisibilityCallback - Unable to retrieve room visibility callback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"ChatClient::HandleSetRoomVisibilityCallback - Error in set room visibility; error message: {error_message} - code: {result}");
                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            if (cb.Success != null)
            {
                cb.Success();
            }

            if (!_setRoomVisCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient::HandleSetRoomVisibilityCallback - context was not in dictionary.");
                return;
            }
        }

        /// <summary>
        /// On success the native feedback struct is decoded, and only its reference_id, read as
        /// UTF-8, is passed to Success.
        /// </summary>
        private static void HandleSendCustomerFeedbackCallback(IntPtr feedback, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_sendFeedbackCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("ChatClient::HandleSendCustomerFeedbackCallback - Unable to HandleSendCustomerFeedbackCallback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"ChatClient::HandleSendCustomerFeedbackCallback - Error in Send Customer Feedback; error message: {error_message} - code: {result}");
                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            customer_feedback_t retFeedback = (customer_feedback_t)Marshal.PtrToStructure(feedback, typeof(customer_feedback_t));
            string retMessage = NativeHelper.StringFromNativeUtf8(retFeedback.reference_id);

            if (cb.Success != null)
            {
                cb.Success(retMessage);
            }

            if (!_sendFeedbackCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient::HandleSendCustomerFeedbackCallback - context was not in dictionary.");
                return;
            }
        }

        /// <summary>
        /// Completes both _GetRoom and _UpdateRoom. The record type is the same for both, so the
        /// handler cannot tell which request made it.
        /// </summary>
        private static void HandleUpdateRoomCallback(IntPtr roomPtr, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_chatRoomCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("ChatClient::HandleUpdateRoomCallback - Unable to retrieve Room Update callback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"ChatClient::HandleUpdateRoomCallback - Error in create room callback Err Message: {error_message} - code: {result}");
                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            var room = (room_t)Marshal.PtrToStructure(roomPtr, typeof(room_t));

            LogManager.Instance.LogInfo($"ChatClient::HandleUpdateRoomCallback - Updated room; ID: {room.room_id} - members: {room.members_count} - unread msgs: {room.unread_count} - is visible: {room.visibility == visibility_t.visible} - has mentions: {room.unread_mention == 1} ");

            if (cb.Success != null)
            {
                cb.Success(ChatRoom.CreateInstance(room));
            }

            if (!_chatRoomCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient::HandleUpdateRoomCallback - context was not in dictionary.");
                return;
            }
        }

        /// <summary>
        /// Completes _CreateRoom; the created room is decoded and passed to Success.
        /// </summary>
        private static void HandleCreateRoomCallback(IntPtr room, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_createChatRoomCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("Unable to retrieve room creation callback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in create room callback Err Message: {error_message} - code: {result}");
                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            room_t retRoom = (room_t)Marshal.PtrToStructure(room, typeof(room_t));
            if (cb.Success != null)
            {
                cb.Success(ChatRoom.CreateInstance(retRoom));
            }

            if (!_createChatRoomCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient:: context was not in dictionary.");
                return;
            }
        }

        /// <summary>
        /// Shared completion for every request using _messagingCallback. A missing record here is
        /// logged as an error rather than as info.
        /// </summary>
        private static void HandleMessagingCallback(MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_genericMessCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogError("ChatClient:: couldn't get callbacks from context.");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in handle messaging callback Err Message: {error_message} - code: {result}");
                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            if (cb.Success != null)
            {
                cb.Success();
            }

            if (!_genericMessCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient:: context was not in dictionary.");
                return;
            }
        }

        /// <summary>
        /// Completes _SendRoomMessage; the decoded message is given the record's ClientUUID before
        /// Success runs.
        /// </summary>
        private static void HandleSendRoomMessageCallback(IntPtr message, IntPtr request_token, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_sendRoomMessCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogError("ChatClient:: couldn't get c");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in handle messaging callback Err Message: {error_message} - code: {result}");
                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            var roomMessage = (room_message_t)Marshal.PtrToStructure(message, typeof(room_message_t));

            var retMessage = ChatRoomMessage.CreateInstance(roomMessage, cb.ClientUUID);

            if (cb.Success != null)
            {
                cb.Success(retMessage);
            }

            if (!_sendRoomMessCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// Calls Failure and Success without null checks, unlike most handlers, so both delegates
        /// are expected to be non-null.
        /// </summary>
        private static void HandleStartConversationCallback(IntPtr conversation, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_startConCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("Unable to retrieve Start Conversation callback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in start conversation callback Err Message: {error_message} - code: {result}");
                cb.Failure(error_message, (int)result);
                return;
            }

            conversation_t retConversation = (conversation_t)Marshal.PtrToStructure(conversation, typeof(conversation_t));
            // The profile id memory is released only after the completion arrives, so it stays
            // valid for the whole native request.
            TextConversation retConv = TextConversation.CreateInstance(retConversation);

            cb.Success(retConv);
            FreeStringArray(cb.PtrArgs);

            if (!_startConCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// Decodes three lists from three pointers: rooms through GetRoomsFromPtr, and favorites
        /// and recent through GetConversationsFromPtr. Success and Failure are called without null
        /// checks.
        /// </summary>
        private static void HandleBootstrapCallback(IntPtr rooms, IntPtr favorite_conversations, IntPtr recent_conversations, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_bootstrapCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("Unable to retrieve bootstrap callback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in bootstrap callback Err Message: {error_message} - code: {result}");
                cb.Failure(error_message, (int)result);
                return;
            }

            // All three lists are decoded before Success, so the Bootstrap is complete when the
            // caller sees it.
            Bootstrap boot = new Bootstrap();
            boot.Rooms = GetRoomsFromPtr(rooms);
            boot.Favorites = GetConversationsFromPtr(favorite_conversations);
            boot.Recent = GetConversationsFromPtr(recent_conversations);

            cb.Success(boot);

            if (!_bootstrapCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// Completes _GetConversation. Success and Failure are called without null checks.
        /// </summary>
        private static void HandleGetConversationCallback(IntPtr conversation, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_updateConversationCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("Unable to retrieve Update Conversation callback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in update conversation callback Err Message: {error_message} - code: {result}");
                cb.Failure(error_message, (int)result);
                return;
            }

            conversation_t retConversation = (conversation_t)Marshal.PtrToStructure(conversation, typeof(conversation_t));
            var conv = TextConversation.CreateInstance(retConversation);

            cb.Success(conv);

            if (!_updateConversationCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// The list is decoded only when Success is set, since nothing else uses it.
        /// </summary>
        private static void HandleConversationsListCallback(IntPtr conversation_list, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_conListCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("Unable to retrieve Conversation callback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in conversation list callback Err Message: {error_message} - code: {result}");
                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            if (cb.Success != null)
            {
                var convList = GetConversationsFromPtr(conversation_list);
                cb.Success(convList);
            }

            if (!_conListCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// The TextMessage is built with the record's ClientUUID, so the confirmed message carries
        /// the UUID of the one that was sent.
        /// </summary>
        private static void HandleConversationMessageCallback(IntPtr conversation_message, IntPtr request_token, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_sendMessCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("Unable to retrieve Send Msg callback from the dict...");
                return;
            }


            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in send message to conversation Err Message: {error_message} - code: {result}");
                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            var msg = (conversation_message_t)Marshal.PtrToStructure(conversation_message, typeof(conversation_message_t));

            if (cb.Success != null)
            {
                cb.Success(TextMessage.CreateInstance(msg, cb.ClientUUID));
            }

            if (!_sendMessCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// Completes _GetRooms for any visibility filter, decoding through GetRoomsFromPtr only
        /// when Success is set.
        /// </summary>
        private static void HandleGetRoomsCallback(IntPtr rooms, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_getChatRoomCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("Unable to retrieve GetRoom callback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in message list callback Err Message: {error_message} - code: {result}");
                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            if (cb.Success != null)
            {
                var roomList = GetRoomsFromPtr(rooms);
                cb.Success(roomList);
            }

            if (!_getChatRoomCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient::HandleGetRoomsCallback context was not in dictionary.");
            }
        }

        /// <summary>
        /// Reads a conversations_list_t header and walks its contiguous array of conversation_t by
        /// struct size. A count of 0 yields an empty list; with 3 entries of size S, the reads are
        /// at base, base+S and base+2S.
        /// </summary>
        private static List<TextConversation> GetConversationsFromPtr(IntPtr conversation_list)
        {
            var convList = (conversations_list_t)Marshal.PtrToStructure(conversation_list, typeof(conversations_list_t));
            var ptr = convList.conversations;

            var conversations = new List<TextConversation>();

            LogManager.Instance.LogInfo("ChatClient::GetConversationsFromPtr, received ", convList.conversations_count, " conversations.");

            for (uint i = 0; i < convList.conversations_count; i++)
            {
                var conv = (conversation_t)Marshal.PtrToStructure(ptr, typeof(conversation_t));
                LogManager.Instance.LogInfo($"ChatClient::GetConversationsFromPtr adding conversation conversationId: {conv.conversation_id} isfavorite : {conv.is_favorite} , to list of received conversations.",
                    true);

                conversations.Add(TextConversation.CreateInstance(conv));
                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(conversation_t)));
            }

            return conversations;
        }

        /// <summary>
        /// Same walk as GetConversationsFromPtr, for rooms_list_t and room_t.
        /// </summary>
        private static List<ChatRoom> GetRoomsFromPtr(IntPtr roomsPtr)
        {
            var rooms = (rooms_list_t)Marshal.PtrToStructure(roomsPtr, typeof(rooms_list_t));
            var ptr = rooms.rooms;

            var retList = new List<ChatRoom>();

            LogManager.Instance.LogInfo("Chatclient::GetRoomsFromPtr - received ", rooms.rooms_count, " rooms.");

            for (uint i = 0; i < rooms.rooms_count; i++)
            {
                var room = (room_t)Marshal.PtrToStructure(ptr, typeof(room_t));
                LogManager.Instance.LogInfo($"ChatClient::GetRoomsFromPtr adding roomId: {room.room_id}, to list the list.",
                    true);
                retList.Add(ChatRoom.CreateInstance(room));

                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(room_t)));
            }

            return retList;
        }

        /// <summary>
        /// Fetched messages are built with a null ClientUUID. The page's next token is decoded from
        /// UTF-8 so the caller can pass it to the following request.
        /// </summary>
        private static void HandleConversationMessageListCallback(IntPtr conversation_list, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_messListCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("Unable to retrieve msg list callback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in message list callback Err Message: {error_message} - code: {result}");
                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            var convList = (conversation_messages_list_t)Marshal.PtrToStructure(conversation_list, typeof(conversation_messages_list_t));
            var ptr = convList.messages;

            var messages = new List<TextMessage>();

            LogManager.Instance.LogInfo($"ChatClient:: received {convList.messages_count} messages.");

            for (uint i = 0; i < convList.messages_count; i++)
            {
                var mess = (conversation_message_t)Marshal.PtrToStructure(ptr, typeof(conversation_message_t));
                LogManager.Instance.LogInfo($"ChatClient:: adding message {mess.message_id}, to list of received messages.", true);
                messages.Add(TextMessage.CreateInstance(mess, null));
                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(conversation_message_t)));
            }

            var list = new MessageList<TextMessage>()
            {
                messages = messages,
                next = NativeHelper.StringFromNativeUtf8(convList.next)
            };

            if (cb.Success != null)
            {
                cb.Success(list);
            }

            if (!_messListCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// Room counterpart of HandleConversationMessageListCallback.
        /// </summary>
        private static void HandleGetRoomMessagesCallback(IntPtr messages, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_getRoomMessCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("Unable to retrieve Room msgs callback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in message list callback Err Message: {error_message} - code: {result}");
                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            var msgs = (room_messages_list_t)Marshal.PtrToStructure(messages, typeof(room_messages_list_t));
            var ptr = msgs.messages;

            var retMessages = new List<ChatRoomMessage>();

            LogManager.Instance.LogInfo("ChatClient:: received ", msgs.messages_count, " messages.");

            for (uint i = 0; i < msgs.messages_count; i++)
            {
                var mess = (room_message_t)Marshal.PtrToStructure(ptr, typeof(room_message_t));
                LogManager.Instance.LogInfo("ChatClient:: adding message ", mess.message_id, " to list of received messages.", true);
                retMessages.Add(ChatRoomMessage.CreateInstance(mess, null));
                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(room_message_t)));
            }

            var list = new MessageList<ChatRoomMessage>()
            {
                messages = retMessages,
                next = NativeHelper.StringFromNativeUtf8(msgs.next)
            };

            if (cb.Success != null)
            {
                cb.Success(list);
            }


            if (!_getRoomMessCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// Returns 1 to continue and 0 to cancel, so a success delegate returning true yields 0.
        /// With no record, or no delegate, it returns 1. The long progress value is cast to int
        /// before it reaches the delegate.
        /// </summary>
        private static int HandleProgressCallBack(long progress, IntPtr context)
        {
            bool shouldCancel = false;

            if (!_progressCallbacks.TryGetValue((int)context, out var cb))
            {

                LogManager.Instance.LogInfo("No callback for progress updates defined for context ", context);
            }
            else
            {
                if (cb.Success != null)
                {
                    shouldCancel = cb.Success((int)progress);
                }

                LogManager.Instance.LogInfo("Cancel requested: ", shouldCancel);
            }

            // shouldCancel false gives 1 and true gives 0.
            return shouldCancel == false ? 1 : 0;

        }

        /// <summary>
        /// Decodes search_results_t: count entries of search_message_result_t, plus a UTF-8 next
        /// token for the following page.
        /// </summary>
        private static void HandleSearchResultsCallback(IntPtr results, MESSAGING_RESULT result, string error_message, IntPtr context)
        {
            if (!_getSearchResultsCallbacks.TryGetValue((int)context, out var cb))
            {
                LogManager.Instance.LogInfo("Unable to retrieve search results callback from the dict...");
                return;
            }

            if (cb.CheckForRefresh(result) || !cb.ClientHandleIsSame(_clientHandle))
            {
                return;
            }

            if (result != MESSAGING_RESULT.CHIME_MESSAGING_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in serach results list callback Err Message: {error_message} - code: {result}");
                if (cb.Failure != null)
                {
                    cb.Failure(error_message, (int)result);
                }

                return;
            }

            var searchResults = (search_results_t)Marshal.PtrToStructure(results, typeof(search_results_t));
            var ptr = searchResults.messages;

            var messages = new List<MessageSearchResult>();

            LogManager.Instance.LogInfo("ChatClient:: received ", searchResults.count, "search results.");

            for (uint i = 0; i < searchResults.count; i++)
            {
                var mess = (search_message_result_t)Marshal.PtrToStructure(ptr, typeof(search_message_result_t));
                LogManager.Instance.LogInfo($"ChatClient:: adding message Id: {mess.message_id} type : {mess.parent_type} , to list of search results.", true);
                messages.Add(MessageSearchResult.CreateInstance(mess));
                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(search_message_result_t)));
            }

            var list = new MessageList<MessageSearchResult>()
            {
                messages = messages,
                next = NativeHelper.StringFromNativeUtf8(searchResults.next)
            };

            if (cb.Success != null)
            {
                cb.Success(list);
            }

            if (!_getSearchResultsCallbacks.TryRemove((int)context, out cb))
            {
                LogManager.Instance.LogWarning("ChatClient:: context was not in the search dictionary.");
            }
        }

        /// <summary>
        /// Allocates one pointer slot per string and writes into each the address of an ANSI copy
        /// made by StringToHGlobalAnsi. In a 64-bit process two strings take 16 bytes of slots.
        /// </summary>
        private static IntPtr ConvertStringArrayToIntPtr(string[] strings)
        {
            IntPtr ptr = Marshal.AllocHGlobal(strings.Length * Marshal.SizeOf(typeof(IntPtr)));

            IntPtr arrayWalkerPtr = ptr;

            foreach (string value in strings)
            {
                // Writing an IntPtr with StructureToPtr stores the pointer value itself in the
                // slot.
                Marshal.StructureToPtr(Marshal.StringToHGlobalAnsi(value), arrayWalkerPtr, false);
                arrayWalkerPtr = IntPtr.Add(arrayWalkerPtr, Marshal.SizeOf(typeof(IntPtr)));
            }

            return ptr;
        }

        /// <summary>
        /// Given the block from GetIntPtrForStringArray, frees each non-zero string pointer found
        /// in the array and then the ArrayOfStrings block. A zero context returns at once.
        /// </summary>
        private static void FreeStringArray(IntPtr context)
        {
            if (context == IntPtr.Zero)
            {
                return;
            }

            var profIds = (ArrayOfStrings)Marshal.PtrToStructure(context, typeof(ArrayOfStrings));

            var ptrWalker = profIds.pointerToFirst;

            for (int i = 0; i < profIds.numberOfStrings; i++)
            {
                var val = IntPtr.Zero;
                val = (IntPtr)Marshal.PtrToStructure(ptrWalker, typeof(IntPtr));

                if (val != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(val);
                }

                ptrWalker = IntPtr.Add(ptrWalker, Marshal.SizeOf(typeof(IntPtr)));
            }

            Marshal.FreeHGlobal(context);

        }

        /// <summary>
        /// Registered as new_conversation_handler. It publishes a ConversationUpdateEvent with the
        /// decoded conversation and does not check _disposed.
        /// </summary>
        private static void ConversationUpdateHandler(IntPtr conversation, IntPtr metadata, IntPtr context)
        {
            conversation_t conv = (conversation_t)Marshal.PtrToStructure(conversation, typeof(conversation_t));
            LogManager.Instance.LogInfo("ChatClient::ConversationUpdateHandler: Conversation ", conv.conversation_id, " updated... Is Favorite: ", conv.is_favorite, " -  Unread count: ", conv.unread_count);

            TextConversation ret = TextConversation.CreateInstance(conv);
            EventManager.Instance.Send(new ConversationUpdateEvent { Conversation = ret });
        }

        /// <summary>
        /// Registered as the Destroy entry of the callbacks struct; it does nothing.
        /// </summary>
        private static void ChatClientEventsCallbackDestroy(IntPtr handle)
        {
        }

        /// <summary>
        /// A zero list pointer means the native side reports a change without data, so the list is
        /// fetched with _GetFavoriteConversations and published from its ok. Otherwise the supplied
        /// list is decoded here. Both paths publish FavoriteConversationsChangedEvent.
        /// </summary>
        private static void ChatClientFavoriteListHandler(IntPtr conversations, IntPtr metadata, IntPtr context)
        {
            if (conversations == IntPtr.Zero)
            {
                LogManager.Instance.LogInfo("ChatClient::ChatClientFavoriteListHandler; Favorite list changed, refresh needed...");
                _GetFavoriteConversations((List<TextConversation> favs) =>
                    {
                        var e = new FavoriteConversationsChangedEvent
                        {
                            Conversations = favs
                        };

                        EventManager.Instance.Send(e);
                        LogManager.Instance.LogInfo("ChatClient::ChatClientFavoriteListHandler; updated favorite conversations count: ", favs.Count);
                    },
                    (string error, int code) =>
                    {
                        LogManager.Instance.LogError("ChatClient::ChatClientFavoriteListHandler; failed to get the updated favorite conversations: ", error);
                    });

                return;
            }

            LogManager.Instance.LogInfo("ChatClient::ChatClientFavoriteListHandler; received new favorite list...");
            conversations_list_t convList = (conversations_list_t)Marshal.PtrToStructure(conversations, typeof(conversations_list_t));
            List<TextConversation> retArray = new List<TextConversation>();
            IntPtr ptr = convList.conversations;

            for (uint i = 0; i < convList.conversations_count; i++)
            {
                var conv = (conversation_t)Marshal.PtrToStructure(ptr, typeof(conversation_t));

                retArray.Add(TextConversation.CreateInstance(conv));
                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(conversation_t)));
            }

            var e = new FavoriteConversationsChangedEvent();
            e.Conversations = retArray;

            EventManager.Instance.Send(e);
            LogManager.Instance.LogInfo("ChatClient::ChatClientFavoriteListHandler; updated favorite conversations count: ", convList.conversations_count);
        }

        /// <summary>
        /// Same two paths as ChatClientFavoriteListHandler, for the recent list, publishing
        /// RecentConversationsChangedEvent.
        /// </summary>
        private static void ChatClientRecentListHandler(IntPtr conversations, IntPtr metadata, IntPtr context)
        {
            if (conversations == IntPtr.Zero)
            {
                LogManager.Instance.LogInfo("ChatClient::ChatClientRecentListHandler; Recent list has changed, refresh needed...");
                _GetRecentConversations((List<TextConversation> recents) =>
                    {
                        var e = new RecentConversationsChangedEvent
                        {
                            Conversations = recents
                        };

                        EventManager.Instance.Send(e);
                        LogManager.Instance.LogInfo("ChatClient::ChatClientRecentListHandler; updated recent conversations count: ", recents.Count);
                    },
                    (string error, int code) =>
                    {
                        LogManager.Instance.LogError("ChatClient::ChatClientRecentListHandler; failed to get the updated recent conversations: ", error);
                    });

                return;
            }

            LogManager.Instance.LogInfo("ChatClient::ChatClientRecentListHandler; received new recent list...");
            conversations_list_t convList = (conversations_list_t)Marshal.PtrToStructure(conversations, typeof(conversations_list_t));

            IntPtr ptr = convList.conversations;
            List<TextConversation> retArray = new List<TextConversation>();
            for (uint i = 0; i < convList.conversations_count; i++)
            {
                var conv = (conversation_t)Marshal.PtrToStructure(ptr, typeof(conversation_t));
                retArray.Add(TextConversation.CreateInstance(conv));
                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(conversation_t)));
            }

            var e = new RecentConversationsChangedEvent();
            e.Conversations = retArray;

            EventManager.Instance.Send(e);
            LogManager.Instance.LogInfo("ChatClient::ChatClientRecentListHandler; updated recent conversations count: ", convList.conversations_count);
        }

        /// <summary>
        /// The receipt data travel inside ReceivedMessage, built from the marshalled message, and
        /// Name holds the message id. It does not check _disposed.
        /// </summary>
        private static void ChatClientMessageReceiptHandler(IntPtr message, IntPtr metadataPtr, IntPtr context)
        {
            var mess = (conversation_message_t)Marshal.PtrToStructure(message, typeof(conversation_message_t));
            var metadata = (resource_metadata_t)Marshal.PtrToStructure(metadataPtr, typeof(resource_metadata_t));

            LogManager.Instance.LogInfo($"ChatClient::ChatClientMessageReceiptHandler - Received message receipt for conversation id : {mess.conversation_id}, with message id {mess.message_id}; Del. count: {mess.delivery_count} - Read count: {mess.read_count}", false);

            var evt = new MessageReceiptEvent();

            evt.ReceivedMessage = TextMessage.CreateInstance(mess, null);
            evt.IsNoisy = metadata.is_noisy == 1;
            evt.Sender = mess.sender.profile_id;
            evt.Name = mess.message_id;

            EventManager.Instance.Send(evt);
        }

        /// <summary>
        /// Ignores messages after Dispose. The message model is built right away from the
        /// marshalled copy, but the event is sent only once the conversation fetch succeeds, so a
        /// failed fetch drops the event after a log line.
        /// </summary>
        private static void ChatClientMessageHandler(IntPtr message, IntPtr metadataPtr, IntPtr context)
        {
            if (_disposed)
            {
                LogManager.Instance.LogInfo("ChatClient::ChatClientMessageHandler - ChatClient has been disposed");
                return;
            }

            var mess = (conversation_message_t)Marshal.PtrToStructure(message, typeof(conversation_message_t));
            var metadata = (resource_metadata_t)Marshal.PtrToStructure(metadataPtr, typeof(resource_metadata_t));

            LogManager.Instance.LogInfo(string.Format($"ChatClient::ChatClientMessageHandler - Received message for conversation id : {mess.conversation_id}, with message ID {mess.message_id}; has content: {mess.content != IntPtr.Zero}; disposed: {_disposed}; is new: {mess.is_edited != 1}; is noisy: {metadata.is_noisy == 1}"));

            var messageModel = TextMessage.CreateInstance(mess, null);

            // The closure reads fields of mess and metadata, which are struct copies made above.
            _GetConversation(mess.conversation_id, (conv) =>
            {
                LogManager.Instance.LogInfo("Successfully retrieved the conv associated with the incoming message; conv ID: ", conv.Id, " - Unread count: ", conv.SelfUnreadCount);

                var e = new IncomingChatEvent();

                e.IsNew = (mess.is_edited != 1);
                e.IsNoisy = (metadata.is_noisy == 1);
                e.ReceivedMessage = messageModel;
                e.Conversation = conv;
                e.Sender = mess.sender.profile_id;
                e.Name = mess.message_id;

                EventManager.Instance.Send(e);
            }, (error, code) =>
            {
                LogManager.Instance.LogError($"ChatClient:: Failed to get the conv associated with the received message - Message ID: {mess.message_id} - Conv ID: {mess.conversation_id} - Error: {error} -");
            });
        }

        /// <summary>
        /// Fills _callbacks and marshals it to unmanaged memory. Method groups assigned directly to
        /// fields create delegates that stay reachable through the static struct.
        /// </summary>
        private static IntPtr GetCallacksHandle()
        {
            _callbacks.message_status_event_handler = MessageStatusHandler;

            //Conversations
            _callbacks.conversation_message_handler = _messageHandler;
            _callbacks.new_conversation_handler = _conversationUpdateHandler;
            _callbacks.conversation_message_receipt_handler = _messageReceiptHandler;

            // Checked once, when Init builds the callbacks struct. Without an IdentitySession at
            // that moment, the favorite, recent and visible-room entries are null and those list
            // changes are not reported until a new instance runs Init.
            if (UserManager.Instance.IdentitySession != null)
            {
                //---- favorites
                _callbacks.favorite_conversations_change_handler = _favoriteConversationsChangeHandler;
                _callbacks.recent_conversations_change_handler = _recentConversationsChangeHandler;
                _callbacks.visible_rooms_change_handler = OpenRoomListUpdateEventHandler;
            }
            else
            {
                _callbacks.favorite_conversations_change_handler = null;
                _callbacks.recent_conversations_change_handler = null;
                _callbacks.visible_rooms_change_handler = null;
            }

            //Rooms
            _callbacks.room_deleted_event_handler = RoomRemovedEventHandler;
            _callbacks.room_membership_delete_event_handler = RoomMemberRemovedEventHandler;
            _callbacks.room_message_event_handler = RoomMessageEventHandler;
            _callbacks.room_update_event_handler = RoomUpdateEventHandler;

            //typing
            _callbacks.conversation_typing_indicator_on_handler = typingIndicatorOnHandler;
            _callbacks.conversation_typing_indicator_off_handler = typingIndicatorOffHandler;
             
            // Points at ChatClientEventsCallbackDestroy, which has an empty body.
            _callbacks.Destroy = _callbacksDestroy;

            _LogCallbacks(_callbacks);

            // ConvertStructToPtr turns each delegate field into a function pointer inside the
            // unmanaged copy returned here.
            return NativeHelper.ConvertStructToPtr(typeof(event_callbacks_t), _callbacks);
        }

        /// <summary>
        /// Logs the function pointer of each delegate field on a background thread, off the Init
        /// path.
        /// </summary>
        private static void _LogCallbacks(event_callbacks_t callbacks)
        {
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;

                foreach (var fi in typeof(event_callbacks_t).GetFields())
                {
                    var callback = fi.GetValue(callbacks);
                    if (callback is Delegate)
                    {
                        IntPtr p = Marshal.GetFunctionPointerForDelegate((Delegate)callback);
                        LogManager.Instance.LogInfo($"ChatClient:: callback Name {fi.Name} , callback pointer {p.ToString()}");
                    }
                }
            }).Start();
        }

        /// <summary>
        /// An invalid session token triggers Token.Refresh with no stored call and no failure
        /// delegate, so nothing is replayed here. Other statuses are only logged.
        /// </summary>
        private static void MessageStatusHandler(MESSAGING_RESULT result, string status_message, IntPtr context)
        {
            LogManager.Instance.LogInfo("ChatClient::MessageStatusHandler; Status change notification: ", result, " - ", status_message);
            if (result == MESSAGING_RESULT.CHIME_MESSAGING_ERROR_INVALID_SESSION_TOKEN)
            {
                Token.Refresh(null, null);
            }
        }

        /// <summary>
        /// Publishes RoomUpdatedEvent for any room change pushed by the native side, without
        /// checking _disposed.
        /// </summary>
        private static void RoomUpdateEventHandler(IntPtr roomPtr, IntPtr metaData, IntPtr context)
        {
            var room = (room_t)Marshal.PtrToStructure(roomPtr, typeof(room_t));

            LogManager.Instance.LogInfo($"ChatClient::RoomUpdateEventHandler - received for room ID {room.room_id}; members count: {room.members_count} - unread msgs: {room.unread_count} - is visible: {room.visibility == visibility_t.visible} - has mentions: {room.unread_mention == 1} ", false);

            RoomUpdatedEvent evt = new RoomUpdatedEvent();
            evt.Room = ChatRoom.CreateInstance(room);
            EventManager.Instance.Send(evt);
        }

        /// <summary>
        /// Same zero-pointer rule as the conversation list handlers: zero triggers a fetch of
        /// visible rooms, while a supplied list is decoded here. Both paths publish
        /// OpenRoomsUpdatedEvent.
        /// </summary>
        private static void OpenRoomListUpdateEventHandler(IntPtr roomsPtr, IntPtr metaData, IntPtr context)
        {
            if (roomsPtr == IntPtr.Zero)
            {
                LogManager.Instance.LogInfo("ChatClient::OpenRoomListUpdateEventHandler; Open room list updated, refresh needed...");
                _GetRooms(visibility_query_states.visible, (List<ChatRoom> rooms) =>
                    {
                        var e = new OpenRoomsUpdatedEvent()
                        {
                            Rooms = rooms
                        };
                        EventManager.Instance.Send(e);

                        LogManager.Instance.LogInfo("ChatClient::OpenRoomListUpdateEventHandler; successfully loaded  updated open rooms; count: ", rooms.Count);
                    },
                    (string error, int code) =>
                    {
                        LogManager.Instance.LogError("ChatClient::OpenRoomListUpdateEventHandler; failed to load updated open rooms: ", error);
                    });

                return;
            }

            LogManager.Instance.LogInfo("ChatClient::OpenRoomListUpdateEventHandler; received an updated list of open rooms...");

            var roomList = (rooms_list_t)Marshal.PtrToStructure(roomsPtr, typeof(rooms_list_t));
            var ptr = roomList.rooms;
            var retArray = new List<ChatRoom>();
            for (uint i = 0; i < roomList.rooms_count; i++)
            {
                var room = (room_t)Marshal.PtrToStructure(ptr, typeof(room_t));
                retArray.Add(ChatRoom.CreateInstance(room));
                ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(room_t)));
            }

            OpenRoomsUpdatedEvent e = new OpenRoomsUpdatedEvent();
            e.Rooms = retArray;

            EventManager.Instance.Send(e);
            LogManager.Instance.LogInfo("ChatClient::OpenRoomListUpdateEventHandler; received ", roomList.rooms_count, " rooms.");
        }

        /// <summary>
        /// Room counterpart of ChatClientMessageHandler: it ignores messages after Dispose, and
        /// publishes the event only after _GetRoom succeeds, carrying the fetched room.
        /// </summary>
        private static void RoomMessageEventHandler(IntPtr messagePtr, IntPtr metadataPtr, IntPtr context)
        {
            if (_disposed)
            {
                LogManager.Instance.LogInfo("ChatClient::RoomMessageEventHandler - ChatClient has been disposed");
                return;
            }

            var message = (room_message_t)Marshal.PtrToStructure(messagePtr, typeof(room_message_t));
            var metadata = (resource_metadata_t)Marshal.PtrToStructure(metadataPtr, typeof(resource_metadata_t));

            LogManager.Instance.LogInfo("ChatClient::RoomMessageEventHandler received for room id ", message.room_id, "; message ID: ", message.message_id, "; has content: ", (message.content != IntPtr.Zero), "; disposed: ", _disposed, "; is new: ", (message.is_edited != 1), "; is noisy: {5}", (metadata.is_noisy == 1));

            ChatRoomMessage messageModel = ChatRoomMessage.CreateInstance(message, null);

            _GetRoom(message.room_id, (ChatRoom room) =>
            {
                IncomingChatRoomMessageEvent e = new IncomingChatRoomMessageEvent();
                e.IsNew = (message.is_edited != 1);
                e.IsNoisy = (metadata.is_noisy == 1);
                e.ReceivedMessage = messageModel;
                e.MessageRoom = room;
                e.Sender = message.sender.profile_id;
                e.Name = message.message_id;

                EventManager.Instance.Send(e);

                LogManager.Instance.LogInfo("ChatClient:: Incoming message for room ", message.room_id, "... Message ID: ", message.message_id);
            }, (error, code) =>
            {
                LogManager.Instance.LogError("ChatClient:: Failed to get the room associated with the received message - Message ID: ", message.message_id, " - Room ID: ", message.room_id, " - Error:  ", error);
            });
        }

        /// <summary>
        /// room_deleted_event_handler publishes RoomDeletedEvent, whereas the membership removal
        /// handler below publishes RoomRemovedEvent. The names cross, so check which event a
        /// listener subscribes to.
        /// </summary>
        private static void RoomRemovedEventHandler(IntPtr roomPtr, IntPtr metaData, IntPtr context)
        {
            var room = (room_t)Marshal.PtrToStructure(roomPtr, typeof(room_t));

            LogManager.Instance.LogInfo("ChatClient::RoomRemovedEventHandler received for room id ", room.room_id);

            ChatRoom retRoom = ChatRoom.CreateInstance(room);
            EventManager.Instance.Send(new RoomDeletedEvent { Room = retRoom });
        }

        /// <summary>
        /// Registered as room_membership_delete_event_handler; it publishes RoomRemovedEvent with
        /// the room the native side sent.
        /// </summary>
        private static void RoomMemberRemovedEventHandler(IntPtr roomPtr, IntPtr metaData, IntPtr context)
        {
            var room = (room_t)Marshal.PtrToStructure(roomPtr, typeof(room_t));

            LogManager.Instance.LogInfo("ChatClient::RoomMemberRemovedEventHandler received for room id ", room.room_id);

            ChatRoom retRoom = ChatRoom.CreateInstance(room);
            EventManager.Instance.Send(new RoomRemovedEvent { Room = retRoom });
        }

        /// <summary>
        /// Turns the native typing indicator into a TypingIndicatorOnEvent carrying the
        /// conversation and profile id.
        /// </summary>
        private static void typingIndicatorOnHandler(IntPtr typing_indicator, IntPtr context)
        {
            var typingIndicator = (typing_indicator_t)Marshal.PtrToStructure(typing_indicator, typeof(typing_indicator_t));

            LogManager.Instance.LogInfo("ChatClient::typingIndicatorOn received for Conversation id ", typingIndicator.conversation_id, " and profile Id : ", typingIndicator.profile_id);

            var evt = new TypingIndicatorOnEvent();
            evt.ProfileId = typingIndicator.profile_id;
            evt.ConversationId = typingIndicator.conversation_id;

            EventManager.Instance.Send(evt);
        }

        /// <summary>
        /// Off counterpart of typingIndicatorOnHandler, publishing TypingIndicatorOffEvent.
        /// </summary>
        private static void typingIndicatorOffHandler(IntPtr typing_indicator, IntPtr context)
        {
            var typingIndicator = (typing_indicator_t)Marshal.PtrToStructure(typing_indicator, typeof(typing_indicator_t));

            LogManager.Instance.LogInfo("ChatClient::typingIndicatorOff received for Conversation id ", typingIndicator.conversation_id, " and profile Id : ", typingIndicator.profile_id);

            var evt = new TypingIndicatorOffEvent();
            evt.ProfileId = typingIndicator.profile_id;
            evt.ConversationId = typingIndicator.conversation_id;

            EventManager.Instance.Send(evt);
        }

        /// <summary>
        /// Calls through _client with no handle or disposed check and decodes the returned UTF-8
        /// string.
        /// </summary>
        private static string _GetChatSDKVersion()
        {       
            return NativeHelper.StringFromNativeUtf8(_client.GetVersion());
        }

        /// <summary>
        /// Also has no handle or disposed check; the native value is cast to int.
        /// </summary>
        private static int _GetMaxMessageLength()
        {
            return (int)_client.GetMaxMessageLength();
        }

        #region Dispose

        /// <summary>
        /// Standard dispose pattern: clear the shared state, then keep the finalizer from running.
        /// </summary>
        public void Dispose()
        {
            LogManager.Instance.LogInfo("Disposing Chat Client explicitly...");

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Under the lock, a second call returns early. Clearing the dictionaries means completions
        /// that arrive later find no record and just log. Setting _disposed makes request methods
        /// skip their native call and makes the message handlers drop events; records added after
        /// this get neither ok nor err.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The static state is shared with any newer instance, so the finalizer leaves it alone.
            if (!disposing)
            {
                return;
            }

            //Need locking
            lock (LockClientHandle)
            {
                LogManager.Instance.LogInfo("ChatClient:: acquired lock");

                // Makes repeated Dispose calls, including concurrent ones, harmless: only the
                // first gets past this check.
                if (_disposed)
                {
                    LogManager.Instance.LogInfo("ChatClient:: already disposed, do nothing");
                    return;
                }

                _conListCallbacks.Clear();
                _startConCallbacks.Clear();
                _updateConversationCallbacks.Clear();
                _sendMessCallbacks.Clear();
                _messListCallbacks.Clear();
                _genericMessCallbacks.Clear();
                _createChatRoomCallbacks.Clear();
                _getChatRoomCallbacks.Clear();
                _chatRoomCallbacks.Clear();
                _sendRoomMessCallbacks.Clear();
                _getRoomMessCallbacks.Clear();
                _setRoomVisCallbacks.Clear();
                _setVisibleRoomPositionCallbacks.Clear();
                _openChatRoomCallbacks.Clear();
                _progressCallbacks.Clear();
                _getSearchResultsCallbacks.Clear();
                _sendFeedbackCallbacks.Clear();
                _bootstrapCallbacks.Clear();

                // Set last, inside the lock and after the dictionaries are empty.
                _disposed = true;
                LogManager.Instance.LogInfo("ChatClient:: finish setting disposed to true.");
            }
        }

        /// <summary>
        /// The finalizer does not clear anything, because all the state is static and shared with
        /// any newer instance.
        /// </summary>
        ~ChatClient()
        {
            Dispose(false);
        }

        #endregion
        #endregion

        #region conversation methods
        /// <summary>
        /// Most public methods forward straight to the private static implementation of the same
        /// name; see those for the completion and error rules.
        /// </summary>
        public void StartConversation(string[] profileIds, Action<TextConversation> ok, Action<string, int> err)
        {
            _StartConversation(profileIds, ok, err);
        }

        public void GetConversation(string conversationID, Action<TextConversation> ok, Action<string, int> err)
        {
            _GetConversation(conversationID, ok, err);
        }

        public void SendMessage(TextMessage message, Action<TextMessage> ok, Action<string, int> err)
        {
            _SendMessage(message, ok, err);
        }

        public void GetMessagesForConversation(string conversationId, Action<MessageList<TextMessage>> ok, Action<string, int> err, DateTime? beforeDate = null, DateTime? afterDate = null, string next = null, uint limit = 50)
        {
            _GetMessagesForConversation(conversationId, ok, err, beforeDate, afterDate, next, limit);
        }

        public void GetRecentConversations(Action<List<TextConversation>> ok, Action<string, int> err)
        {
            _GetRecentConversations(ok, err);
        }

        public void MarkConversationFavorite(string conversationId, Action ok, Action<string, int> err)
        {
            _MarkConversationFavorite(conversationId, ok, err);
        }

        public void RemoveConversationFromFavorites(string conversationId, Action ok, Action<string, int> err)
        {
            _RemoveConversationFromFavorites(conversationId, ok, err);
        }

        public void GetFavoriteConversations(Action<List<TextConversation>> ok, Action<string, int> err)
        {
            _GetFavoriteConversations(ok, err);
        }

        public void SetPositionInFavorites(string conversationId, uint position, Action ok, Action<string, int> err)
        {
            _SetPositionInFavorites(conversationId, position, ok, err);
        }

        /// <summary>
        /// The position counts from 1, as SetPositionInFavorites takes it.
        /// </summary>
        public void GetPositionInFavorites(string conversationId, Action<uint> ok, Action<string, int> err)
        {
            // Fetches the favorites and searches them by Id. For favorites [A, B, C] and B,
            // FindIndex gives 1 and ok gets 2. A conversation not in the list reports err with
            // code 0.
            _GetFavoriteConversations(favorites =>
            {
                int index = favorites.FindIndex(conversation => conversation.Id == conversationId);
                if (index < 0)
                {
                    err("ChatClient::GetPositionInFavorites - The conversation is not a favorite", 0);
                    return;
                }
                ok((uint)index + 1);
            }, err);
        }

        public void MarkMessageRead(string conversationId, string messageId, Action ok, Action<string, int> err)
        {
            _MarkMessageRead(conversationId, messageId, ok, err);
        }
        #endregion

        #region Room methods
        public void CreateRoom(string roomName, room_privacy_t roomPrivacy, room_type_t type, Action<ChatRoom> ok, Action<string, int> err)
        {
            _CreateRoom(roomName, roomPrivacy, type, ok, err);
        }

        public void GetAllRooms(Action<List<ChatRoom>> ok, Action<string, int> err)
        {
            _GetAllRooms(ok, err);
        }

        /// <summary>
        /// Calls the instance _GetVisibleRooms, which forwards to _GetRooms with the visible
        /// filter.
        /// </summary>
        public void GetVisibleRooms(Action<List<ChatRoom>> ok, Action<string, int> err)
        {
            _GetVisibleRooms(ok, err);
        }

        public void GetHiddenRooms(Action<List<ChatRoom>> ok, Action<string, int> err)
        {
            _GetHiddenRooms(ok, err);
        }

        public void UpdateRoom(ChatRoom room, Action<ChatRoom> ok, Action<string, int> err)
        {
            _UpdateRoom(room, ok, err);
        }

        /// <summary>
        /// _SendRoomMessage may rewrite roomMessage.Content to substitute mentions before sending.
        /// </summary>
        public void SendRoomMessage(ChatRoomMessage roomMessage, Action<ChatRoomMessage> ok,
            Action<string, int> err)
        {
            _SendRoomMessage(roomMessage, ok, err);
        }

        public void GetRoomMessages(string roomId, Action<MessageList<ChatRoomMessage>> ok, Action<string, int> err, DateTime? beforeDate = null, DateTime? afterDate = null, string next = null, uint limit = 50)
        {
            _GetRoomMessages(roomId, ok, err, beforeDate, afterDate, next, limit);
        }

        /// <summary>
        /// Throws on native errors, as described at _SetTypingIndicatorOn.
        /// </summary>
        public void SetTypingIndicatorOn(string conversationId)
        {
            _SetTypingIndicatorOn(conversationId);
        }

        public void SetTypingIndicatorOff(string conversationId)
        {
            _SetTypingIndicatorOff(conversationId);
        }

        public void SetConversationVisibility(string convId, visibility_t visibility, Action ok, Action<string, int> err)
        {
            _SetConversationVisibility(convId, visibility, ok, err);
        }

        public void ChangeRoomVisibility(string roomId, bool isVisible, Action<ChatRoom> ok, Action<string, int> err)
        {
            _ChangeRoomVisibility(roomId, isVisible, ok, err);
        }

        public void OpenRoom(string roomId, Action<ChatRoom> ok, Action<string, int> err)
        {
            _OpenRoom(roomId, ok, err);
        }

        public void CloseRoom(string roomId)
        {
            _CloseRoom(roomId);
        }

        public void SetVisibleRoomPosition(string roomId, uint position, Action ok, Action<string, int> err)
        {
            _SetVisibleRoomPosition(roomId, position, ok, err);
        }

        public void OpenConversation(string conversationId)
        {
            _OpenConversation(conversationId);
        }

        public void CloseConversation(string conversationId)
        {
            _CloseConversation(conversationId);
        }

        public void AddMemberToRoom(string roomId, string profileId, Action ok, Action<string, int> err)
        {
            _AddMemberToRoom(roomId, profileId, ok, err);
        }

        public void UpdateMembershipInRoom(string roomId, string profileId, room_membership_role_t role, Action ok, Action<string, int> err)
        {
            _UpdateMembershipInRoom(roomId, profileId, role, ok, err);
        }

        public void RemoveMembershipInRoom(string roomId, string profileId, Action ok, Action<string, int> err)
        {
            _RemoveMembershipInRoom(roomId, profileId, ok, err);
        }

        public void DeleteRoom(string roomId, Action ok, Action<string, int> err)
        {
            _DeleteRoom(roomId, ok, err);
        }

        public void GetRoom(string roomID, Action<ChatRoom> ok, Action<string, int> err)
        {
            _GetRoom(roomID, ok, err);
        }

        public void MarkRoomMessageRead(string roomId, string messageId, Action ok, Action<string, int> err)
        {
            _MarkRoomMessageRead(roomId, messageId, ok, err);
        }

        /// <summary>
        /// Synchronous, unlike most members: it returns the list directly instead of through
        /// callbacks.
        /// </summary>
        public List<ChatRoomMention> GetMentions(string roomId, string filter = null)
        {
            return _GetMentions(roomId, filter);
        }
        #endregion

        #region Attachments

        public void DownloadConversationAttachment(string conversationID, string messageID, string filePath, Func<int, bool> progressUpdated, Action completed, Action<string, int> failed)
        {
            _DownloadConversationAttachment(conversationID, messageID, filePath, progressUpdated, completed, failed);
        }

        public void DownloadRoomAttachment(string roomID, string messageID, string filePath, Func<int, bool> progressUpdated, Action completed, Action<string, int> failed)
        {
            _DownloadRoomAttachment(roomID, messageID, filePath, progressUpdated, completed, failed);
        }
        #endregion

        #region Search
        public void Search(string query, string profile_id, string next_token, string type_id,
                                    resource_type_t type,
                                    Action<MessageList<MessageSearchResult>> ok,
                                    Action<string, int> err,
                                    uint max_results = 50,
                                    DateTime? afterDate = null,
                                    DateTime? beforeDate = null)
        {
            _Search(query, profile_id, next_token, type_id, type, ok, err, max_results, afterDate, beforeDate);
        }
        #endregion

        #region Other methods

        /// <summary>
        /// Pass-through with no disposed check.
        /// </summary>
        public string GetChatSDKVersion()
        {
            return _GetChatSDKVersion();
        }

        public int GetMaxMessageLength()
        {
            return _GetMaxMessageLength();
        }

        #endregion

        /// <summary>
        /// audioQualityRating defaults to 0 when the caller leaves it out.
        /// </summary>
        public void SendCustomerFeedback(string comments, string filePath, Action<string> ok, Action<string, int> err, uint audioQualityRating = 0)
        {
            _SendCustomerFeedback(comments, filePath, ok, err, audioQualityRating);
        }

        /// <inheritdoc />
        public void UpdateConversationMuteOption(string convID, ConversationMuteOption muteOption, Action succeeded, Action<string, int> error)
        {
            _UpdateConversationMuteOption(convID, muteOption, succeeded, error);
        }

        /// <inheritdoc />
        public void UpdateRoomMuteOption(string roomID, ConversationMuteOption muteOption, Action succeeded, Action<string, int> error)
        {
            _UpdateRoomMuteOption(roomID, muteOption, succeeded, error);
        }

        /// <summary>
        /// Entry point for the combined initial load; the results arrive once through ok as a
        /// Bootstrap.
        /// </summary>
        public void BootStrap(visibility_t visibility, Action<Bootstrap> ok, Action<string, int> err)
        {
            _BootStrap(visibility, ok, err);
        }
    }
}
