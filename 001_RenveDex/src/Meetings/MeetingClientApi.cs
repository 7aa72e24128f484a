/*
 * Declares the meeting join contract and the types used to talk to a native meetings library
 * through function pointers. IMeetingClient joins by ID and reports through ok with a Meeting, or
 * through err with a string and an int. The structs mirror native layouts field by field, and the
 * delegates marshal as cdecl function pointers. join_meeting_async receives a meeting_callback_t
 * and a context pointer, and that callback's signature carries a MEETINGS_RESULT and a context
 * pointer.
 */
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Video;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Meetings
{
    public interface IMeetingClient : IDisposable
    {
        void JoinMeetingById(string meetingId, Action<Meeting> ok, Action<string, int> err);
    }

    /// <summary>
    /// Values are explicit and not in numeric order; only CHIME_MEETING_ERROR_OK is 0, so a zero
    /// result means that member.
    /// </summary>
    public enum MEETINGS_RESULT
    {
        CHIME_MEETING_ERROR_OK = 0,
        CHIME_MEETINGS_ERROR_UPGRADE_HANDLER_REQUIRED = 2000,
        CHIME_MEETINGS_CALLBACK_REQUIRED = 2001,
        CHIME_MEETINGS_JOIN_PARAMS_REQUIRED = 2002,
        CHIME_MEETINGS_MEETING_ID_REQUIRED = 2003,
        CHIME_MEETINGS_PASSCODE_REQUIRED = 2004,
        CHIME_MEETINGS_CALLBACKS_REQUIRED = 2005,
        CHIME_MEETING_ERROR_INVALID_SESSION_TOKEN = 300,
        CHIME_MEETING_ERROR_NOT_IMPLEMENTED = 2,
        CHIME_MEETING__ERROR_CLIENT_UPGRADE_REQUIRED = 302
    }

    public enum join_type_t
    {
        join_by_meeting_id = 0,
        join_by_passcode = 1,
        join_anonymously = 2
    }

    public enum meeting_type_t
    {
        instant_meeting = 0,
        scheduled_meeting = 1,
        bridge_meeting = 2
    }

    /// <summary>
    /// A delegate passed to native code as a function pointer must stay referenced from managed
    /// code for as long as native code may call it, or the garbage collector can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int join_meeting_async(IntPtr peer, IntPtr meeting_params, meeting_callback_t callback, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void meeting_callback_t(IntPtr meeting, MEETINGS_RESULT result, string error_message, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void meetings_status_callback_t(MEETINGS_RESULT result, string error_message, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void meetings_upgrade_required_callback_t(MEETINGS_RESULT result, string error_message, IntPtr context);

    /// <summary>
    /// A delegate field in a marshaled struct maps to a native function pointer.
    /// </summary>
    public struct meeting_client_t
    {
        public join_meeting_async JoinMeetingAsync;
    }

    public struct meeting_event_callbacks_t
    {
        public IntPtr context;
        public meetings_status_callback_t status_handler;
    }

    public struct meeting_join_params_t
    {
        public join_type_t join_type;
        public IntPtr callbacks;
        public string meeting_id;
        public IntPtr passcode;
        public IntPtr display_name;
        public string device_platform;
        public string device_id;
    }

    /// <summary>
    /// Field order and types define the marshaled layout, so the private fields still take up space
    /// and set the offsets of every field after them. Removing or reordering any field changes that
    /// layout.
    /// </summary>
    public struct meeting_t
    {
        public meeting_type_t type;
        public string id;
        private IntPtr title;
        private IntPtr passcode;
        private uint person_to_person;
        private IntPtr web_join_url;
        private IntPtr dialins_url;
        private string started_at;
        private string scheduled_start_at;
        private string scheduled_end_at;
        private uint attendees_count;
    }

    public struct meetings_client_config_t
    {
        public uint size;
        public int upgrade_check_interval_ms;
    }

    public struct meetings_global_event_callbacks_t
    {
        public IntPtr context;
        public meetings_status_callback_t status_handler;
        public meetings_upgrade_required_callback_t upgrade_required_handler;
    }
}
