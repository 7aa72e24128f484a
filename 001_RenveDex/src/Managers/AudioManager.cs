using System;
using System.IO;
using RenveDex.Audio;

namespace RenveDex.Managers
{
    /// <summary>
    /// Plays the notification and call sounds, one at a time, on the UI thread. A one-shot cue that
    /// interrupts a repeating one (e.g. a message during ringing) queues the repeating cue, which
    /// plays again when the one-shot ends.
    /// </summary>
    public class AudioManager : IAudioManager
    {
        private static readonly AudioManager _instance = new AudioManager();
        private readonly string _soundFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sounds");
        private EvmevoMediaPlayer _player;
        private Audio? _current;
        private bool _repeat;
        private Audio? _queued;

        public static AudioManager Instance
        {
            get { return _instance; }
        }

        public void Play(Audio cue, bool repeat = false)
        {
            _queued = !repeat && _repeat && _current.HasValue ? _current : repeat ? null : _queued;
            Start(cue, repeat);
        }

        /// <summary>
        /// Stops the sound; with playBackQueued the queued cue is dropped too, without it the queued
        /// cue plays.
        /// </summary>
        public void Stop(bool playBackQueued = true)
        {
            var queued = _queued;
            _queued = null;
            _current = null;
            _repeat = false;
            if (_player != null)
            {
                _player.Stop();
            }
            if (!playBackQueued && queued.HasValue)
            {
                Start(queued.Value, true);
            }
        }

        private void Start(Audio cue, bool repeat)
        {
            var file = Path.Combine(_soundFolder, cue + ".wav");
            if (!File.Exists(file))
            {
                LogManager.Instance.LogWarning("AudioManager:: no sound file for ", cue);
                return;
            }
            if (_player == null)
            {
                _player = new EvmevoMediaPlayer();
                _player.MediaEnded += OnMediaEnded;
            }
            _current = cue;
            _repeat = repeat;
            _player.Stop();
            _player.Open(new Uri(file, UriKind.Absolute));
            _player.Play();
        }

        private void OnMediaEnded(object sender, EventArgs e)
        {
            if (_repeat && _current.HasValue)
            {
                _player.Position = TimeSpan.Zero;
                _player.Play();
                return;
            }
            _current = null;
            if (_queued.HasValue)
            {
                var queued = _queued.Value;
                _queued = null;
                Start(queued, true);
            }
        }
    }
}
