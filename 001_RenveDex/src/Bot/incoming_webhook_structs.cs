/*
 * Declares the Cdecl callback that hands back a native webhook pointer with an int result and
 * error text, and the struct of string fields describing a webhook.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Bot
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void incoming_webhook_callback_t(IntPtr webhook, int result, string error_message, IntPtr context);

    public struct webhook_t
    {
        public string webhook_id;
        public string bot_id;
        public string room_id;
        public string created_on;
        public string updated_on;
        public string webhook_url;
    }
}
