/*
 * Interop declarations for a native screen client: Cdecl delegate types for each entry of its
 * function table, the callbacks native code invokes, the image it hands over, and enums for log
 * levels, states and remote-control events. Managed code calls in through the delegates of
 * screen_client_interface_t, and each of them takes the native peer first. Results come back
 * through callbacks that carry a ctx pointer supplied with the call. Callback parameters are
 * mostly typed as IntPtr, so a managed delegate has to be turned into a function pointer and kept
 * referenced for as long as native code may call it, because the garbage collector cannot see the
 * native copy.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Screen
{
    /// <summary>
    /// The selection callback is a raw pointer, for example from
    /// Marshal.GetFunctionPointerForDelegate on a SelectionCallback, and ctx goes along with it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientSelectDesktop(IntPtr peer, IntPtr selectionCallback, IntPtr ctx);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientSelectDefault(IntPtr peer, IntPtr selectionCallback, IntPtr ctx);
    /// <summary>
    /// The level follows screen_client_loglevel_t, where 6 is FATAL, not chime_loglevel_t, where 6
    /// is TRACE.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ScreenClientLogCallback(screen_client_loglevel_t level, string msg, IntPtr ctx);
    /// <summary>
    /// Returns nothing, unlike CleanUp, so no status is reported when a peer is destroyed.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ScreenClientDestroy(IntPtr peer);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientCleanUp(IntPtr peer);
    /// <summary>
    /// screenClientImage is a raw pointer, so its fields are read with
    /// Marshal.PtrToStructure&lt;ScreenClientImage&gt;.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientCallback(ScreenClientState state, IntPtr screenClientImage, IntPtr ctx);

    /// <summary>
    /// Sequential layout mirrors a C struct of two ints, a pointer and a size_t; UIntPtr keeps size
    /// pointer-wide on both 32- and 64-bit builds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ScreenClientImage
    {
        public int width;
        public int height;
        public IntPtr buf;  // ARGB
        /// <summary>
        /// Four bytes per ARGB pixel: a 1920 by 1080 frame gives 1920 * 1080 * 4 = 8,294,400 bytes,
        /// and copying more than size bytes from buf reads past the buffer.
        /// </summary>
        public UIntPtr size; // buffer size, should equal width * height * 4
    };

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RemoteControlSessionEnded(/*struct ScreenClient*/ IntPtr remoteControlClient, IntPtr client_ctx);

    /// <summary>
    /// Delivers one event from a participant; all three payloads arrive as raw pointers, along with
    /// the client context.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RemoteControlRenderParticipantEvent(/*struct ScreenClient*/ IntPtr remoteControlClient, /*struct RemoteControlParticipant*/ IntPtr remoteControlParticipant, /*struct RemoteControlEvent*/ IntPtr theEvent, IntPtr client_ctx);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RemoteControlRemoveParticipant(/*struct ScreenClient*/IntPtr remoteControlClient, /*struct RemoteControlParticipant*/IntPtr remoteControlParticipant, IntPtr client_ctx);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RemoteControlAddParticipant(/*struct ScreenClient*/ IntPtr remoteControlClient, /*struct RemoteControlParticipant*/ IntPtr remoteControlParticipant, IntPtr client_ctx);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RemoteControlEventCallback(/*struct RemoteControlEvent*/IntPtr theEvent, IntPtr ctx);

    /// <summary>
    /// Hands over a native event callback together with its own ctx; the marshaller wraps the
    /// native pointer in a RemoteControlEventCallback delegate.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RemoteControlBeginSession(/*struct ScreenClient*/ IntPtr remoteControlClient, RemoteControlEventCallback localEventCallback, IntPtr localEventCallbackCtx, IntPtr client_ctx);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RemoteControlHostDisplayDialogCallback(Int32 result, IntPtr callback_ctx);

    /// <summary>
    /// Asks for a dialog of the given type; the answer goes back by invoking callback with an Int32
    /// result and callback_ctx.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RemoteControlHostDisplayDialog(remote_control_host_dialog_type_t type, IntPtr arg1, IntPtr ctx, RemoteControlHostDisplayDialogCallback callback, IntPtr callback_ctx);

    /// <summary>
    /// All six callback slots are IntPtr, so each delegate is converted to a function pointer and
    /// must stay alive, and a single ctx serves every one of them.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ScreenClientRemoteControlSetCallbacks(
            /*struct ScreenClient*/ IntPtr peer,
            IntPtr displayDialogCallback,
            IntPtr beginSessionCallback,
            IntPtr addParticipantCallback,
            IntPtr removeParticipantCallback,
            IntPtr renderParticipantCallback,
            IntPtr endSessionCallback,
            IntPtr ctx);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientRemoteControlEnd(/*struct ScreenClient*/ IntPtr peer);

    /// <summary>
    /// The response enum has no members, so the response is tested by its numeric value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RemoteControlJoinRequestCallback(remote_control_join_request_response_t response, /*struct RemoteControlParticipant*/ IntPtr participant, IntPtr ctx);

    /// <summary>
    /// Takes the join callback as a raw pointer plus ctx, in the same pattern as the Select
    /// functions.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientRemoteControlJoinRequest(/*struct ScreenClient*/ IntPtr peer, IntPtr remoteControlJoinRequestCallback, IntPtr ctx);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientRemoteControlLeave(/*struct ScreenClient*/ IntPtr peer);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientRemoteControlCancelJoin(/*struct ScreenClient*/ IntPtr peer);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientStart(IntPtr peer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientStop(IntPtr peer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientSelectWindow(IntPtr peer, IntPtr selectionCallback, IntPtr ctx);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientSelectVirtualDesktop(IntPtr peer, IntPtr selectionCallback, IntPtr ctx);
    /// <summary>
    /// source is the pointer a SelectionCallback delivered, passed through unchanged.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientShare(IntPtr peer, IntPtr source);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientUnShare(IntPtr peer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientView(IntPtr peer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate Int32 ScreenClientUnView(IntPtr peer);

    /// <summary>
    /// Called by a Select call with the chosen source, which is then handed to Share as it is.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SelectionCallback(IntPtr source, IntPtr ctx);

    /// <summary>
    /// The native peer starts with this table of function pointers; ScreenClient copies it with
    /// Marshal.PtrToStructure. Field order must match the native struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct screen_client_interface_t
    {
        /// <summary>
        /// A null entry in the native table becomes a null delegate field here, and invoking it
        /// throws NullReferenceException.
        /// </summary>
        public ScreenClientStart Start;
        public ScreenClientSelectDefault SelectDefault;
        public ScreenClientSelectDesktop SelectDesktop;
        public ScreenClientSelectVirtualDesktop SelectVirtualDesktop;
        public ScreenClientSelectWindow SelectWindow;
        public ScreenClientShare Share;
        public ScreenClientUnShare UnShare;
        public ScreenClientView View;
        public ScreenClientUnView UnView;
        public ScreenClientStop Stop;
        public ScreenClientCleanUp CleanUp;
        public ScreenClientDestroy Destroy;
        public ScreenClientRemoteControlSetCallbacks RemoteControlSetCallbacks;
        public ScreenClientRemoteControlJoinRequest RemoteControlJoinRequest;
        public ScreenClientRemoteControlCancelJoin RemoteControlCancelJoin;
        public ScreenClientRemoteControlLeave RemoteControlLeave;
        public ScreenClientRemoteControlEnd RemoteControlEnd;
    }

    /// <summary>
    /// The reachability peer starts with these two function pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct screen_client_reachability_s
    {
        /// <summary>
        /// Both delegate types take the reachability peer; reachable returns an int status, and
        /// destroy returns nothing.
        /// </summary>
        public Reachable reachable;
        public Destroy destroy;
    }

    public enum screen_client_loglevel_t
    {
        /// <summary>
        /// Severity rises with the number, from TRACE at 1 to FATAL at 6, so filtering at a level
        /// uses &gt;=.
        /// </summary>
        SCREEN_CLIENT_LOG_LEVEL_TRACE = 1,
        SCREEN_CLIENT_LOG_LEVEL_DEBUG = 2,
        SCREEN_CLIENT_LOG_LEVEL_INFO = 3,
        SCREEN_CLIENT_LOG_LEVEL_WARNING = 4,
        SCREEN_CLIENT_LOG_LEVEL_ERROR = 5,
        SCREEN_CLIENT_LOG_LEVEL_FATAL = 6,
    }

    /// <summary>
    /// The values of these three enums come from the native side as they are; no managed code
    /// reads a particular value.
    /// </summary>
    public enum ScreenClientState
    {
    }

    /// <summary>
    /// An empty enum with an int underlying type: any native int casts in and prints as its number.
    /// </summary>
    public enum remote_control_host_dialog_type_t
    {
    }

    public enum remote_control_join_request_response_t
    {
    }
}
