/*
 * Contract that AudioSessionManager implements and that SetMock can replace: start or stop the
 * single session with success and error callbacks, reach the current session, play cues and check
 * an audio host's reachability.
 */
using System;
using System.Collections.Generic;
using static RenveDex.Audio.AudioClient;

namespace RenveDex.Audio
{
    public interface IAudioSessionManager
    {
        void StartSession(string currentUserId, AudioSessionInfo info,
                          Action<ConnectionEvent> connectionCallback,
                          Action<IList<VolumeMessage>> volumeCallback,
                          Action<IList<QualityMessage>> qualityCallback,
                          Action<AudioMetricsMessage> audioMetricsCallback,
                          Action ok, Action<audio_client_session_failure_code, string> error,
                          Set_devices_event_callback setDevicesCallback,
                          AudioClientLogCallback logCallback);
        IAudioSession CurrentSession { get; }
        void StopSession(Action ok, Action<string> error);
        /// <summary>
        /// The false default applies only when the call goes through this interface.
        /// </summary>
        void PlayAudioCue(AudioCue id, bool loop = false);
        void StopAudioCue(AudioCue id);
        AudioResult ReachabilityForHost(string host, XtlTransportMode mode);
    }
}
