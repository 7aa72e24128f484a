using RenveDex.Models;

namespace RenveDex.Video
{
    /// <summary>
    /// Managed wrapper around one native video client peer.
    /// </summary>
    public interface IVideoClient
    {
        video_client_service_type_t ServiceType { set; }
        void Start();
        /// <summary>
        /// Throws ApplicationException when the native stop fails, for example on a second stop.
        /// </summary>
        void Stop();
        void Destroy();
        void UpdateTurnCreds(TurnSession turnSession, bool isTurnEnabled);
        void SetPause(uint videoId, video_client_pause_type_t pauseType);
        bool IsHdVideoEnabled();
        bool SetCurrentVideoCaptureDevice(string deviceId);
    }
}
