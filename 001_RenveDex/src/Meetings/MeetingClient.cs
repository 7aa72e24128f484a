/*
 * Joins meetings through a native meetings library. Init obtains a native client handle, passing
 * it a table of global callbacks. Each join registers a callback object in a static dictionary
 * under an integer key, and that key travels to native code as the context pointer.
 * JoinMeetingCallback uses the key to find the caller's success and failure delegates, turns the
 * returned native meeting into a model, and removes the entry. When native code reports an invalid
 * session token, the stored call is handed to a token refresh instead of failing. Handles,
 * delegates, the dictionary and the disposed flag are all static, so every instance shares them
 * and the latest Init overwrites them.
 */
using System;
using System.Web;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;

namespace RenveDex.Meetings
{
    public partial class MeetingClient : IMeetingClient, IDisposable
    {
        /// <summary>
        /// Holds what a pending native call needs when its result comes back: the client handle it
        /// was started on, the failure delegate, an id, an optional client UUID, and in Action a
        /// closure that can issue the same native call again.
        /// </summary>
        private class MeetingActionCallBackBase
        {
            /// <summary>
            /// Assigned by the caller after construction, so that CheckForRefresh can run the
            /// native call again after a token refresh; null means no retry is available.
            /// </summary>
            public Func<int> Action;
            public readonly Action<string, int> Failure;
            /// <summary>
            /// _JoinMeeting passes a fresh Guid for each call and it is mixed into the hash, so two
            /// joins with identical delegates still hash differently in practice.
            /// </summary>
            protected readonly Guid Id;

            public readonly string ClientUUID;
            public readonly IntPtr ClientHandle;

            protected MeetingActionCallBackBase(IntPtr clientHandle,
                Action<string, int> failure, Guid guid, string clientUUID)

            {
                ClientHandle = clientHandle;
                Action = null;
                Failure = failure;
                Id = guid;
                ClientUUID = clientUUID;
            }

            /// <summary>
            /// Compares the handle captured when the callback was created with the current one.
            /// Only Init assigns _clientHandle, so a mismatch means a later Init replaced the
            /// client, and the result is dropped after a warning.
            /// </summary>
            public bool ClientHandleIsSame(IntPtr clientHandle)
            {
                if (ClientHandle == clientHandle)
                    return true;
                LogManager.Instance.LogWarning($"Calling handle {_clientHandle} is not the same as context handle {clientHandle}");
                return false;
            }

            /// <summary>
            /// A refresh starts only for an invalid-session-token status while a retry closure is
            /// present. Action is cleared afterward, so a second invalid-token result for the same
            /// entry goes through the normal failure path instead of refreshing again. True tells
            /// the caller to stop handling this result.
            /// </summary>
            public bool CheckForRefresh(MEETINGS_RESULT status)
            {
                if (status == MEETINGS_RESULT.CHIME_MEETING_ERROR_INVALID_SESSION_TOKEN && Action != null)
                {
                    Models.Token.Refresh(Action, Failure);
                    Action = null;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Starts at 17, then computes hash*23 + h for each non-null argument; nulls are
            /// skipped, and a null or empty array gives -1. For hashes 1 and 2: 17*23+1 = 392, then
            /// 392*23+2 = 9018. Large values wrap around in the default unchecked context, so the
            /// result can be negative.
            /// </summary>
            protected static int GetArgsHashCode(params object[] argsArray)
            {
                if (argsArray == null || argsArray.Length == 0)
                    return -1;
                int hash = 17;
                for (var i = 0; i < argsArray.Length; i++)
                {
                    var arg = argsArray[i];
                    if (arg != null)
                        hash = hash * 23 + arg.GetHashCode();
                }

                return hash;
            }
        }

        /// <summary>
        /// Callback for a call whose success delivers no value.
        /// </summary>
        private class MeetingActionCallBack : MeetingActionCallBackBase
        {
            public readonly Action Success;

            public MeetingActionCallBack(IntPtr clientHandle,
                Action success, Action<string, int> failure, Guid guid, string clientUUID = null)
                : base(clientHandle, failure, guid, clientUUID)
            {
                Success = success;
            }

            public override int GetHashCode()
            {
                return GetArgsHashCode(Success, Failure, Id, ClientUUID);
            }
        }

        private class MeetingActionCallBack<TSuccess> : MeetingActionCallBackBase
        {
            public readonly Action<TSuccess> Success;

            public MeetingActionCallBack(IntPtr clientHandle,
                Action<TSuccess> success, Action<string, int> failure, Guid guid, string clientUUID = null)
                : base(clientHandle, failure, guid, clientUUID)
            {
                Success = success;
            }

            /// <summary>
            /// The hash becomes both the dictionary key and the native context value, so it must
            /// not change while the call is pending; every input is a readonly field, which keeps
            /// it fixed.
            /// </summary>
            public override int GetHashCode()
            {
                return GetArgsHashCode(Success, Failure, Id, ClientUUID);
            }
        }

        /// <summary>
        /// Variant that also carries a native pointer in PtrArgs; the pointer takes no part in the
        /// hash.
        /// </summary>
        private class MeetingActionCallBackWithPtr<TSuccess> : MeetingActionCallBackBase
        {

            public readonly Action<TSuccess> Success;
            public readonly IntPtr PtrArgs;

            public MeetingActionCallBackWithPtr(IntPtr clientHandle,
                Action<TSuccess> success, Action<string, int> failure, Guid guid, IntPtr ptrArgs, string clientUUID = null)
                : base(clientHandle, failure, guid, clientUUID)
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
        /// Variant whose success delegate returns a TResult to whoever invokes it.
        /// </summary>
        private class MeetingFuncCallBack<TSuccess, TResult> : MeetingActionCallBackBase
        {
            public readonly Func<TSuccess, TResult> Success;

            public MeetingFuncCallBack(IntPtr clientHandle,
                Func<TSuccess, TResult> success, Action<string, int> failure, Guid guid, string clientUUID = null)
                : base(clientHandle, failure, guid, clientUUID)
            {
                Success = success;
            }

            public override int GetHashCode()
            {
                return GetArgsHashCode(Success, Failure, Id, ClientUUID);
            }
        }
        /// <summary>
        /// Static, so disposing any instance marks the shared client disposed. _JoinMeeting checks
        /// the flag before issuing native calls, and Init clears it again.
        /// </summary>
        private static volatile bool _disposed = false;

        /// <summary>
        /// Serializes handle creation in Init with the check-and-set of the disposed flag in
        /// Dispose.
        /// </summary>
        private static readonly object LockClientHandle = new object();

        #region Meetings callbacks

        /// <summary>
        /// Pending joins keyed by the callback's hash. An entry leaves after a successful result,
        /// when the join cannot start, or when Dispose clears the dictionary.
        /// </summary>
        private static readonly ConcurrentDictionary<int, MeetingActionCallBack<Models.Meeting>> _joinCallbacks =
            new ConcurrentDictionary<int, MeetingActionCallBack<Models.Meeting>>();

        /// <summary>
        /// Sequential layout keeps the pointer and the count in declaration order when marshalled
        /// to native memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ArrayOfStrings
        {
            public IntPtr pointerToFirst;
            public int numberOfStrings;
        }
        #endregion

        #region Handles to chime structures

        private static ChimeServices.chime_client_t _chimeClient;
        private static IntPtr _chimeServicesHandle;
        private static IntPtr _configHandle;
        private static meeting_client_t _client;
        private static IntPtr _clientHandle;
        private static IntPtr _callbacksHandle;
        #endregion

        #region Timeout constants
        private const int REQUEST_TIMEOUT_MS = 15000;
        private const int CONNECT_TIMEOUT_MS = 5000;
        #endregion 
        #region static Callbacks

        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable and is not
        /// collected while native code may still call it.
        /// </summary>
        private static meeting_callback_t _joinMeetingCallback;
        /// <summary>
        /// Built once from static methods and stored in static readonly fields for the same reason:
        /// native code receives pointers to them through the callback structs.
        /// </summary>
        static readonly meetings_status_callback_t meetingsStatusCallback = MeetingsStatusCallback;
        static readonly meetings_status_callback_t MeetingGlobalStatusHandler = MeetingGlobalStatusCallback;
        static readonly meetings_upgrade_required_callback_t MeetingUpdateRequiredHandler = MeetingUpdateRequiredCallback;
        #endregion

        #region Constructor, and init /dispose

        public MeetingClient(ChimeServices.chime_client_t chimeClient, IntPtr chimeServicesHandle, IntPtr configHandle)
        {
            Init(chimeClient, chimeServicesHandle, configHandle);

            LogManager.Instance.LogInfo("MeetingClient:: created and inited");
        }

        /// <summary>
        /// The callback table is built before the lock is taken. Inside the lock, GetMeetingsClient
        /// writes the new handle into _clientHandle; on a non-zero result the error is logged and
        /// _client is not assigned.
        /// </summary>
        void Init(ChimeServices.chime_client_t chimeClient, IntPtr chimeServicesHandle, IntPtr configHandle)
        {
            // Resets the shared flag, so constructing a new client allows joins again after an
            // earlier Dispose.
            _disposed = false;

            _chimeClient = chimeClient;
            _chimeServicesHandle = chimeServicesHandle;
            _configHandle = configHandle;
            _joinMeetingCallback = JoinMeetingCallback;

            _callbacksHandle = GetCallacksHandle();
            lock (LockClientHandle)
            {
                var result = _chimeClient.GetMeetingsClient(_chimeServicesHandle, ref _clientHandle, _configHandle, _callbacksHandle);
                if (result != 0)
                {
                    LogManager.Instance.LogError(@"Failed to create chime meeting client: result=", result);
                    return;
                }
                // Copies the native structure at the handle into _client; _JoinMeeting calls
                // JoinMeetingAsync on this copy.
                _client = (meeting_client_t)Marshal.PtrToStructure(_clientHandle, typeof(meeting_client_t));
            }

        }

        /// <summary>
        /// Invoked by native code when a join finishes. context carries the int key set in
        /// _JoinMeeting; an unknown key, for example after Dispose cleared the dictionary, is only
        /// logged.
        /// </summary>
        private void JoinMeetingCallback(IntPtr meeting, MEETINGS_RESULT result, string error_message,
            IntPtr context)
        {
            LogManager.Instance.LogInfo("Join meeting callback executes");

            MeetingActionCallBack<Models.Meeting> callback;
            if (!_joinCallbacks.TryGetValue(context.ToInt32(), out callback))
            {
                LogManager.Instance.LogInfo("Unable to retrieve join meeting callback from the dict...");
                return;
            }

            // On a refresh the entry stays in the dictionary, and the repeated call passes the
            // same context, so its result finds the entry again.
            if (callback.CheckForRefresh(result) || !callback.ClientHandleIsSame(_clientHandle))
                return;

            if (result != MEETINGS_RESULT.CHIME_MEETING_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in join meeting callback Err Message: {error_message} - code: {result}");
                callback.Failure(error_message, (int)result);
                return;
            }
            // A success without a meeting pointer still reaches the caller, as an empty Meeting.
            if (meeting != IntPtr.Zero)
            {
                var singleMeeting = (meeting_t)Marshal.PtrToStructure(meeting, typeof(meeting_t));
                callback.Success(Models.Meeting.CreateInstance(singleMeeting));
            }
            else
                callback.Success(new Models.Meeting());
            // The entry is removed after Success has run; if it is already gone, only a warning is
            // logged.
            if (!_joinCallbacks.TryRemove(context.ToInt32(), out callback))
            {
                LogManager.Instance.LogWarning("MeetingClient:: context was not in dictionary.");
                return;
            }
        }

        /// <summary>
        /// Builds a client config whose upgrade check interval is CONNECT_TIMEOUT_MS (5000 ms) and
        /// copies it to unmanaged memory through NativeHelper.
        /// </summary>
        static IntPtr GetConfigHandle()
        {
            var configStruct = new meetings_client_config_t()
            {
                upgrade_check_interval_ms = CONNECT_TIMEOUT_MS,

            };
            return NativeHelper.ConvertStructToPtr(typeof(ChimeServices.chime_event_callbacks_t), configStruct);
        }

        /// <summary>
        /// Copies the global callback table to unmanaged memory with a zero context; its handlers
        /// are the static readonly delegates.
        /// </summary>
        static IntPtr GetCallacksHandle()
        {
            var strct = new meetings_global_event_callbacks_t
            {
                context = IntPtr.Zero,
                status_handler = MeetingGlobalStatusHandler,
                upgrade_required_handler = MeetingUpdateRequiredHandler
            };
            return NativeHelper.ConvertStructToPtr(typeof(meetings_global_event_callbacks_t), strct);
        }

        static bool TryGetClientHandle(out IntPtr handle)
        {
            if (_clientHandle != IntPtr.Zero)
            {
                handle = _clientHandle;
                return true;
            }
            handle = IntPtr.Zero;
            return false;
        }

        /// <summary>
        /// OK and NOT_IMPLEMENTED both count as success and return silently. Any other code is
        /// logged, then passed to failure when one is given, otherwise thrown as
        /// ApplicationException. So a failing result with a null err throws out of the join method.
        /// </summary>
        static void HandleResult(int result, Action<string, int> failure = null)
        {
            var status = (MEETINGS_RESULT)result;
            switch (status)
            {
                case MEETINGS_RESULT.CHIME_MEETING_ERROR_OK:
                case MEETINGS_RESULT.CHIME_MEETING_ERROR_NOT_IMPLEMENTED:
                    return;
            }

            var message = $"Error while executing Meeting Client call... Error Code {result} - {status}.";
            LogManager.Instance.LogError(message);
            if (failure != null)
            {
                failure(message, result);
                return;
            }
            throw new ApplicationException(message);
        }

        public void Dispose()
        {
            LogManager.Instance.LogInfo("Disposing Meeting Client explicitly...");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~MeetingClient()
        {
            Dispose(false);
        }

        /// <summary>
        /// Runs its body once, guarded by the lock and the flag, only when called from Dispose;
        /// the finalizer leaves the shared state alone. It only drops pending join callbacks and sets the flag; native
        /// handles are left as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            lock (LockClientHandle)
            {
                LogManager.Instance.LogInfo("MeetingClient:: acquired lock");
                if (_disposed)
                {
                    LogManager.Instance.LogInfo("MeetingClient:: already disposed, do nothing");
                    return;
                }

                // After this, a late native callback finds no entry and returns at its lookup.
                _joinCallbacks.Clear();

                _disposed = true;

                LogManager.Instance.LogInfo("MeetingClient:: finish setting disposed to true.");
            }
        }

        #endregion

        #region Join Meeting Methods
        /// <summary>
        /// Null, empty or whitespace ids are rejected with code -1 before any native work.
        /// Otherwise the join parameters get this device's id, or an empty string when no device is
        /// known, plus a status callback table for this join.
        /// </summary>
        private static void _JoinMeetingById(string meetingId,
            Action<Models.Meeting> ok,
            Action<string, int> err)
        {
            if (string.IsNullOrWhiteSpace(meetingId))
            {
                LogManager.Instance.LogError("_JoinMeetingById:: meetingId is null");
                if (err != null)
                    err("_JoinMeetingById:: meetingId is null", -1);
                return;
            }
            var windowsDevice = UserManager.Instance.GetDevice();
            var prms = new meeting_join_params_t
            {
                callbacks = GetMeetingParamCallbacks(),
                device_id = windowsDevice != null ? windowsDevice.DeviceId : string.Empty,
                device_platform = "win",
                join_type = join_type_t.join_by_meeting_id,
                meeting_id = meetingId
            };
            _JoinMeeting(prms, ok, err);
        }

        private static void _JoinMeeting(meeting_join_params_t prms,
            Action<Models.Meeting> ok,
            Action<string, int> err)
        {
            IntPtr clientHandle;

            // The callback captures _clientHandle now, so a result that arrives after a later Init
            // is dropped by ClientHandleIsSame.
            var cb = new MeetingActionCallBack<Models.Meeting>(_clientHandle, ok, err, Guid.NewGuid());
            //This is id that creates the link between this context and the callback called in the dll.
            //We use this to retry the call if there was a session timeout and the first attempt
            //and do the correct callback.
            int contextid = cb.GetHashCode();
            // The entry is registered before the native call so that the result callback can find
            // it. If the key is already taken, the join is abandoned with only a log entry and err
            // is not called.
            if (!_joinCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("MeetingClient::_JoinMeeting - Could not add to join meeting callbacks dictionary.");
                return;
            }
            var meetingParams = GetHandleForMeetingParams(prms);
            if (TryGetClientHandle(out clientHandle) && !_disposed)
            {
                LogManager.Instance.LogInfo("MeetingClient::_JoinMeeting  - Loading meeting...");
                // The call is stored as a closure before it runs, so a refresh can repeat it with
                // the same handle, parameter block and context; the first attempt is the
                // cb.Action() call below.
                cb.Action = () =>
                {
                    return _client.JoinMeetingAsync(clientHandle, meetingParams, _joinMeetingCallback, new IntPtr(contextid));
                };
                // HandleResult sees only the immediate return code; the join's outcome arrives
                // later in JoinMeetingCallback.
                HandleResult(cb.Action(), err);
            }
            else
            {
                // With no client handle, or after Dispose, the entry is taken back out and the
                // caller gets code -1.
                _joinCallbacks.TryRemove(contextid, out cb);
                if (err != null)
                    err("MeetingClient::_JoinMeeting - Meeting client is not available.", -1);
            }
        }

        private static IntPtr GetHandleForMeetingParams(meeting_join_params_t prms)
        {
            return NativeHelper.ConvertStructToPtr(typeof(meeting_join_params_t), prms);
        }

        /// <summary>
        /// Each join gets its own unmanaged callback table, and its status handler only logs.
        /// </summary>
        private static IntPtr GetMeetingParamCallbacks()
        {
            var structure = new meeting_event_callbacks_t()
            {
                status_handler = meetingsStatusCallback
            };
            return NativeHelper.ConvertStructToPtr(typeof(meeting_event_callbacks_t), structure);
        }

        static void MeetingsStatusCallback(MEETINGS_RESULT result, string error_message, IntPtr context)
        {
            LogManager.Instance.LogInfo($"MeetingClient: Result {result}, error_string {error_message}");
        }

        /// <summary>
        /// Client-wide events are only logged too; a join refused because this client is too old
        /// reaches its caller through the join's failure callback.
        /// </summary>
        static void MeetingGlobalStatusCallback(MEETINGS_RESULT result, string error_message, IntPtr context)
        {
            LogManager.Instance.LogInfo($"MeetingClient: global status {result}, error_string {error_message}");
        }

        static void MeetingUpdateRequiredCallback(MEETINGS_RESULT result, string error_message, IntPtr context)
        {
            LogManager.Instance.LogWarning($"MeetingClient: client upgrade required, result {result}, error_string {error_message}");
        }

        #endregion
        #region Implementation of IMeetingClient

        public void JoinMeetingById(string meetingId, Action<Models.Meeting> ok, Action<string, int> err)
        {
            _JoinMeetingById(meetingId, ok, err);
        }

        public void JoinMeetingAnonymously(string passcode, string displayName, Action<Models.Meeting> ok, Action<string, int> err)
        {
        }

        #endregion
    }
}
