/*
 * Contract for one audio session: callback-based start and stop, mute control, cue playback,
 * device listing and session info, implemented by AudioClient or by a mock injected into
 * AudioSessionManager.
 */
using System;
using static RenveDex.Audio.AudioClient;

namespace RenveDex.Audio
{
    public interface IAudioSession
    {
        void SetCvpFlags(cvp_module module_flag, cvp_pref pref_flag);
        void StartSession(string currentUserId, AudioSessionInfo info, Action ok, Action<audio_client_session_failure_code, string> error);
        void StopSession(Action ok, Action<string> error);
        bool Muted { get; set; }
        void SetRemoteMute();
        void StopAudioRecord();
        void PlayAudioCue(AudioCue cueId, bool loop);
        void StopAudioCue(AudioCue cueId);
        AudioSessionInfo GetSessionInfo();
        AudioDevice[] GetAudioDevices();
    }
}
