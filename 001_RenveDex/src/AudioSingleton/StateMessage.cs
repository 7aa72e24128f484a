/*
 * Turns native call-state changes into outcomes for the app. GetNativeStateChangeCallback builds
 * the delegate that AudioClientSession hands to native code, and each call is posted to UIRunner
 * instead of being handled on the calling thread. handleAudioClientStateChange compares the new
 * state with the session's stored callState to choose between the ok and error actions and the
 * ConnectionEvent callback, and only then stores the new state. Because that state is shared with
 * the session, the outcome depends on the order in which changes arrive.
 */
using System;
using System.Runtime.InteropServices;

using RenveDex.Managers;
using RenveDex.Events;
using RenveDex.Helpers;


namespace RenveDex.AudioSingleton {
    internal sealed class StateMessage {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void audio_client_state_callback_t(int state,
                                                           int status,
                                                           IntPtr userData);

        /// <summary>
        /// Transitions are judged against the previous state. Example: CONNECTING to CONNECTED
        /// calls ok; CONNECTED to RECONNECTING raises RECONNECT_START; RECONNECTING back to
        /// CONNECTED raises RECONNECT_OK. A second CONNECTED while already CONNECTED raises
        /// nothing.
        /// </summary>
        private static void handleAudioClientStateChange(AudioClientSession session, ConnectionEvent.Callback connectionCallback, Action ok, Action<AudioClientSession.FailureCode, string> error, audio_client_state_t newState, audio_client_status_t status, IntPtr userData) {
            LogManager.Instance.LogInfo($"AudioClient::handleAudioClientStateChange - new state: {newState}; status: {status}");

            // UNKNOWN is ignored entirely and does not overwrite callState.
            if(newState == audio_client_state_t.AUDIO_CLIENT_STATE_UNKNOWN)
                return;

            // These two statuses raise their events whatever the state, before the state switch
            // adds any event of its own.
            if (status == audio_client_status_t.AUDIO_CLIENT_ERR_PROXY_AUTHENTICATION_FAILED)
            {
                connectionCallback(ConnectionEvent.Event.PROXY_AUTH_ERROR);
            }

            if (status == audio_client_status_t.AUDIO_CLIENT_ERR_START_AUDIO)
            {
                connectionCallback(ConnectionEvent.Event.START_AUDIO);
            }

            switch(newState) {
                case audio_client_state_t.AUDIO_CLIENT_STATE_CONNECTED:
                    // A poor-network status here also raises the poor-network event, in addition
                    // to ok or RECONNECT_OK for this transition.
                    if (status == audio_client_status_t.AUDIO_CLIENT_STATUS_NETWORK_IS_NOT_GOOD_ENOUGH_FOR_VOIP)
                    {
                        EventManager.Instance.Send(new NetworkIsPoorEvent());
                    }

                    if (session.callState == audio_client_state_t.AUDIO_CLIENT_STATE_CONNECTING)
                    {
                        ok();
                    }
                    else if (session.callState == audio_client_state_t.AUDIO_CLIENT_STATE_RECONNECTING)
                    {
                        connectionCallback(ConnectionEvent.Event.RECONNECT_OK);
                    }

                    break;
                // A normal disconnect while connecting or connected raises nothing; only one that
                // ends a reconnect is reported, as cancelled.
                case audio_client_state_t.AUDIO_CLIENT_STATE_DISCONNECTED_NORMAL:
                    if (session.callState == audio_client_state_t.AUDIO_CLIENT_STATE_CONNECTING
                            || session.callState == audio_client_state_t.AUDIO_CLIENT_STATE_CONNECTED)
                    {
                        break;
                    }
                    else if (session.callState == audio_client_state_t.AUDIO_CLIENT_STATE_RECONNECTING)
                    {
                        connectionCallback(ConnectionEvent.Event.RECONNECT_CANCELLED);
                    }

                    break;
                case audio_client_state_t.AUDIO_CLIENT_STATE_FAILED_TO_CONNECT:
                case audio_client_state_t.AUDIO_CLIENT_STATE_DISCONNECTED_ABNORMAL:

                    // A failure during the first connect stops the session with no-op callbacks
                    // and then reports NETWORK_FAILED through error. Later failures go to the
                    // connection callback instead.
                    if (session.callState == audio_client_state_t.AUDIO_CLIENT_STATE_CONNECTING)
                    {
                        AudioClient.Instance.StopSession(() => { }, (msg) => { });
                        error(AudioClientSession.FailureCode.NETWORK_FAILED, "Failed to connect.");
                    }
                    else if (session.callState == audio_client_state_t.AUDIO_CLIENT_STATE_RECONNECTING)
                    {
                        connectionCallback(ConnectionEvent.Event.RECONNECT_FAILED);
                    }
                    else if (session.callState == audio_client_state_t.AUDIO_CLIENT_STATE_CONNECTED)
                    {
                        connectionCallback(ConnectionEvent.Event.CONNECTION_FAILURE);
                    }

                    break;

                case audio_client_state_t.AUDIO_CLIENT_STATE_RECONNECTING:

                    if (session.callState == audio_client_state_t.AUDIO_CLIENT_STATE_CONNECTED)
                    {
                        connectionCallback(ConnectionEvent.Event.RECONNECT_START);
                    }

                    break;
                // The status picks the hang-up reason, whatever the previous state; any status not
                // listed gives plain SERVER_HUNGUP.
                case audio_client_state_t.AUDIO_CLIENT_STATE_SERVER_HUNGUP:

                    if (status == audio_client_status_t.AUDIO_CLIENT_ERR_CALL_AT_CAPACITY)
                    {
                        connectionCallback(ConnectionEvent.Event.SERVER_HUNGUP_CALL_FULL);
                    }
                    else if (status == audio_client_status_t.AUDIO_CLIENT_ERR_JOINED_FROM_ANOTHER_DEVICE)
                    {
                        connectionCallback(ConnectionEvent.Event.SERVER_HUNGUP_OTHER_DEVICE);
                    }
                    else if (status == audio_client_status_t.AUDIO_CLIENT_ERR_SHOULD_DISCONNECT_AUDIO)
                    {
                        connectionCallback(ConnectionEvent.Event.SERVER_HUNGUP_DISCONNECT_AUDIO);
                    }
                    else
                    {
                        connectionCallback(ConnectionEvent.Event.SERVER_HUNGUP);
                    }

                    break;
            }

            // Stored last, so every comparison above sees the previous state.
            session.callState = newState;
        }

        /// <summary>
        /// With a null connection callback no delegate is made at all, so ok and error are then
        /// never called either.
        /// </summary>
        internal static audio_client_state_callback_t GetNativeStateChangeCallback(AudioClientSession session, ConnectionEvent.Callback cb, Action ok, Action<AudioClientSession.FailureCode, string> error)
        {
            if(cb != null)
            {
                return (state, status, userData) =>
                {
                    // The native arguments are captured and handled later through UIRunner, so
                    // handling does not happen during the native call.
                    UIRunner.Instance.BeginInvoke(() =>
                    {
                        handleAudioClientStateChange(session, cb, ok, error, (audio_client_state_t)state, (audio_client_status_t)status, userData);
                    });
                };
            }

            return null;
        }
    }
}
