/*
 * WPF MediaPlayer whose Play and Stop are redeclared as virtual, so subclasses can override
 * playback.
 */
using System.Windows.Media;

namespace RenveDex.Audio
{
    public class EvmevoMediaPlayer : MediaPlayer
    {
        public EvmevoMediaPlayer()
        {

        }

        public virtual void Play()
        {
            base.Play();
        }

        public virtual void Stop()
        {
            base.Stop();
        }
    }
}
