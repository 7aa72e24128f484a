/*
 * Declares the native video client's enums, callback delegates and entry points, and wraps one
 * native peer handle made in the constructor. The constructor passes every callback delegate to
 * the native create call and throws if that call fails. Instance members then forward to native
 * functions with that peer. Most calls send their status through CheckResult, which logs it and
 * reports success as a bool, while create, Stop and device listing throw ApplicationException
 * instead. The static members choose or list cameras without a peer, so they can run before any
 * client exists. Destroy releases the peer and zeroes it, so it comes last, after Stop.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.Video
{
    /// <summary>
    /// Wraps one native video client peer. The repo names no library for the video client;
    /// "VideoClient.dll" is chosen in the style of AudioClient.dll and ScreenClient.dll.
    /// </summary>
    public class VideoClient : IVideoClient
    {
        /// <summary>
        /// Every DllImport below uses this constant, so all entry points resolve from one library
        /// name.
        /// </summary>
        private const string VideoClientDll = "VideoClient.dll";

        /// <summary>
        /// These are the severity levels the native logger passes to VideoClientLoggingLog, rising
        /// from 1 for trace to 6 for fatal. The numbers must match the native values.
        /// </summary>
        public enum video_client_loglevel_t
        {
            VIDEO_CLIENT_LOG_LEVEL_TRACE = 1,
            VIDEO_CLIENT_LOG_LEVEL_DEBUG = 2,
            VIDEO_CLIENT_LOG_LEVEL_INFO = 3,
            VIDEO_CLIENT_LOG_LEVEL_WARNING = 4,
            VIDEO_CLIENT_LOG_LEVEL_ERROR = 5,
            VIDEO_CLIENT_LOG_LEVEL_FATAL = 6,
        }

        /// <summary>
        /// Most native calls return this status. VIDEO_CLIENT_OK (0) is the only success value that
        /// CheckResult, Stop, the constructor and the device listing accept.
        /// </summary>
        public enum video_client_status_t
        {
            VIDEO_CLIENT_OK = 0,
            VIDEO_CLIENT_SERVICE_STOPPED = 1,
            VIDEO_CLIENT_ERR_MAX_RETRY_PERIOD_EXCEEDED = 2,
        }

        /// <summary>
        /// Arrives through VideoClientObserverServiceState together with a status and a control
        /// status. UNKNOWN is the only negative value.
        /// </summary>
        public enum video_client_service_state_t
        {
            VIDEO_CLIENT_STATE_UNKNOWN = -1,
            VIDEO_CLIENT_STATE_INIT = 0,
            VIDEO_CLIENT_STATE_STARTING = 1,
            VIDEO_CLIENT_STATE_CONNECTING = 2,
            VIDEO_CLIENT_STATE_CONNECTED = 3,
            VIDEO_CLIENT_STATE_STOPPING = 4,
            VIDEO_CLIENT_STATE_STOPPED = 5,
            VIDEO_CLIENT_STATE_FAILED = 6,
        }

        /// <summary>
        /// The callbacks are called from native threads; the caller keeps the delegates referenced
        /// for the life of the client.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VideoClientRendererRender(IntPtr peer, IntPtr track_definition, IntPtr image_data, uint len, IntPtr p_width, IntPtr p_height, IntPtr hd_mode);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VideoClientObserverServiceState(IntPtr peer, video_client_service_state_t state, video_client_status_t status, int control_status);
        /// <summary>
        /// The availability flag arrives as a C-style int, not a bool.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VideoClientObserverCameraSendAvailable(IntPtr peer, int is_available);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VideoClientObserverRequestTurnCreds(IntPtr peer);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VideoClientLoggingLog(video_client_loglevel_t level, string message, IntPtr ctx);
        /// <summary>
        /// Unlike the other callbacks, this one returns a status to its native caller. It receives
        /// a device pointer and user_data with each availability event.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate video_client_status_t VideoClientCaptureDeviceEvents(video_client_capture_device_event_t type, IntPtr device, IntPtr user_data);

        /// <summary>
        /// On success this fills peer by reference. The managed strings are marshaled as ANSI C
        /// strings and the delegates as native function pointers.
        /// </summary>
        [DllImport(VideoClientDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern video_client_status_t video_client_create(ref IntPtr peer, int version,
                                                                        [MarshalAs(UnmanagedType.LPStr)] string auth_token,
                                                                        [MarshalAs(UnmanagedType.LPStr)] string call_id,
                                                                        [MarshalAs(UnmanagedType.LPStr)] string control_url,
                                                                        [MarshalAs(UnmanagedType.LPStr)] string stun_server_url,
                                                                        video_client_service_type_t service_type,
                                                                        VideoClientRendererRender renderer,
                                                                        VideoClientObserverServiceState observer,
                                                                        VideoClientObserverCameraSendAvailable camera_send_available,
                                                                        VideoClientObserverRequestTurnCreds request_turn_creds,
                                                                        VideoClientLoggingLog logger,
                                                                        VideoClientCaptureDeviceEvents capture_device_events,
                                                                        IntPtr ctx,
                                                                        IntPtr inst_client);

        [DllImport(VideoClientDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern video_client_status_t video_client_start(IntPtr peer);

        [DllImport(VideoClientDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern video_client_status_t video_client_stop(IntPtr peer);

        /// <summary>
        /// This call returns nothing, so Destroy cannot detect a failure.
        /// </summary>
        [DllImport(VideoClientDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void video_client_destroy(IntPtr peer);

        [DllImport(VideoClientDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern video_client_status_t video_client_set_service_type(IntPtr peer, video_client_service_type_t service_type);

        /// <summary>
        /// uris is sent as an array of C string pointers with its length in uri_count, and TURN use
        /// is sent as an int flag.
        /// </summary>
        [DllImport(VideoClientDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern video_client_status_t video_client_update_turn_creds(IntPtr peer,
                                                                                   [MarshalAs(UnmanagedType.LPStr)] string username,
                                                                                   [MarshalAs(UnmanagedType.LPStr)] string password,
                                                                                   [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] uris,
                                                                                   int uri_count,
                                                                                   long ttl,
                                                                                   int turn_enabled);

        [DllImport(VideoClientDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern video_client_status_t video_client_set_pause(IntPtr peer, uint video_id, video_client_pause_type_t pause_type);

        /// <summary>
        /// Returns a C-style int, which IsHdVideoEnabled turns into a bool.
        /// </summary>
        [DllImport(VideoClientDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int video_client_is_hd_video_enabled(IntPtr peer);

        [DllImport(VideoClientDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern video_client_status_t video_client_set_capture_device(IntPtr peer, [MarshalAs(UnmanagedType.LPStr)] string device_id);

        /// <summary>
        /// Takes no peer, so it can be called before any VideoClient exists.
        /// </summary>
        [DllImport(VideoClientDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern video_client_status_t video_client_set_capture_device_before_create([MarshalAs(UnmanagedType.LPStr)] string device_id);

        /// <summary>
        /// Fills, by reference, a pointer to an array of device pointers and the number of elements
        /// in it.
        /// </summary>
        [DllImport(VideoClientDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern video_client_status_t video_client_get_capture_devices(ref IntPtr devices, ref int count);

        /// <summary>
        /// This is the release for the list returned by video_client_get_capture_devices;
        /// GetVideoCaptureDevices calls it after it has read every entry.
        /// </summary>
        [DllImport(VideoClientDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void video_client_destroy_capture_device_list(IntPtr devices);

        /// <summary>
        /// This class reads the returned pointer but never releases it.
        /// </summary>
        [DllImport(VideoClientDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr video_client_get_current_capture_device();

        // opaque object to associated peer
        private IntPtr peer;

        /// <summary>
        /// A failed create throws, so no VideoClient exists without a native peer.
        /// </summary>
        public VideoClient(string authToken, string callId, string controlUrl, string stunServerUrl,
                           video_client_service_type_t serviceType, int version,
                           VideoClientRendererRender renderer,
                           VideoClientObserverServiceState observer,
                           VideoClientObserverCameraSendAvailable cameraSendAvailable,
                           VideoClientObserverRequestTurnCreds requestTurnCreds,
                           VideoClientLoggingLog logger,
                           VideoClientCaptureDeviceEvents captureDeviceEvents,
                           IntPtr instrumentation)
        {
            // ctx is always IntPtr.Zero here, so every client passes the same zero ctx. The
            // instrumentation pointer goes into the inst_client slot that follows it.
            var result = video_client_create(ref peer, version, authToken, callId, controlUrl, stunServerUrl, serviceType,
                renderer, observer, cameraSendAvailable, requestTurnCreds, logger, captureDeviceEvents, IntPtr.Zero, instrumentation);

            // Any status other than OK aborts construction, so the caller never receives an
            // instance.
            if (result != video_client_status_t.VIDEO_CLIENT_OK)
            {
                throw new ApplicationException(string.Format("There was an error initializing/creating a video client, error {0}.", result));
            }
        }

        /// <summary>
        /// Turns a native status into a bool and a log line. OK is logged at info level and returns
        /// true. Any other status is logged as an error and returns false; the status prints as its
        /// enum name, or as its number if the value is undefined.
        /// </summary>
        private static bool CheckResult(video_client_status_t result, string description)
        {
            if (result == video_client_status_t.VIDEO_CLIENT_OK)
            {
                LogManager.Instance.LogInfo("VideoClient: ", description, " OK");
                return true;
            }

            LogManager.Instance.LogError(string.Format("VideoClient: {0} FAILED, error {1}", description, result));
            return false;
        }

        public video_client_service_type_t ServiceType
        {
            // The property is write-only, so a failed change is only logged and the setter cannot
            // report it.
            set { CheckResult(video_client_set_service_type(peer, value), "SetServiceType " + value); }
        }

        public void Start()
        {
            // A failed start is only logged, while Stop throws.
            CheckResult(video_client_start(peer), "Start");
        }

        public void Stop()
        {
            // Unlike Start, a failure here throws instead of being logged, so callers that stop
            // during teardown have to catch it.
            var result = video_client_stop(peer);
            if (result != video_client_status_t.VIDEO_CLIENT_OK)
            {
                throw new ApplicationException(string.Format("Could not stop the video client, error {0}.", result));
            }
        }

        public void Destroy()
        {
            // Zeroing the peer makes a second Destroy do nothing. Any other call made after
            // Destroy passes a zero peer to the native library.
            if (peer != IntPtr.Zero)
            {
                video_client_destroy(peer);
                peer = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Null credentials clear the TURN servers; isTurnEnabled says whether TURN may be used.
        /// </summary>
        public void UpdateTurnCreds(TurnSession turnSession, bool isTurnEnabled)
        {
            // A null session or a null Uris list becomes an empty array, so uris.Length is never
            // read from null. For example, a session with two URIs sends uri_count 2. A null
            // session sends a null username and password, no URIs and a ttl of 0.
            var uris = turnSession?.Uris?.ToArray() ?? new string[0];
            CheckResult(video_client_update_turn_creds(peer, turnSession?.Username, turnSession?.Password, uris, uris.Length,
                turnSession?.Ttl ?? 0, isTurnEnabled ? 1 : 0), "UpdateTurnCreds");
        }

        public void SetPause(uint videoId, video_client_pause_type_t pauseType)
        {
            CheckResult(video_client_set_pause(peer, videoId, pauseType), "SetPause " + pauseType);
        }

        public bool IsHdVideoEnabled()
        {
            // Any nonzero int counts as enabled, for example 1 or -1.
            return video_client_is_hd_video_enabled(peer) != 0;
        }

        public bool SetCurrentVideoCaptureDevice(string deviceId)
        {
            // This is the only instance call that gives the CheckResult outcome back to its
            // caller.
            return CheckResult(video_client_set_capture_device(peer, deviceId), "SetCurrentVideoCaptureDevice");
        }

        /// <summary>
        /// Picks the camera that the next created client opens.
        /// </summary>
        public static void SetCurrentVideoCaptureDeviceBeforeCreate(string deviceId)
        {
            // Static because it needs no peer; the result is only logged.
            CheckResult(video_client_set_capture_device_before_create(deviceId), "SetCurrentVideoCaptureDeviceBeforeCreate");
        }

        /// <summary>
        /// Each device's name, id and flags are copied before the native list is destroyed. Throws
        /// ApplicationException when the native side cannot list the devices.
        /// </summary>
        public static List<VideoCaptureDevice> GetVideoCaptureDevices()
        {
            var listPtr = IntPtr.Zero;
            var count = 0;
            // listPtr and count start at zero, so a call that fills nothing produces an empty
            // list.
            var result = video_client_get_capture_devices(ref listPtr, ref count);
            if (result != video_client_status_t.VIDEO_CLIENT_OK)
            {
                throw new ApplicationException(string.Format("Could not list the video capture devices, error {0}.", result));
            }

            var devices = new List<VideoCaptureDevice>();
            // A null list with an OK status gives an empty result and nothing to release.
            if (listPtr != IntPtr.Zero)
            {
                // listPtr points to count device pointers.
                for (int i = 0; i < count; i++)
                {
                    // Each slot is one pointer wide. With 8-byte pointers, device i=2 is read at
                    // offset 16.
                    devices.Add(ToVideoCaptureDevice(Marshal.ReadIntPtr(listPtr, i * IntPtr.Size)));
                }
                // The list is released only after the loop, once every entry has been converted.
                video_client_destroy_capture_device_list(listPtr);
            }
            return devices;
        }

        /// <summary>
        /// Null when no camera is selected.
        /// </summary>
        public static VideoCaptureDevice GetCurrentVideoCaptureDevice()
        {
            var device = video_client_get_current_capture_device();
            // A zero pointer becomes null instead of a device object.
            return device == IntPtr.Zero ? null : ToVideoCaptureDevice(device);
        }

        private static VideoCaptureDevice ToVideoCaptureDevice(IntPtr device)
        {
            // PtrToStructure reads the function pointer table at the start of the device into
            // delegate fields, and the raw device pointer is passed along with that table.
            return new VideoCaptureDevice((video_capture_device_t)Marshal.PtrToStructure(device, typeof(video_capture_device_t)), device);
        }
    }
}
