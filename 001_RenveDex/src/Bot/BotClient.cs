/*
 * Wraps a native bot service whose entry points are function pointers in a bot_client_t table,
 * which Init copies out of native memory after GetBotClient succeeds. Each public request builds a
 * callback record and stores it in a per-operation dictionary, keyed by the record's hash code.
 * That int key goes to native code as the context pointer, and the async native call is wrapped in
 * the record's Action. When native code reports back, the matching Handle method uses the context
 * to find the record. It then either hands the retry to Token.Refresh, calls Failure, or converts
 * the native struct and calls Success before removing the entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RenveDex.ChimeServices;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.Bot
{

    /// <summary>
    /// Requests return immediately, and results arrive later through the native callbacks, so
    /// callers must supply ok and err delegates. Init must have obtained a client table before any
    /// request can reach native code.
    /// </summary>
    public class BotClient
    {
        /// <summary>
        /// These delegates are kept in fields so the garbage collector cannot collect them
        /// while native code still holds their function pointers. Each instance keeps its own
        /// set.
        /// </summary>
        private create_bot_callback_t createBotCallback;
        private bot_list_callback_t listBotCallback;
        private empty_callback_t deleteBotCallback;
        private incoming_webhook_callback_t incomingWebhookCallback;
        private bot_callback_t updateBotCallback;
        private incoming_webhook_callback_t regenerateWebhookCallback;
        /// <summary>
        /// Each operation has its own dictionary, so a context id is only looked up in the table
        /// for the operation that issued it. Delete uses the generic table because its callback
        /// carries no payload. ConcurrentDictionary is used because registration and native
        /// callbacks may run on different threads.
        /// </summary>
        private readonly ConcurrentDictionary<int, BotActionCallBack<Models.Bot>> _createBotCallbacks = new ConcurrentDictionary<int, BotActionCallBack<Models.Bot>>();
        private readonly ConcurrentDictionary<int, BotActionCallBack<List<Models.Bot>>> _listBotCallbacks = new ConcurrentDictionary<int, BotActionCallBack<List<Models.Bot>>>();
        private readonly ConcurrentDictionary<int, BotActionCallBack> _genericMessCallbacks = new ConcurrentDictionary<int, BotActionCallBack>();
        private readonly ConcurrentDictionary<int, BotActionCallBack<WebHook>> _getOrCreateWebhookCallbacks = new ConcurrentDictionary<int, BotActionCallBack<WebHook>>();
        private readonly ConcurrentDictionary<int, BotActionCallBack<Models.Bot>> _updateBotCallbacks = new ConcurrentDictionary<int, BotActionCallBack<Models.Bot>>();
        private readonly ConcurrentDictionary<int, BotActionCallBack<WebHook>> _regenerateWebhookCallbacks = new ConcurrentDictionary<int, BotActionCallBack<WebHook>>();

        /// <summary>
        /// Holds -1 until a create call fails with the bot-limit error. After that it holds the
        /// limit that native code reported.
        /// </summary>
        private int _roomBotsLimit = -1;
        /// <summary>
        /// Each request method reads this after registering its callback record. While it is set,
        /// the method returns before calling native code.
        /// </summary>
        private volatile bool disposed;
        private bot_client_t client;
        /// <summary>
        /// Serializes the GetBotClient call, which writes _clientHandle through a ref argument,
        /// with the copy of the function table that follows it.
        /// </summary>
        private readonly object _lockClientHandle = new object();
        private IntPtr _clientHandle;
        private chime_client_t _chimeClient;
        private IntPtr _chimeServicesHandle;
        private IntPtr _configHandle;
        private IntPtr _callbacksHandle;
        /// <summary>
        /// This struct is static, so every instance marshals the same global event callbacks when
        /// it creates its client.
        /// </summary>
        private static bot_global_event_callbacks_t callbacks;
        public BotClient(chime_client_t chimeClient, IntPtr chimeServicesHandle, IntPtr configHandle)
        {
            _chimeClient = chimeClient;
            Init(chimeClient, chimeServicesHandle, configHandle);
            LogManager.Instance.LogInfo($"BotClient:: created and inited");
        }

        /// <summary>
        /// The handler delegates are created before GetBotClient so the fields are populated before
        /// any native callback can fire. The callbacks pointer is built first because GetBotClient
        /// takes it as an argument.
        /// </summary>
        private void Init(chime_client_t chimeClient, IntPtr chimeServicesHandle, IntPtr configHandle)
        {
            _chimeClient = chimeClient;
            _chimeServicesHandle = chimeServicesHandle;
            _configHandle = configHandle;

            createBotCallback = new create_bot_callback_t(HandleCreateBotCallback);
            listBotCallback = new bot_list_callback_t(HandleListBotCallback);
            deleteBotCallback = new empty_callback_t(HandleDeleteBotCallback);
            incomingWebhookCallback = new incoming_webhook_callback_t(HandleIncomingWebhookCallback);
            updateBotCallback = new bot_callback_t(HandleUpdateBotCallback);
            regenerateWebhookCallback = new incoming_webhook_callback_t(HandleRegenerateWebhookCallback);

            // Marshals the global event callbacks into unmanaged memory so the pointer can be
            // passed to native code.
            _callbacksHandle = GetCallacksHandle();

            lock (_lockClientHandle)
            {
                var result = _chimeClient.GetBotClient(_chimeServicesHandle, ref _clientHandle, _configHandle, _callbacksHandle);
                if (result == 0)
                {
                    // A result of 0 means success. In that case the native handle points at a
                    // bot_client_t whose function pointers become callable as delegates, and every
                    // later request goes through this copy.
                    client = (bot_client_t)Marshal.PtrToStructure(_clientHandle, typeof(bot_client_t));
                }
                else
                {
                    LogManager.Instance.LogError("Failed to create chime bot client: result=", result);
                }
            }
        }

        /// <summary>
        /// Follows the same sequence as the other result handlers: look up by context, check for a
        /// session refresh, report failure, or convert and report success.
        /// </summary>
        private void HandleRegenerateWebhookCallback(IntPtr webhook, int result, string error_message, IntPtr context)
        {
            // The context is the int key that the request method cast to IntPtr, so converting it
            // back yields the same dictionary key.
            var contextid = (int)context;
            if (!_regenerateWebhookCallbacks.TryGetValue(contextid, out var val))
            {
                LogManager.Instance.LogInfo("Unable to regenerate webhook callback from the dict...");
                return;
            }

            // On an invalid-session result, the record's Action is passed to Token.Refresh and the
            // handler returns with the entry still registered. Because CheckForRefresh clears
            // Action, a second invalid-session result for the same record falls through to the
            // failure branch.
            if (val.CheckForRefresh((BOT_RESULT)result))
            {
                return;
            }

            if (result != (int)BOT_RESULT.CHIME_BOT_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in regenerate webhook callback Err Message: {error_message} - code: {result}");
                val.Failure?.Invoke(error_message, result);
                return;
            }
            else
            {
                var wh = (webhook_t)Marshal.PtrToStructure(webhook, typeof(webhook_t));
                val.Success?.Invoke(WebHook.CreateInstance(wh));
            }

            // The entry is removed only after Success has run. The failure branch returns above,
            // before this point.
            if (!_regenerateWebhookCallbacks.TryRemove(contextid, out val))
            {
                LogManager.Instance.LogWarning("BotClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// The native bot_t is converted with Models.Bot.CreateInstance before Success receives it.
        /// </summary>
        private void HandleUpdateBotCallback(IntPtr bot, int result, string error_message, IntPtr context)
        {
            var contextid = (int)context;
            if (!_updateBotCallbacks.TryGetValue(contextid, out var val))
            {
                LogManager.Instance.LogInfo("Unable to retrieve bot update callback from the dict...");
                return;
            }

            if (val.CheckForRefresh((BOT_RESULT)result))
            {
                return;
            }

            if (result != (int)BOT_RESULT.CHIME_BOT_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in update BOT callback Err Message: {error_message} - code: {result}");
                val.Failure?.Invoke(error_message, result);
                return;
            }
            else
            {
                var dev = (bot_t)Marshal.PtrToStructure(bot, typeof(bot_t));
                val.Success?.Invoke(Models.Bot.CreateInstance(dev));
            }

            if (!_updateBotCallbacks.TryRemove(contextid, out val))
            {
                LogManager.Instance.LogWarning("BotClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// Serves GetOrCreateWebhook. RegenerateWebhook uses a separate handler and dictionary even
        /// though the two share a delegate type.
        /// </summary>
        private void HandleIncomingWebhookCallback(IntPtr webhook, int result, string error_message, IntPtr context)
        {
            var contextid = (int)context;
            if (!_getOrCreateWebhookCallbacks.TryGetValue(contextid, out var val))
            {
                LogManager.Instance.LogInfo("Unable to get or create webhook callback from the dict...");
                return;
            }

            if (val.CheckForRefresh((BOT_RESULT)result))
            {
                return;
            }

            if (result != (int)BOT_RESULT.CHIME_BOT_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in get/create webhook callback Err Message: {error_message} - code: {result}");
                val.Failure?.Invoke(error_message, result);
                return;
            }
            else
            {
                var wh = (webhook_t)Marshal.PtrToStructure(webhook, typeof(webhook_t));
                val.Success?.Invoke(WebHook.CreateInstance(wh));
            }

            if (!_getOrCreateWebhookCallbacks.TryRemove(contextid, out val))
            {
                LogManager.Instance.LogWarning("BotClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// The delete result carries no payload, so Success takes no arguments. The lookup uses the
        /// generic callback table.
        /// </summary>
        private void HandleDeleteBotCallback(int result, string error_message, IntPtr context)
        {
            var contextid = (int)context;
            if (!_genericMessCallbacks.TryGetValue(contextid, out var val))
            {
                LogManager.Instance.LogError("BotClient:: couldn't get callbacks from context.");
                return;
            }

            if (val.CheckForRefresh((BOT_RESULT)result))
            {
                return;
            }

            if (result != (int)BOT_RESULT.CHIME_BOT_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in handle BOT callback Err Message: {error_message} - code: {result}");
                val.Failure?.Invoke(error_message, result);
                return;
            }
            else
            {
                val.Success?.Invoke();
            }

            if (!_genericMessCallbacks.TryRemove(contextid, out val))
            {
                LogManager.Instance.LogWarning("BOTClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// Converts a native bot_list_t, which holds a count and a pointer to its first bot_t, into
        /// a managed list.
        /// </summary>
        private void HandleListBotCallback(IntPtr botlist, int result, string error_message, IntPtr context)
        {
            var contextid = (int)context;
            if (!_listBotCallbacks.TryGetValue(contextid, out var val))
            {
                LogManager.Instance.LogInfo("Unable to retrieve bot creation callback from the dict...");
                return;
            }

            if (val.CheckForRefresh((BOT_RESULT)result))
            {
                return;
            }

            if (result != (int)BOT_RESULT.CHIME_BOT_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in list BOT callback Err Message: {error_message} - code: {result}");
                val.Failure?.Invoke(error_message, result);
                return;
            }
            else
            {
                // Only the list header is copied here. The bots themselves are read one by one
                // from the pointer it contains.
                var dev_list = (bot_list_t)Marshal.PtrToStructure(botlist, typeof(bot_list_t));
                var new_list_ptr = dev_list.bots;
                var listOfDevices = new List<Models.Bot>();
                LogManager.Instance.LogInfo("Botclient::HandleListBotCallback - received ", dev_list.size, " bots.");
                // If size is 0 the loop does not run, and Success receives an empty list.
                for (uint i = 0; i < dev_list.size; i++)
                {
                    var bot = (bot_t)Marshal.PtrToStructure(new_list_ptr, typeof(bot_t));
                    LogManager.Instance.LogInfo($"BotClient::HandleListBotCallback adding botId: {bot.bot_id}, to list the list.", true);
                    listOfDevices.Add(Models.Bot.CreateInstance(bot));
                    // Assumes the bots are laid out contiguously. For example, with size 3 and a
                    // struct size of s, the reads happen at offsets 0, s and 2s from the start
                    // pointer.
                    new_list_ptr = IntPtr.Add(new_list_ptr, Marshal.SizeOf(typeof(bot_t)));
                }
                val.Success?.Invoke(listOfDevices);
            }

            if (!_listBotCallbacks.TryRemove(contextid, out val))
            {
                LogManager.Instance.LogWarning("BotClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one receives botsLimit alongside the result code.
        /// </summary>
        private void HandleCreateBotCallback(IntPtr bot, int result, string error_message, int botsLimit, IntPtr context)
        {
            var contextid = (int)context;
            if (!_createBotCallbacks.TryGetValue(contextid, out var val))
            {
                LogManager.Instance.LogInfo("Unable to retrieve bot creation callback from the dict...");
                return;
            }

            BOT_RESULT br = (BOT_RESULT)result;

            if (val.CheckForRefresh(br))
            {
                return;
            }

            if (br != BOT_RESULT.CHIME_BOT_ERROR_OK)
            {
                LogManager.Instance.LogError($"Error in create BOT callback Err Message: {error_message} - code: {result}");

                // The limit is recorded only for the exceed-limit error, so GetRoomBotsLimit
                // reports it only after such a failure has occurred.
                if (br == BOT_RESULT.CHIME_BOT_ERROR_CREATE_BOT_EXCEED_BOT_LIMIT)
                {
                    _roomBotsLimit = botsLimit;
                }

                val.Failure?.Invoke(error_message, result);
                return;
            }
            else
            {
                var botObj = (bot_t)Marshal.PtrToStructure(bot, typeof(bot_t));
                val.Success?.Invoke(Models.Bot.CreateInstance(botObj));
            }

            if (!_createBotCallbacks.TryRemove(contextid, out val))
            {
                LogManager.Instance.LogWarning("BotClient:: context was not in dictionary.");
            }
        }

        /// <summary>
        /// All public request methods follow the same order. First they create the record and
        /// register it under its hash, then they copy the handle and check disposed. Finally they
        /// attach the native call as Action and run it once through HandleResult.
        /// </summary>
        public void GetOrCreateWebhook(string bot_id, Action<WebHook> ok, Action<string, int> err)
        {
            // A fresh Guid is included in the hash, so two requests with the same delegates still
            // normally get different keys.
            var cb = new BotActionCallBack<WebHook>(ok, err, Guid.NewGuid());
            var contextid = cb.GetHashCode();
            // If the key is already taken, the request is logged and dropped, and neither ok nor
            // err is called.
            if (!_getOrCreateWebhookCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("BotClient::GetOrCreateWebhook - Could not add to get/create webhook callbacks dictionary.");
                return;
            }
            LogManager.Instance.LogInfo("BotClient::GetOrCreateWebhook Creating a new webhook... Name valid: ", !string.IsNullOrEmpty(bot_id));
            // The handle is read once here, and the closure uses this copy whenever Action runs,
            // including a run started by Token.Refresh.
            var clientHandle = _clientHandle;
            // The record is already registered at this point, so this early return leaves it in
            // the dictionary without calling native code.
            if (disposed)
            {
                return;
            }
            // Action is kept on the record so that CheckForRefresh can pass it to Token.Refresh.
            // Action starts as null, so += simply assigns this delegate.
            cb.Action += delegate
            {
                return client.get_or_create_webhook_async(clientHandle, bot_id, incomingWebhookCallback, (IntPtr)contextid);
            };

            // Only the synchronous return code is checked here. Passing null means a rejected call
            // throws ApplicationException to the caller instead of calling err.
            HandleResult(cb.Action(), null);
        }

        public void RegenerateWebhook(string bot_id, Action<WebHook> ok, Action<string, int> err)
        {
            var cb = new BotActionCallBack<WebHook>(ok, err, Guid.NewGuid());
            var contextid = cb.GetHashCode();

            if (!_regenerateWebhookCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("BotClient::RegenerateWebhook - Could not add to regenerate webhook callbacks dictionary.");
                return;
            }
            LogManager.Instance.LogInfo("BotClient::RegnerateWebhook regenerating a new webhook... Name valid: ", !string.IsNullOrEmpty(bot_id));

            var clientHandle = _clientHandle;
            if (disposed)
            {
                return;
            }
            cb.Action += delegate
            {
                return client.regenerate_webhook_async(clientHandle, bot_id, regenerateWebhookCallback, (IntPtr)contextid);
            };

            HandleResult(cb.Action(), null);
        }

        /// <summary>
        /// room_id goes to native code unchanged. The name is converted to a UTF-8 buffer inside
        /// the action.
        /// </summary>
        public void CreateBot(string botName, string room_id, Action<Models.Bot> ok, Action<string, int> err)
        {
            var cb = new BotActionCallBack<Models.Bot>(ok, err, Guid.NewGuid());
            var contextid = cb.GetHashCode();

            if (!_createBotCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("BotClient::CreateBot - Could not add to create Bot callbacks dictionary.");
                return;
            }

            LogManager.Instance.LogInfo("BotClient::CreateBot Creating a new Bot... Name valid: ", !string.IsNullOrEmpty(botName));

            var clientHandle = _clientHandle;
            if (disposed)
            {
                return;
            }
            // The UTF-8 buffer is allocated inside the delegate, so each run of the action,
            // including a refresh retry, allocates and frees its own copy.
            cb.Action += delegate {
                bot_t bot = new bot_t();
                // This buffer is native memory and must be released with FreeHGlobal.
                var display_name = NativeHelper.NativeUtf8FromString(botName);
                bot.display_name = display_name;
                NativeHelper.ConvertStructToPtr(typeof(bot_t), bot);
                var res = client.create_bot_async(clientHandle, room_id, display_name, createBotCallback, (IntPtr)contextid);
                // The buffer is freed as soon as the async call returns, before the result
                // callback arrives.
                Marshal.FreeHGlobal(display_name);
                return res;
            };

            HandleResult(cb.Action(), null);
        }        
        /// <summary>
        /// Converts the new name to a UTF-8 buffer the same way CreateBot does, and frees it right
        /// after the native call returns.
        /// </summary>
        public void UpdateBot(string bot_id, string botName, Action<Models.Bot> ok, Action<string, int> err)
        {
            var cb = new BotActionCallBack<Models.Bot>(ok, err, Guid.NewGuid());
            var contextid = cb.GetHashCode();

            if (!_updateBotCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("BotClient::UpdateBot - Could not add to update Bot callbacks dictionary.");
                return;
            }
            LogManager.Instance.LogInfo("BotClient::UpdateBot updating a new Bot... ID valid: ", !string.IsNullOrEmpty(bot_id));

            var clientHandle = _clientHandle;
            if (disposed)
            {
                return;
            }
            cb.Action += delegate {
                var display_name = NativeHelper.NativeUtf8FromString(botName);
                var res = client.update_bot_async(clientHandle, bot_id, display_name, updateBotCallback, (IntPtr)contextid);
                Marshal.FreeHGlobal(display_name);
                return res;
            };

            HandleResult(cb.Action(), null);
        }

        /// <summary>
        /// Results arrive through HandleListBotCallback, which builds the list from the native
        /// array.
        /// </summary>
        public void ListBots(string room_id, Action<List<Models.Bot>> ok, Action<string, int> err)
        {
            var cb = new BotActionCallBack<List<Models.Bot>>(ok, err, Guid.NewGuid());
            var contextid = cb.GetHashCode();

            if (!_listBotCallbacks.TryAdd(contextid, cb))
            {
                LogManager.Instance.LogError("BotClient::CreateBot - Could not add to create Bot callbacks dictionary.");
                return;
            }
            LogManager.Instance.LogInfo("BotClient::ListBots");

            var clientHandle = _clientHandle;
            if (disposed)
            {
                return;
            }
            cb.Action += delegate {
                return client.list_bots_async(clientHandle, room_id, listBotCallback, (IntPtr)contextid);
            };

            HandleResult(cb.Action(), null);
        }

        /// <summary>
        /// This is the only request whose synchronous error is reported through err rather than
        /// thrown.
        /// </summary>
        public void DeleteBot(string botId, Action ok, Action<string, int> err)
        {
            var cb = new BotActionCallBack(ok, err, Guid.NewGuid());
            var contextId = cb.GetHashCode();

            if (!_genericMessCallbacks.TryAdd(contextId, cb))
            {
                LogManager.Instance.LogError("BotClient::DeleteBot - Could not add to messaging callbacks dictionary.");
                return;
            }
            LogManager.Instance.LogInfo("BotClient::DeleteBot - Deleting bot ", botId, "...");

            var clientHandle = _clientHandle;
            if (disposed)
            {
                return;
            }

            cb.Action += delegate {
                return client.delete_bot_async(clientHandle, botId, deleteBotCallback, (IntPtr)contextId);
            };

            // Passing cb.Failure makes HandleResult call err with the formatted message and code
            // when the native call is rejected.
            HandleResult(cb.Action(), cb.Failure);
        }

        /// <summary>
        /// Returns -1 until a create call has failed with the bot-limit error.
        /// </summary>
        public int GetRoomBotsLimit()
        {
            return _roomBotsLimit;
        }

        /// <summary>
        /// Passes the type and value of the static callbacks struct, and the helper returns a
        /// native pointer that is handed to GetBotClient.
        /// </summary>
        private IntPtr GetCallacksHandle()
        {
            return NativeHelper.ConvertStructToPtr(typeof(bot_global_event_callbacks_t), callbacks);
        }

        /// <summary>
        /// Logs, runs Dispose(true), and then suppresses finalization for this instance.
        /// </summary>
        public void Dispose()
        {
            LogManager.Instance.LogInfo($"Disposing BotClient explicitly...");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            LogManager.Instance.LogInfo($"BotClient:: finish setting disposed to true and _clientHandle to IntPtr.Zero");
        }

        /// <summary>
        /// Interprets the synchronous return of a native async call. Only the final outcome arrives
        /// later through the callbacks.
        /// </summary>
        private void HandleResult(int result, Action<string, int> failure = null)
        {
            BOT_RESULT br = (BOT_RESULT)result;

            // CHIME_BOT_ERROR_NOT_IMPLEMENTED is accepted here as silently as OK.
            if (br == BOT_RESULT.CHIME_BOT_ERROR_OK ||
                br == BOT_RESULT.CHIME_BOT_ERROR_NOT_IMPLEMENTED)
            {
                return;
            }

            string error = $"Error while executing BOT Client call... Error Code {result.ToString()} - {br}.";
            LogManager.Instance.LogError(error);

            // With a failure delegate the error is reported and the method returns normally.
            // Without one, an ApplicationException carrying the same message propagates.
            if (failure != null)
            {
                failure(error, result);
            }
            else
            {
                throw new ApplicationException(error);
            }
        }

        /// <summary>
        /// Holds everything a request needs to be retried or reported: the native call, the failure
        /// delegate, and the identity fields that feed the hash.
        /// </summary>
        private class BotActionCallBackBase
        {
            /// <summary>
            /// Returns the native call's synchronous result code so the caller can pass it to
            /// HandleResult.
            /// </summary>
            public Func<int> Action;
            public Action<string, int> Failure;
            public Guid Id;
            public string ClientUUID;

            public BotActionCallBackBase(Action<string, int> failure, Guid guid, string clientUUID)
            {
                Action = null;
                Failure = failure;
                Id = guid;
                ClientUUID = clientUUID;
            }

            /// <summary>
            /// Returns true only for an invalid session token when Action is still set. In that
            /// case the caller must stop processing the result.
            /// </summary>
            public bool CheckForRefresh(BOT_RESULT status)
            {
                if (status == BOT_RESULT.CHIME_BOT_ERROR_INVALID_SESSION_TOKEN)
                {
                    if (Action != null)
                    {
                        // Action is cleared after handing it off, which limits each record to one
                        // refresh.
                        Token.Refresh(Action, Failure);
                        Action = null;
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// A null or empty argument array returns -1. Null elements are skipped rather than
            /// hashed.
            /// </summary>
            public static int GetArgsHashCode(params object[] argsArray)
            {
                if (argsArray == null || argsArray.Length == 0)
                {
                    return -1;
                }
                // Uses the 17/23 multiply-and-add scheme. For example, element hashes 1, 2, 3 give
                // 17*23+1=392, then 392*23+2=9018, then 9018*23+3=207417. Large values wrap around
                // in an unchecked context.
                int hash = 17;
                for (int i = 0; i < argsArray.Length; ++i)
                {
                    object obj = argsArray[i];
                    if (obj != null)
                    {
                        hash = hash * 23 + obj.GetHashCode();
                    }
                }
                return hash;
            }
        }

        /// <summary>
        /// This is the no-payload form used for delete, where Success takes no arguments.
        /// </summary>
        private class BotActionCallBack : BotActionCallBackBase
        {
            public Action Success;

            public BotActionCallBack(Action success, Action<string, int> failure, Guid guid, string clientUUID = null) : base(failure, guid, clientUUID)
            {
                Success = success;
            }

            /// <summary>
            /// The hash covers Success, Failure, Id and ClientUUID, and ClientUUID is skipped when
            /// null. Because the value is used as a dictionary key, changing these fields after
            /// registration would break lookups.
            /// </summary>
            public override int GetHashCode()
            {
                return BotActionCallBackBase.GetArgsHashCode(new object[]
                {
                    Success,
                    Failure,
                    Id,
                    ClientUUID
                });
            }
        }

        /// <summary>
        /// This is the typed form, where Success receives the converted result, such as a Bot, a
        /// WebHook, or a list of bots.
        /// </summary>
        private class BotActionCallBack<TSuccess> : BotActionCallBackBase
        {
            public Action<TSuccess> Success;

            public BotActionCallBack(Action<TSuccess> success, Action<string, int> failure, Guid guid, string clientUUID = null) : base(failure, guid, clientUUID)
            {
                Success = success;
            }

            public override int GetHashCode()
            {
                return BotActionCallBackBase.GetArgsHashCode(new object[]
                {
                    Success,
                    Failure,
                    Id,
                    ClientUUID
                });
            }
        }
    }
}
