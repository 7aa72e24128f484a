/*
 * Plays an Audio cue, optionally on repeat, and stops playback through a flag that defaults to
 * true.
 */
using System.Media;
using System.Windows;

namespace RenveDex.Managers
{
    public interface IAudioManager
    {
        void Play(Audio cue, bool repeat);
        void Stop(bool playBackQueued = true);
    }
}
