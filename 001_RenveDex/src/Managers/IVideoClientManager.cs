/*
 * Declares a single factory that builds an IVideoClient from four strings, a
 * video_client_service_type_t value and six delegate types nested in VideoClient, passed as
 * rendererDel, observerDel, cameraSendAvailableDel, requestTurnCredsDel, loggingDel and
 * captureDeviceEventsDel.
 */
using RenveDex.Video;

namespace RenveDex.Managers
{
    public interface IVideoClientManager
    {
        IVideoClient CreateVideoClient(string authToken, 
								   string callId, 
								   string control_url,
								   string stun_server_url,
								   video_client_service_type_t video_client_service_type, 
								   VideoClient.VideoClientRendererRender rendererDel, 
								   VideoClient.VideoClientObserverServiceState observerDel, 
								   VideoClient.VideoClientObserverCameraSendAvailable cameraSendAvailableDel, 
								   VideoClient.VideoClientObserverRequestTurnCreds requestTurnCredsDel,
								   VideoClient.VideoClientLoggingLog loggingDel,
								   VideoClient.VideoClientCaptureDeviceEvents captureDeviceEventsDel);
    }
}
