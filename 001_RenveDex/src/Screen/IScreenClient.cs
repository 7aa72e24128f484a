/*
 * Managed face of a native screen client, with methods named after entries of
 * screen_client_interface_t. A Select method reports the chosen source through its
 * SelectionCallback, and that source is what Share takes. RemoteControlSetCallbacks accepts typed
 * delegates where the native slot takes raw pointers, so each delegate passed in must stay
 * referenced for as long as native code may call it.
 */
using System;

namespace RenveDex.Screen
{
    public interface IScreenClient
    {
        void Start();

        void SelectDefault(SelectionCallback selectionCallback);
        void SelectDesktop(SelectionCallback selectionCallback);
        void SelectVirtualDesktop(SelectionCallback selectionCallback);
        void SelectWindow(SelectionCallback selectionCallback);

        // share
        void Share(IntPtr source);
        void Unshare();
        void View();
        void SetTargetBitrate(int bitrate);
        void SetFPS(int fps);

        // remote control
        void RemoteControlJoin(RemoteControlJoinRequestCallback joinRequestCallback);
        void RemoteControlCancelJoin();
        void RemoteControlLeave();
        void RemoteControlEnd();
        void RemoteControlSetCallbacks(RemoteControlHostDisplayDialog displayDialogCallback, RemoteControlBeginSession beginSessionCallback, RemoteControlAddParticipant addParticipantCallback, RemoteControlRemoveParticipant removeParticipantCallback, RemoteControlRenderParticipantEvent renderParticipantEventCallback, RemoteControlSessionEnded sessionEndedCallback);

        void UnView();
        void Stop();
        void Destroy();
    }
}
