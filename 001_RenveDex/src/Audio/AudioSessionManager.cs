/*
 * Singleton that owns the native audio client library and the single live audio session, guarding
 * starts and stops with a four-state machine: stopped, starting, started and stopping. Instance
 * initializes the native library once, StartSession creates an AudioClient (or an injected mock)
 * and moves the state forward when its callbacks report, and StopSession or a fatal connection
 * event moves it back to stopped. The native client reports connection events to
 * connectionCallback, which tears the session down on failures before passing the event on. The
 * state changes only through SetStateIf, which checks the current state under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using static RenveDex.Audio.AudioClient;
using RenveDex.Managers;

using Action = System.Action;
using RenveDex.Audio;

namespace RenveDex.Audio
{
    // Maintains at most one audio session: that is, at most one connection to the teleconference.
    public class AudioSessionManager : IAudioSessionManager
    {
        /// <summary>
        /// The first member, stopped, has the value 0, so a new manager's CurrentState starts as
        /// stopped.
        /// </summary>
        private enum State { stopped, stopping, started, starting }
        private static IAudioSessionManager instance;
        private object stateLock = new object();
        /// <summary>
        /// When set, StartSession uses this session instead of creating an AudioClient.
        /// </summary>
        private IAudioSession mockAudioSession;

        private IAudioSession currentSession;
        private State CurrentState;
        /// <summary>
        /// The caller's connection listener for the current session; cleared whenever the session
        /// is released, so later events are not forwarded.
        /// </summary>
        private Action<ConnectionEvent> sessionConnectionCallback;
        private IAudioReachability reachability;

        // If we're not running in main Bifrost (i.e. its Tools) then the lib may not be available.
        // In which case, Instance returns null.
        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern audio_client_status_t audio_client_initialize();
        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void audio_client_terminate();
        static object initLock = new object();

        public static IAudioSessionManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once initialized, and the
                // inner one stops a second thread from initializing again after waiting on the
                // lock.
                if (instance == null)
                {
                    lock (initLock)
                    {
                        if (instance == null)
                        {
                            try
                            {
                                audio_client_initialize();
                                instance = new AudioSessionManager();
                            }
                            catch (DllNotFoundException e)
                            {
                                // Only a missing DLL is caught; instance stays null, so Instance
                                // returns null now and every later call tries the initialization
                                // again.
                                LogManager.Instance.LogError("Audio initialization failed: " + e.Message);
                            }
                        }
                    }
                }
                return instance;
            }
        }

        public static Boolean IsAudioAvailable
        {
            get { return Instance != null; }
        }

        public static void SetMock(IAudioSessionManager mock)
        {
            // Replaces the singleton outright, so later Instance calls return the mock and skip
            // native initialization; ResetMock clears it so the next call initializes again.
            instance = mock;
        }

        public static void ResetMock()
        {
            instance = null;
        }

        public void SetMockSession(IAudioSession mock)
        {
            mockAudioSession = mock;
        }
        public void ResetMockSession()
        {
            mockAudioSession = null;
        }

        public IAudioSession CurrentSession { get { return currentSession; } }

        private void connectionCallback(ConnectionEvent evt)
        {
            // Captured before the failure branch clears the field, so the caller still receives
            // the event that ended the session.
            Action<ConnectionEvent> cb = sessionConnectionCallback;

            if (evt == ConnectionEvent.RECONNECT_FAILED
                || evt == ConnectionEvent.RECONNECT_CANCELLED
                || evt == ConnectionEvent.CONNECTION_FAILURE)
            {
                IAudioSession session = CurrentSession;
                if (session != null)
                {
                    session.StopSession(() => ReleaseStoppedSession(session), (String err) => { LogManager.Instance.LogInfo("AudioSessionManager::connectionCallback stop err=" + err); });
                }
                // Forces stopped from any other state; currentSession is cleared afterwards, so
                // the pending ReleaseStoppedSession finds it changed and does nothing.
                SetStateIf(State.stopped, State.started, State.starting, State.stopping);
                currentSession = null;
                sessionConnectionCallback = null;
            }
            if (cb != null)
            {
                cb(evt);
            }
        }

        


        public void StartSession(string currentUserId, AudioSessionInfo info,
                                 Action<ConnectionEvent> sessionConnectionCallbackArg,
                                 Action<IList<VolumeMessage>> volumeCallback,
                                 Action<IList<QualityMessage>> qualityCallback,
                                 Action<AudioMetricsMessage> audioMetricsCallback,
                                 Action ok, Action<audio_client_session_failure_code, string> error, Set_devices_event_callback setDevicesCallback,
                                 AudioClientLogCallback logCallback)
        {
            // startStopLock is static, so starts and stops are serialized across every manager
            // instance, though only the calls made inside the block are covered.
            lock (startStopLock)
            {
                LogManager.Instance.LogInfo("AudioSessionManager:starting session");
                // Moves stopped to starting atomically, so a second start while one is pending or
                // running fails with BAD_STATE.
                if (!SetStateIf(State.starting, State.stopped))
                {
                    error(audio_client_session_failure_code.BAD_STATE, "Audio session is not stopped.");
                    return;
                }
                if (CurrentSession != null)
                {
                    error(audio_client_session_failure_code.BAD_STATE,
                          "Already have an active audio session. Stop it before starting another one.");
                    return;
                }
                sessionConnectionCallback = sessionConnectionCallbackArg;
                // The mock takes precedence; an AudioClient is wired to connectionCallback rather
                // than the caller's listener so failures can be handled here first.
                IAudioSession session = (mockAudioSession != null) ? mockAudioSession :
                                         new AudioClient(connectionCallback, volumeCallback, qualityCallback, audioMetricsCallback,setDevicesCallback, logCallback);
                session?.SetCvpFlags(info.cvp, info.cvp_pref);

                AudioDevice[] devices = session.GetAudioDevices();
                // info is a struct passed by value, so nulling an unavailable device ID changes
                // only the copy handed to the session, not the caller's.
                if (info.mic_device_id != null &&
                    devices.Where(x => x.Id == info.mic_device_id).FirstOrDefault() == null)
                { // Our preferred mic device not currently avaiable
                    info.mic_device_id = null;
                }
                if (info.spk_device_id != null &&
                    devices.Where(x => x.Id == info.spk_device_id).FirstOrDefault() == null)
                { // Our preferred speaker device not currently avaiable
                    info.spk_device_id = null;
                }

                // Set before starting so that StopSession and connectionCallback can reach the
                // session while the start is still pending.
                currentSession = session;
                session.StartSession(currentUserId, info,
                                 () => { currentSession = session;
                                         // Only moves to started if the state is still starting;
                                         // if a stop began meanwhile, the state stays stopping.
                                         SetStateIf(State.started, State.starting);
                                         ok();},
                                 (audio_client_session_failure_code code, String err )=>
                                 {
                                     currentSession = null;
                                     SetStateIf(State.stopped, State.starting);
                                     error(code, err);
                                 });
            }
        }

        public void StopSession(Action ok, Action<String> error)
        {
            lock (startStopLock)
            {
                LogManager.Instance.LogInfo("AudioSessionManager:stopping session");
                // Accepts a session that is still starting as well as one already started.
                if (!SetStateIf(State.stopping, State.starting, State.started))
                {
                    error("Audio session is already stopped or stopping. " + CurrentState);
                    return;
                }
                IAudioSession session = CurrentSession;
                if (session == null)
                {
                    error("No current session to stop");
                    return;
                }
                session.StopSession(() =>
                {
                    currentSession = null;
                    sessionConnectionCallback = null;
                    SetStateIf(State.stopped, State.stopping);
                    ok();
                },
                (String err) =>
                {
                    error(err);
                    LogManager.Instance.LogInfo("AudioSessionManager::StopSession not sure why we get this err=" + err);
                    // After reporting the error, the manager goes back to stopped so a later start
                    // can proceed.
                    ReleaseStoppedSession(session);
                });
            }
        }

        /// <summary>
        /// Clears the stopped session and goes back to stopped, unless a newer session has
        /// replaced it since its stop began.
        /// </summary>
        private void ReleaseStoppedSession(IAudioSession session)
        {
            if (currentSession != session) return;
            currentSession = null;
            sessionConnectionCallback = null;
            SetStateIf(State.stopped, State.stopping);
        }


        /**
        When setting state we only set it if the current state is one of the specified state arguments.
        */
        private Boolean SetStateIf(State newState, params State[] startingState)
        {
            // Logged before the lock, so the state shown may differ from the one the test actually
            // sees.
            LogManager.Instance.LogInfo(String.Format("AudioSessionManager:: trying to set state={0} with currentState={1}", newState, CurrentState));
            lock (stateLock)
            {
                // An explicit null array accepts any state; a call with no starting states passes
                // an empty array, which matches nothing and returns false.
                if (startingState == null || startingState.Contains(CurrentState))
                {
                    CurrentState = newState;                   
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }


        private static readonly object startStopLock = new object();

        public void PlayAudioCue(AudioCue id, bool loop)
        {
            // Read once into a local so the null check and the call use the same session even if
            // it is cleared meanwhile; without a session the cue request is dropped.
            IAudioSession session = CurrentSession;
            if (session != null)
            {
                session.PlayAudioCue(id, loop);
            }
        }

        public void StopAudioCue(AudioCue id)
        {
            IAudioSession session = CurrentSession;
            if (session != null)
            {
                session.StopAudioCue(id);
            }
        }

        public AudioResult ReachabilityForHost(string host, XtlTransportMode mode)
        {
            // A Reachability checker is created on first use and reused afterwards.
            if (reachability == null)
            {
                reachability = new Reachability();
            }
            Boolean result; 
            try
            {
                result = reachability.ReachabilityForHost(host, mode);
            }
            catch (Exception)
            {
                // Any failure of the native check counts as unreachable rather than propagating.
                result = false;
            }
            AudioResult ar = new AudioResult(host, mode, result);
            return ar;
        }
    }
}
