/*
 * Managed declarations for a native messaging client's setup: a log-level enum and a configuration
 * struct passed across interop. The struct is laid out sequentially, so its field order must match
 * the native definition.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Chat
{
   /// <summary>
   /// Higher values mean more verbose logging, from FATAL at 1 up to TRACE at 6.
   /// </summary>
   public enum chat_loglevel_t
   {
      CHIME_MESSAGING_LOGGER_TRACE = 6,
      CHIME_MESSAGING_LOGGER_DEBUG = 5,
      CHIME_MESSAGING_LOGGER_INFO = 4,
      CHIME_MESSAGING_LOGGER_WARNING = 3,
      CHIME_MESSAGING_LOGGER_ERROR = 2,
      CHIME_MESSAGING_LOGGER_FATAL = 1,
   }

   /// <summary>
   /// Adding, removing or reordering a field shifts every later field and breaks how the native
   /// side reads it.
   /// </summary>
   [StructLayout(LayoutKind.Sequential)]
   public struct client_config_t
   {
      public string user_agent;
      public string scheme;
      public string endpoint;
      public UInt32 thread_pool_size;
      /// <summary>
      /// The delegate is marshaled as a function pointer, so the instance must stay referenced
      /// while native code may still call it.
      /// </summary>
      public log_callback_t log_callback;
      public string token;
      public string profile_id;
      public string profile_channel;
      public string profile_presence_channel;
      public string device_id;
      public string device_channel;
      public UInt32 proxy_port;
      public string proxy_host;
      public string proxy_username;
      public string proxy_password;
      public UInt32 max_connections;
      public Int32 request_timeout_ms;
      public Int32 connect_tmeout_ms;
      public Int32 verify_ssl;
      public Int32 follow_redirects;
      public Int32 max_request_retries;
      public string ca_path;
      public string ca_file;
      public IntPtr instrumentation_client;
      public UInt32 end_marker;
   }
}
