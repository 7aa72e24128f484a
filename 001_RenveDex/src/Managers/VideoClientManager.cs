/*
 * Creates video clients behind a lazily created singleton that SetMock and ResetMock can replace.
 * Each CreateVideoClient call builds a new InstrumentationClient and VideoClient, passing the
 * caller's connection details and callback delegates straight through along with the VERSION
 * constant.
 */
using RenveDex.Video;

namespace RenveDex.Managers
{
    public class VideoClientManager : IVideoClientManager
    {
        /// <summary>
        /// Passed as the version argument of every VideoClient this manager creates.
        /// </summary>
        private const int VERSION = 3;
        private static IVideoClientManager _instance;

        public static IVideoClientManager Instance
        {
            get
            {
                // The instance is created without locking, unlike the double-checked singletons in
                // the other managers.
                if (_instance == null)
                {
                    _instance = new VideoClientManager();
                }

                return _instance;
            }
        }

        public static void SetMock(IVideoClientManager mock)
        {
            _instance = mock;
        }

        public static void ResetMock()
        {
            _instance = null;
        }

        #region IVideoClientManager interface
        public IVideoClient CreateVideoClient(string authToken, string callId, string control_url, string stun_server_url, video_client_service_type_t video_client_service_type, VideoClient.VideoClientRendererRender rendererDel, VideoClient.VideoClientObserverServiceState observerDel, VideoClient.VideoClientObserverCameraSendAvailable cameraSendAvailableDel, VideoClient.VideoClientObserverRequestTurnCreds requestTurnCredsDel, VideoClient.VideoClientLoggingLog loggingDel, VideoClient.VideoClientCaptureDeviceEvents captureDeviceEventsDel)
        {
            // Each call creates its own InstrumentationClient and passes that client's handle to
            // the new VideoClient.
            Instrumentation.InstrumentationClient ic = new Instrumentation.InstrumentationClient("AudioClient.dll", "videoclient");
            return new VideoClient(authToken, callId, control_url, stun_server_url, video_client_service_type, VERSION, rendererDel, observerDel, cameraSendAvailableDel, requestTurnCredsDel, loggingDel, captureDeviceEventsDel, ic.instrumentation_client_handle);
        }
        #endregion
    }
}
