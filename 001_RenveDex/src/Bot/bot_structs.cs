/*
 * Describes the bot client as a struct of Cdecl function-pointer delegates, plus the callback
 * delegates and data structs those functions use. Each operation takes a peer pointer, an id
 * string, a callback and an IntPtr context, and returns an int. Its outcome arrives later through
 * the callback together with that context. The webhook operations reuse
 * incoming_webhook_callback_t, declared with webhook_t.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Bot
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void bot_callback_t(IntPtr bot, int result, string error_message, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void bot_status_callback_t(int result, string status_message, IntPtr context);

    /// <summary>
    /// Pairs a status callback with the context pointer that is passed back into it.
    /// </summary>
    public struct bot_global_event_callbacks_t
    {
        public IntPtr context;

        public bot_status_callback_t status_handler;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void bot_list_callback_t(IntPtr bots, int result, string error_message, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void create_bot_callback_t(IntPtr bot, int result, string error_message, int max_bots_per_room, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void empty_callback_t(int result, string error_message, IntPtr context);

    /// <summary>
    /// display_name is a raw pointer, while the other fields are strings converted by the default
    /// marshaller, so the name needs a conversion of its own.
    /// </summary>
    public struct bot_t
    {
        public string bot_id;
        public string profile_id;
        public IntPtr display_name;
        public string room_id;
        public string created_on;
        public string updated_on;
    }

    /// <summary>
    /// The marshaller does not follow the bots pointer, so entries are read from native memory by
    /// hand, with size alongside.
    /// </summary>
    public struct bot_list_t
    {
        public uint size;
        public IntPtr bots;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int create_bot_async(IntPtr peer, string room_id, IntPtr display_name, create_bot_callback_t callback, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int list_bots_async(IntPtr peer, string room_id, bot_list_callback_t callback, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int get_or_create_webhook_async(IntPtr peer, string bot_id, incoming_webhook_callback_t callback, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int delete_bot_async(IntPtr peer, string bot_id, empty_callback_t callback, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int update_bot_async(IntPtr peer, string bot_id, IntPtr name, bot_callback_t callback, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int regenerate_webhook_async(IntPtr peer, string bot_id, incoming_webhook_callback_t callback, IntPtr context);

    /// <summary>
    /// Marshalled sequentially from native memory, each field slot becomes a callable delegate, so
    /// the field order must match the native layout.
    /// </summary>
    public struct bot_client_t
    {
        public create_bot_async create_bot_async;
        public list_bots_async list_bots_async;
        public get_or_create_webhook_async get_or_create_webhook_async;
        public delete_bot_async delete_bot_async;
        public update_bot_async update_bot_async;
        public regenerate_webhook_async regenerate_webhook_async;
    }
}
