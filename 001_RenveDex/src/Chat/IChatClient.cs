/*
 * Managed view of a native function table, juggernaut_t, made of five Cdecl function pointers that
 * marshal into delegate fields. Subscribe, Unsubscribe, SendRawMessage, GetSessionId and Destroy
 * all take the native handle as their first argument. push_message_callback_t is the signature for
 * incoming channel messages.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Chat
{
   [StructLayout(LayoutKind.Sequential)]
   public struct juggernaut_t
   {
      /// <summary>
      /// Field order decides which native pointer each delegate receives, so reordering these
      /// fields would invoke the wrong functions.
      /// </summary>
      public JuggernautSubscribe Subscribe;
      public JuggernautUnsubscribe Unsubscribe;
      public JuggernautSendRawMessage SendRawMessage;
      public JuggernautGetSessionId GetSessionId;
      public JuggernautDestroy Destroy;
   }


      //Functions
   [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
   public delegate int JuggernautSubscribe(IntPtr juggernaut, string channel, IntPtr callback, IntPtr context);

   /// <summary>
   /// The callback is a raw IntPtr, so a push_message_callback_t delegate must be converted to a
   /// function pointer and kept alive.
   /// </summary>
   [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
   public delegate int JuggernautUnsubscribe(IntPtr juggernaut, string channel, IntPtr callback, IntPtr context);

   [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
   public delegate int JuggernautSendRawMessage(IntPtr juggernaut, string channel, string message);

   [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
   public delegate int JuggernautGetSessionId(IntPtr juggernaut, IntPtr session_Id, uint max_size);

   [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
   public delegate void JuggernautDestroy(IntPtr juggernaut);

   //Callbacks
   [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
   public delegate void push_message_callback_t(string channel, IntPtr message_payload, IntPtr context);

}
