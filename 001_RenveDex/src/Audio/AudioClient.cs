/*
 * Wraps a native audio library so the app can create one audio peer, start and stop a voice
 * session, and pick and mute audio devices. Every native call goes through the IEvmevoAudioClient
 * seam. The constructor creates the native peer and registers the instance as StaticAudioClient.
 * StartSession then fills the static session struct with settings and callback pointers and starts
 * the session. The native side reports back through function pointers: state changes are queued
 * onto the UI thread and run through a small state machine that completes or fails the pending
 * StartSession callbacks or raises connection events, while volume, quality and metrics arrays are
 * copied into managed lists. Dispose destroys the peer, frees the feature strings held in the
 * shared session struct and clears the static instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Threading;
using RenveDex.Instrumentation;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Properties;

namespace RenveDex.Audio
{
    /// <summary>
    /// Holds one native peer handle plus the managed callbacks that native events are forwarded to.
    /// Constructing an instance whose native create succeeds replaces whatever StaticAudioClient
    /// held before.
    /// </summary>
    public class AudioClient : IAudioSession, IDisposable
    {
        /// <summary>
        /// Seam over the native entry points. The constructor takes an implementation, so a
        /// substitute can replace the native library; when none is given it uses
        /// EvmevoAudioClient.
        /// </summary>
        public interface IEvmevoAudioClient
        {
            int AudioClientSessionInit(ref audio_client_session sess);
            int AudioClientSessionDump(ref audio_client_session sess, IntPtr audio_client);
            /// <summary>
            /// Writes the new native handle into peer. Callers treat a return of 0 as success and
            /// anything else as failure.
            /// </summary>
            int AudioClientCreate(ref IntPtr peer, AudioClientLogCallback logCallback, InstrumentationClient instrumentationClient);
            void AudioClientDestroy(IntPtr peer);
            void AudioClientSetCvpFlags(IntPtr peer, cvp_module module_flag, cvp_pref pref_flag);
            int AudioClientStartSession(IntPtr peer, ref audio_client_session sess);
            int AudioClientStopSession(IntPtr peer);
            int AudioClientSetMicMute(IntPtr peer, int mute);
            bool AudioClientGetMicMute(IntPtr peer);
            void AudioClientSetRemoteMute(IntPtr peer);
            int AudioClientPreloadCues(IntPtr peer, IntPtr user_data);
            int AudioClientPlayCue(IntPtr peer, AudioCue n, bool loop, bool retrigger);
            int AudioClientStopCue(IntPtr peer, AudioCue n);
            /// <summary>
            /// Writes a pointer to a native device list into devices. The caller copies what it
            /// needs and then hands that pointer back to AudioClientDestroyDeviceList, as
            /// GetAudioDevices does.
            /// </summary>
            audio_client_status_t AudioClientGetDevices(IntPtr peer, ref IntPtr devices);
            void AudioClientDestroyDeviceList(IntPtr peer, IntPtr devices);
            /// <summary>
            /// The caller supplies the StringBuilder and its length, and the native side writes the
            /// device id into that buffer.
            /// </summary>
            audio_client_status_t AudioClientGetMicDevice(IntPtr peer, StringBuilder buf, int len);
            audio_client_status_t AudioClientSetDevices(IntPtr peer, string inputDeviceId, string outputDeviceId);
            audio_client_status_t AudioClientGetSpkDevice(IntPtr peer, StringBuilder buf, int len);
            audio_client_status_t AudioClientStopAudioRecord(IntPtr peer);
            int AudioClientGetEvmevoEnv(IntPtr peer, string envVarName, int defaultValue);
            audio_client_status_t AudioClientSetAudioLogDir(IntPtr peer, string logDir);
            audio_client_status_t AudioClientStartRegionDiscovery(IntPtr peer, ref audio_client_session session, string hostname);
            audio_client_status_t AudioClientSetComputerSystem(IntPtr peer, string compSys);
        }

        /// <summary>
        /// Native code calls these delegate types through function pointers. The pointer does not
        /// keep the delegate reachable, so AudioClient stores each delegate instance in a field for
        /// as long as it lives.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AudioClientStateCallback(int state, int status, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void VolumeCallback(IntPtr volumes, int count, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int QualityCallback(IntPtr qualities, int count, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int AudioMetricsCallback(IntPtr audio_metrics_message, IntPtr userData);

        /// <summary>
        /// Default IEvmevoAudioClient. Each member forwards to a Cdecl export of AudioClient.dll,
        /// with extra handling in only three places: missing-DLL handling in create and
        /// get-devices, and optional dispatching of device-list release.
        /// </summary>
        public class EvmevoAudioClient : IEvmevoAudioClient
        {
            /// <summary>
            /// Keeps the log delegate reachable after its function pointer has been passed to
            /// audio_client_create.
            /// </summary>
            private AudioClientLogCallback loggingDelegate;
            /// <summary>
            /// A dedicated thread that runs device-list releases when the dispatch feature flag is
            /// on. AudioClientDestroy disposes it.
            /// </summary>
            private EvmevoDispatcherThread dispatcherThread = new EvmevoDispatcherThread("AudioClientDispatcherThread", System.Threading.ThreadPriority.Normal);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int audio_client_session_init(ref audio_client_session sess);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int audio_client_session_dump(ref audio_client_session sess, IntPtr audio_client);

            /// <summary>
            /// The second pointer is a context value for the log callback. AudioClientCreate always
            /// passes IntPtr.Zero for it.
            /// </summary>
            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int audio_client_create(ref IntPtr peer, IntPtr log_callback, IntPtr log_callback_ctx, IntPtr inst_client);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern void audio_client_destroy(IntPtr peer);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern void audio_client_set_cvp_flags(IntPtr peer, cvp_module module_flag, cvp_pref pref_flag);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int audio_client_start_session(IntPtr peer, ref audio_client_session sess);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int audio_client_stop_session(IntPtr peer);

            /// <summary>
            /// Reached only through the static AudioClientPortFromBasePort, so it needs no peer.
            /// </summary>
            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int audio_client_port_from_base_port(audio_client_transport_mode_t transport, int base_port);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int audio_client_set_mic_mute(IntPtr peer, int mute);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int audio_client_set_remote_mute(IntPtr peer);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern bool audio_client_get_mic_mute(IntPtr peer);

            /// <summary>
            /// Wrapped by AudioClientSetPresenter, which is a public method of this class but not a
            /// member of the interface.
            /// </summary>
            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern void audio_client_set_presenter(IntPtr peer, int presenter);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int audio_client_preload_cues(IntPtr peer, IntPtr user_data);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int audio_client_play_cue(IntPtr peer, AudioCue n, bool loop, bool retrigger);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int audio_client_stop_cue(IntPtr peer, AudioCue n);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern audio_client_status_t audio_client_get_devices(IntPtr peer, ref IntPtr devices);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern void audio_client_destroy_device_list(IntPtr peer, IntPtr devices);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern audio_client_status_t audio_client_get_mic_device(IntPtr peer, StringBuilder buf, int len);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern audio_client_status_t audio_client_set_devices(IntPtr peer, string inputDeviceId, string outputDeviceId);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern audio_client_status_t audio_client_stop_audio_record(IntPtr peer);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern int audio_client_get_evmevo_env(IntPtr peer, string env_var_name, int def_val);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern audio_client_status_t audio_client_get_spk_device(IntPtr peer, StringBuilder buf, int len);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern audio_client_status_t audio_client_set_devices_event_callback(IntPtr peer, audio_client_event_t type, IntPtr device, IntPtr user_data);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern audio_client_status_t audio_client_set_audio_log_dir(IntPtr peer, string log_dir);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern audio_client_status_t audio_client_start_region_discovery(IntPtr peer, ref audio_client_session session, string hostname);

            [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern audio_client_status_t audio_client_set_computer_system(IntPtr peer, string comp_sys);

            /// <summary>
            /// Returns IntPtr.Zero when no log callback was supplied, so the native side receives a
            /// null function pointer rather than a pointer to nothing.
            /// </summary>
            private IntPtr GetLoggingCallback()
            {
                if (this.loggingDelegate == null)
                {
                    return IntPtr.Zero;
                }
                else 
                {
                    return Marshal.GetFunctionPointerForDelegate(this.loggingDelegate);
                }
            }

            public int AudioClientSessionInit(ref audio_client_session sess)
            {
                return audio_client_session_init(ref sess);
            }

            public int AudioClientSessionDump(ref audio_client_session sess, IntPtr audio_client)
            {
                return audio_client_session_dump(ref sess, audio_client);
            }

            /// <summary>
            /// status starts at 1, so when the DLL cannot be loaded the catch logs the problem and
            /// the method still returns a nonzero value. The constructor then takes that as a
            /// failed create.
            /// </summary>
            public int AudioClientCreate(ref IntPtr peer, AudioClientLogCallback log_callback, InstrumentationClient instrumentationClient)
            {
                this.loggingDelegate = log_callback;
                int status = 1;
                try 
                {
                    // The stored delegate is turned into a function pointer here, and the
                    // instrumentation client's native handle is passed alongside it.
                    status = audio_client_create(ref peer, this.GetLoggingCallback(), IntPtr.Zero, instrumentationClient.instrumentation_client_handle);
                } catch (DllNotFoundException) 
                {
                    LogManager.Instance.LogError("Caught DllNotFoundException: AudioClient.dll failed to load in AudioClientCreate." +
                                                    "This could mean that AudioClient.dll was not found or that a shared library it references (such as qwave.dll, WMI.dll, AVRT.dll, MMDevApi.dll, AUDIOSES.dll in Windows\\SysWOW64 was not found.");
                }
                return status;
            }

            /// <summary>
            /// Disposes the dispatcher thread before the native destroy call, so the thread is shut
            /// down by the time the peer is released.
            /// </summary>
            public void AudioClientDestroy(IntPtr peer)
            {
                this.dispatcherThread.Dispose();
                audio_client_destroy(peer);
            }

            public void AudioClientSetCvpFlags(IntPtr peer, cvp_module module_flag, cvp_pref pref_flag)
            {
                audio_client_set_cvp_flags(peer, module_flag, pref_flag);
            }

            public int AudioClientStartSession(IntPtr peer, ref audio_client_session sess)
            {
                return audio_client_start_session(peer, ref sess);
            }

            public int AudioClientStopSession(IntPtr peer)
            {
                return audio_client_stop_session(peer);
            }

            /// <summary>
            /// Static: it works from the transport mode and base port alone, without a peer.
            /// </summary>
            public static int AudioClientPortFromBasePort(audio_client_transport_mode_t transport, int base_port)
            {
                return audio_client_port_from_base_port(transport, base_port);
            }

            public int AudioClientSetMicMute(IntPtr peer, int mute)
            {
                return audio_client_set_mic_mute(peer, mute);
            }

            public bool AudioClientGetMicMute(IntPtr peer)
            {
                return audio_client_get_mic_mute(peer);
            }

            public void AudioClientSetRemoteMute(IntPtr peer)
            {
                audio_client_set_remote_mute(peer);
            }

            public void AudioClientSetPresenter(IntPtr peer, int presenter)
            {
                audio_client_set_presenter(peer, presenter);
            }

            public int AudioClientPreloadCues(IntPtr peer, IntPtr user_data)
            {
                return audio_client_preload_cues(peer, user_data);
            }

            public int AudioClientPlayCue(IntPtr peer, AudioCue n, bool loop, bool retrigger)
            {
                return audio_client_play_cue(peer, n, loop, retrigger);
            }

            public int AudioClientStopCue(IntPtr peer, AudioCue n)
            {
                return audio_client_stop_cue(peer, n);
            }

            public int AudioClientGetEvmevoEnv(IntPtr peer, string envVarName, int defaultValue)
            {
                return audio_client_get_evmevo_env(peer, envVarName, defaultValue);
            }

            public audio_client_status_t AudioClientStopAudioRecord(IntPtr peer)
            {
                return audio_client_stop_audio_record(peer);
            }

            /// <summary>
            /// result defaults to AUDIO_CLIENT_ERR, so a missing DLL produces an error status
            /// rather than an exception. GetAudioDevices compares the result with 0 to decide
            /// whether to read the list.
            /// </summary>
            public audio_client_status_t AudioClientGetDevices(IntPtr peer, ref IntPtr devices)
            {
                audio_client_status_t result = audio_client_status_t.AUDIO_CLIENT_ERR;
                try 
                {
                    result = audio_client_get_devices(peer, ref devices);
                } catch (DllNotFoundException) 
                {
                    LogManager.Instance.LogError("Caught DllNotFoundException: AudioClient.dll failed to load in AudioClientGetDevices." +
                                                    "This could mean that AudioClient.dll was not found or that a shared library it references (such as qwave.dll, WMI.dll, AVRT.dll, MMDevApi.dll, AUDIOSES.dll in Windows\\SysWOW64) was not found.");
                }
                return result;
            }

            /// <summary>
            /// When the feature flag is on, the release is queued with BeginInvoke and this method
            /// returns before the list is freed. Otherwise the list is freed synchronously on the
            /// calling thread.
            /// </summary>
            public void AudioClientDestroyDeviceList(IntPtr peer, IntPtr devices)
            { 
                if (FeatureManager.Instance.GetIsDispatchAudioAPIEnabled()) 
                {
                    this.dispatcherThread.Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            LogManager.Instance.LogInfo("AudioClient: Invoking audio_client_destroy_device_list");
                            audio_client_destroy_device_list(peer, devices);
                        }));
                }
                else
                {
                    audio_client_destroy_device_list(peer, devices);
                }            
            }

            public audio_client_status_t AudioClientGetMicDevice(IntPtr peer, StringBuilder buf, int len)
            {
                return audio_client_get_mic_device(peer, buf, len);
            }

            public audio_client_status_t AudioClientGetSpkDevice(IntPtr peer, StringBuilder buf, int len)
            {
                return audio_client_get_spk_device(peer, buf, len);
            }

            public audio_client_status_t AudioClientSetDevices(IntPtr peer, string inputDeviceId, string outputDeviceId)
            {
                return audio_client_set_devices(peer, inputDeviceId, outputDeviceId);
            }

            public audio_client_status_t AudioClientSetAudioLogDir(IntPtr peer, string logDir)
            {
                return audio_client_set_audio_log_dir(peer, logDir);
            }

            public audio_client_status_t AudioClientStartRegionDiscovery(IntPtr peer, ref audio_client_session sess, string hostname)
            {
                return audio_client_start_region_discovery(peer, ref sess, hostname);
            }

            public audio_client_status_t AudioClientSetComputerSystem(IntPtr peer, string compSys)
            {
                return audio_client_set_computer_system(peer, compSys);
            }
        }

        /// <summary>
        /// Codec identifiers numbered explicitly, with 0 for unknown and 1 through 10 for specific
        /// codecs.
        /// </summary>
        public enum CodecMode
        {
            kCodecUnknown = 0,      // audio modes
            kCodecMuLaw16KHz = 1,
            kCodecPCM16KHz16bit = 2,
            kCodecPCM8KHz16bit = 3,
            kCodecSpeexNarrowband = 4,
            kCodecSpeexWideband = 5,
            kCodecOpusLow = 6,
            kCodecOpusMedium = 7,
            kCodecOpusHigh = 8,
            kCodecMuLaw8KHz = 9,
            kCodecG722 = 10,
        };

        /// <summary>
        /// Bit flags: full duplex is speaker OR mic, 0x1 | 0x2 = 3.
        /// </summary>
        enum XtlConnectionType
        {
            XTL_CONNECTION_TYPE_SPK = 0x1,
            XTL_CONNECTION_TYPE_MIC = 0x2,
            XTL_CONNECTION_TYPE_FULL_DUPLEX = (XTL_CONNECTION_TYPE_SPK | XTL_CONNECTION_TYPE_MIC), // 3
        };

        /// <summary>
        /// setupSession writes XTL_TRANSPORT_DTLS (3) into both the service and transport fields of
        /// the session.
        /// </summary>
        public enum XtlTransportMode
        {
            XTL_TRANSPORT_UNKNOWN = 0,
            XTL_TRANSPORT_WEBSOCKET = 1,
            XTL_TRANSPORT_UDP = 2,
            XTL_TRANSPORT_DTLS = 3,
            XTL_TRANSPORT_WEBSOCKET_SSL = 4,
        }

        /// <summary>
        /// Native state callbacks deliver a raw int that is cast to this enum.
        /// handleAudioClientStateChange ignores UNKNOWN (-1) and records every other value in
        /// callState.
        /// </summary>
        public enum audio_client_state
        {
            AUDIO_CLIENT_STATE_UNKNOWN = -1,
            AUDIO_CLIENT_STATE_INIT = 0,
            AUDIO_CLIENT_STATE_CONNECTING = 1,
            AUDIO_CLIENT_STATE_CONNECTED = 2,
            AUDIO_CLIENT_STATE_RECONNECTING = 3,
            AUDIO_CLIENT_STATE_FAILED_TO_CONNECT = 4,
            AUDIO_CLIENT_STATE_DISCONNECTING = 5,
            AUDIO_CLIENT_STATE_DISCONNECTED_NORMAL = 6,
            AUDIO_CLIENT_STATE_DISCONNECTED_ABNORMAL = 7,
            AUDIO_CLIENT_STATE_SERVER_HUNGUP = 8,
        }

        /// <summary>
        /// Bit flags combined with OR. StartSession tests the DEBUG_RECORDING bit: for example 0x1
        /// | 0x20 = 0x21 has it set, so a log directory is configured.
        /// </summary>
        public enum cvp_module
        {
            CVP_MODULE_NONE = 0x0,
            CVP_MODULE_SUBBAND_AEC = 0x1,
            CVP_MODULE_NOISE_SUPPRESSOR = 0x2,
            CVP_MODULE_HALF_DUPLEX = 0x4,
            CVP_MODULE_GAIN_CONTROL = 0x8,
            CVP_MODULE_DELAY_ESTIMATOR_V2 = 0x10,
            CVP_MODULE_DEBUG_RECORDING = 0x20,
        }

        /// <summary>
        /// Preference flags, cast to int into the session's cvp_pref_flag field.
        /// </summary>
        public enum cvp_pref
        {
            CVP_PREF_NONE = 0x0,
            CVP_PREF_AUTOGAIN_OFF = 0x1
        }

        /// <summary>
        /// Static, so the delegate whose function pointer goes into session.proxy_param_callback
        /// stays reachable for the life of the process.
        /// </summary>
        private static RenveDex.Helpers.ProxyHelper.proxy_params_for_url_func proxy_cb = ProxyManager.loggingWrapper;

        /// <summary>
        /// Passed by ref to the native init, start and region-discovery calls. Field order and
        /// types set the layout the native side reads. Strings marshal as ANSI char pointers.
        /// </summary>
        public struct audio_client_session
        {
            public int service;
            public int transport;
            [MarshalAs(UnmanagedType.LPStr)] public string host;
            public int port;
            [MarshalAs(UnmanagedType.LPStr)] public string session_token;
            [MarshalAs(UnmanagedType.LPStr)] public string ws_url;
            public int call_id;
            public int locale;
            [MarshalAs(UnmanagedType.LPStr)] public string call_uuid;
            [MarshalAs(UnmanagedType.LPStr)] public string profile_uuid;
            public int mic_codec;
            public int spk_codec;
            public int mic_test_freq;
            public int spk_test_freq;
            // callbacks:
            public IntPtr state_callback;
            public IntPtr volume_callback;
            public IntPtr quality_callback;
            public IntPtr audio_metrics_callback;
            /// <summary>
            /// setupSession stores the peer handle here, and it comes back as the last argument of
            /// each callback.
            /// </summary>
            public IntPtr callback_ctx;
            // streams:
            public byte mic_mute;
            public byte spk_mute;
            public byte presenter;
            public int spk_route;
            /// <summary>
            /// Unmanaged array of num_features pointers to ANSI strings. setupSessionFeatures
            /// allocates it and disposeSessionFeatures frees it; IntPtr.Zero means there is no
            /// array.
            /// </summary>
            public IntPtr features;
            public int num_features;
            [MarshalAs(UnmanagedType.LPStr)] public string mic_device_id;
            [MarshalAs(UnmanagedType.LPStr)] public string spk_device_id;
            public IntPtr audio_diagnostic_source;
            public IntPtr proxy_param_callback;
            public int cvp_module_flag;
            public int cvp_pref_flag;
        };

        /// <summary>
        /// AUDIO_INIT_FAILED is 1, so the following codes are implicitly 2 and 3.
        /// </summary>
        public enum audio_client_session_failure_code
        {
            AUDIO_INIT_FAILED = 1,
            NETWORK_FAILED,
            BAD_STATE
        }

        /// <summary>
        /// Static, so a single session struct, including its feature allocation, is shared by all
        /// instances. Each StartSession overwrites its fields.
        /// </summary>
        static audio_client_session session = new audio_client_session();

        private static string kAudioClientRegionDiscoveryHost = "region-discovery.example";

        /// <summary>
        /// Managed consumers for connection events, volume lists, quality lists and metrics. The
        /// parameterless constructor leaves all four as null.
        /// </summary>
        private Action<ConnectionEvent> connectionCallback;
        private Action<IList<VolumeMessage>> volumeCallback;
        private Action<IList<QualityMessage>> qualityCallback;
        private Action<AudioMetricsMessage> audioMetricsCallback;
        private IEvmevoAudioClient evmevoAudioClient;

        /// <summary>
        /// Delegates bound to this instance's Ac... handlers. Holding them in fields keeps the
        /// function pointers handed to native code valid while the instance lives.
        /// </summary>
        private AudioClientStateCallback audioClientStatecallbackDelegate;
        private VolumeCallback volumecallbackDelegate;
        private QualityCallback qualitycallbackDelegate;
        private AudioMetricsCallback audioMetricsCallbackDelegate;

        /// <summary>
        /// Set in Dispose's finally block, so the object counts as disposed even when teardown
        /// throws, and any later Dispose call does nothing.
        /// </summary>
        private bool IsDisposed { get; set; }
        private AudioSessionInfo info;
        /// <summary>
        /// Native handle: zero until create writes it, and set back to zero when Dispose destroys
        /// it.
        /// </summary>
        private IntPtr peer;
        private InstrumentationClient instrumentation;
        /// <summary>
        /// Non-null while a StartSession is waiting for the native side to report CONNECTED or a
        /// failure. StartSession refuses to start again while this is set.
        /// </summary>
        private Action pendingConnectOKCallback;
        private Action<audio_client_session_failure_code, string> pendingConnectErrorCallback;
        /// <summary>
        /// Guards StopSession against overlapping or nested calls. It is checked and set under
        /// stopLock.
        /// </summary>
        private bool stopping = false;
        /// <summary>
        /// The last non-UNKNOWN native state, compared against each new state. It starts at the
        /// enum default 0, which is AUDIO_CLIENT_STATE_INIT.
        /// </summary>
        private audio_client_state callState;
        private Object stopLock = new object();
        private Object audioClientStateLock = new Object();

        /// <summary>
        /// Backing field of StaticAudioClient. Reads and writes happen under
        /// staticAudioClientCreateLock.
        /// </summary>
        private static AudioClient audioClient;
        private static object staticAudioClientCreateLock = new object();
        /// <summary>
        /// Kept in a field so the function pointer registered in the constructor stays valid.
        /// </summary>
        private Set_devices_event_callback setDevicesEventCallback;

        /// <summary>
        /// Class-level import of the same native entry point as the one declared inside
        /// EvmevoAudioClient, but with a callback pointer as the second argument. The constructor
        /// uses this one directly, bypassing the seam.
        /// </summary>
        [DllImport("AudioClient.dll", EntryPoint = "audio_client_set_devices_event_callback", CallingConvention = CallingConvention.Cdecl)]
        static extern audio_client_status_t audio_client_set_devices_event_callback(IntPtr peer, IntPtr cb, IntPtr user_data);

        /// <summary>
        /// Creates an instance with no managed callbacks, no log callback and the default native
        /// implementation. StaticAudioClient uses this constructor for lazy creation.
        /// </summary>
        public AudioClient()
            : this(null, null, null, null, null, null)
        {
        }

        public AudioClient(Action<ConnectionEvent> connectionCallback, Action<IList<VolumeMessage>> volumeCallback,
            Action<IList<QualityMessage>> qualityCallback, 
            Action<AudioMetricsMessage> audioMetricsCallback, 
            Set_devices_event_callback setDevicesEventCallback, 
            AudioClientLogCallback logCallback)
            : this(connectionCallback, volumeCallback, qualityCallback, audioMetricsCallback, setDevicesEventCallback, logCallback, null)
        { 
        }

        /// <summary>
        /// Order matters here: the delegates and the instrumentation client must exist before
        /// native create, which needs the instrumentation handle. Settings and callbacks are
        /// applied to the peer only after create succeeds.
        /// </summary>
        public AudioClient(Action<ConnectionEvent> connectionCallback, Action<IList<VolumeMessage>> volumeCallback,
            Action<IList<QualityMessage>> qualityCallback, 
            Action<AudioMetricsMessage> audioMetricsCallback, 
            Set_devices_event_callback setDevicesCallback, 
            AudioClientLogCallback logCallback, IEvmevoAudioClient nativeImpl)
        {
            // Falls back to the P/Invoke implementation when no substitute is supplied, so
            // evmevoAudioClient is non-null after construction.
            this.evmevoAudioClient = nativeImpl ?? new EvmevoAudioClient();

            this.connectionCallback = connectionCallback;
            this.volumeCallback = volumeCallback;
            this.qualityCallback = qualityCallback;
            this.audioMetricsCallback = audioMetricsCallback;

            // Method-group conversions bind these delegates to this instance, so native callbacks
            // reach this object's handlers.
            this.audioClientStatecallbackDelegate = this.AcAudioClientStateCallback;
            this.volumecallbackDelegate = this.AcVolumeCallback;
            this.qualitycallbackDelegate = this.AcQualityCallback;
            this.audioMetricsCallbackDelegate = this.AcAudioMetricsCallback;
            this.instrumentation = new InstrumentationClient("AudioClient.dll", "audioclient");
            this.setDevicesEventCallback = setDevicesCallback;

            // new IntPtr() is IntPtr.Zero. AudioClientCreate overwrites it through ref.
            this.peer = new IntPtr();

            // On a nonzero status the constructor stops here. The computer system info, the
            // device-event callback and static registration are all skipped, so StaticAudioClient
            // does not point at this instance.
            if (this.evmevoAudioClient.AudioClientCreate(ref this.peer, logCallback, this.instrumentation) != 0)
            {
                LogManager.Instance.LogError("Could not create audio client.");
                return;
            }

            // Hardware information is read and handed to the native peer. A non-OK status is only
            // logged.
            string hardwareInfo = SystemHelper.Instance.GetHardwareInformation(HardwareKeyEnum.Win32_ComputerSystem);
            audio_client_status_t status = evmevoAudioClient.AudioClientSetComputerSystem(this.peer, hardwareInfo);

            if (status != audio_client_status_t.AUDIO_CLIENT_STATUS_OK)
            {
                LogManager.Instance.LogError(string.Format("Could not set Computer System, error {0}", status));
            }
            // Registers the device-event callback, or a null pointer when none was supplied. The
            // returned status is not checked.
            audio_client_set_devices_event_callback(this.peer, this.GetSetDevicesCallback(), IntPtr.Zero);

            // Goes through the locked setter and replaces any previous static instance.
            StaticAudioClient = this;
        }

        /// <summary>
        /// Returns IntPtr.Zero when no device-event callback was supplied, otherwise a function
        /// pointer to the stored delegate.
        /// </summary>
        private IntPtr GetSetDevicesCallback()
        {
            if (this.setDevicesEventCallback == null) 
            {
                return IntPtr.Zero; 
            } else
            {
                return Marshal.GetFunctionPointerForDelegate(this.setDevicesEventCallback);
            }
        }

        public void SetCvpFlags(cvp_module module_flag, cvp_pref pref_flag)
        {
            this.evmevoAudioClient.AudioClientSetCvpFlags(this.peer, module_flag, pref_flag);
        }

        /// <summary>
        /// Asynchronous: this method only starts the native session. ok runs later from
        /// handleAudioClientStateChange when a CONNECTED state follows CONNECTING. Immediate
        /// failures call error before this method returns. Steps run in this order: native init of
        /// the shared session, filling in its fields, an optional log directory, native start,
        /// region discovery, then cue preload.
        /// </summary>
        public void StartSession(string currentUserId, AudioSessionInfo sess, Action ok, Action<audio_client_session_failure_code, string> error)
        {
            LogManager.Instance.LogInfo(string.Format("AudioClient::StartSession - User ID: {0}", currentUserId));

            // A start is already pending. The new caller receives BAD_STATE, and the earlier
            // pending callbacks stay untouched.
            if (this.pendingConnectOKCallback != null)
            {
                error(audio_client_session_failure_code.BAD_STATE, Resources.AudioClient_StartSession_Already_connecting_);
                return;
            }

            // info must be stored before setupSession, which reads info.is_khi_enabled rather than
            // its own parameter.
            this.info = sess;
            this.pendingConnectOKCallback = ok;
            this.pendingConnectErrorCallback = error;

            // Native init runs on the shared static session before setupSession writes this call's
            // values into it.
            int status = evmevoAudioClient.AudioClientSessionInit(ref session);
            if (status != 0)
            {
                // On failure the peer is torn down, the error callback runs, and the pending
                // fields are cleared so the already-connecting guard no longer blocks a new call.
                Dispose();
                this.pendingConnectErrorCallback(audio_client_session_failure_code.AUDIO_INIT_FAILED, Resources.AudioClient_StartSession_Unable_to_init_audio_client_session);
                this.pendingConnectOKCallback = null;
                this.pendingConnectErrorCallback = null;
                return;
            }

            this.setupSession(sess, currentUserId);

            // Only the DEBUG_RECORDING bit matters here. For example, a cvp of 0x2 leaves
            // active_session false, while 0x22 sets it to true.
            bool active_session = false;
            if ((sess.cvp & cvp_module.CVP_MODULE_DEBUG_RECORDING) > 0)
            {
                active_session = true;
            }

            if (active_session)
            {
                // The status enum is cast to int. A nonzero value is logged as a warning, and the
                // session still goes on to start.
                status = (int)evmevoAudioClient.AudioClientSetAudioLogDir(this.peer, LogHelper.GetLogFolder());

                if (status != 0)
                {
                    LogManager.Instance.LogWarning("audio_client_set_audio_log_dir failed ret: " + status);
                }
            }

            // The session is passed by ref, so the native side reads the fields setupSession just
            // filled in.
            status = evmevoAudioClient.AudioClientStartSession(this.peer, ref session);
            if (status != 0)
            {
                Dispose();
                this.pendingConnectErrorCallback(audio_client_session_failure_code.AUDIO_INIT_FAILED, Resources.AudioClient_StartSession_Unable_to_start_audio_client_session);
                this.pendingConnectOKCallback = null;
                this.pendingConnectErrorCallback = null;
                return;
            }

            // A failure to start region discovery is logged and does not stop the session.
            if (evmevoAudioClient.AudioClientStartRegionDiscovery(this.peer, ref session, kAudioClientRegionDiscoveryHost) != audio_client_status_t.AUDIO_CLIENT_STATUS_OK)
            {
                LogManager.Instance.LogError("startRegionDiscovery failed to start region discovery");
            }

            // With a zero peer, preload is skipped and status is forced to -1, so the failure
            // message below is logged.
            if (this.peer == IntPtr.Zero)
            {
                status = -1;
                LogManager.Instance.LogError("Peer was IntPtr.Zero in StartSession before AudioClientPreloadCues");
            }
            else
            {
                status = evmevoAudioClient.AudioClientPreloadCues(this.peer, IntPtr.Zero);
            }

            // A preload failure is only logged. From here on, the session outcome arrives through
            // the pending callbacks.
            if (status != 0)
            {
                LogManager.Instance.LogError("Failed to preload cues");
            }
        }

        /// <summary>
        /// Copies the caller's settings into the shared static session and attaches this instance's
        /// callback pointers, the auth token and the proxy callback. profile_uuid is taken from the
        /// current user held by UserManager.
        /// </summary>
        private void setupSession(AudioSessionInfo sess, string currrentUserId)
        {
            session.service = (int)XtlTransportMode.XTL_TRANSPORT_DTLS;
            session.transport = (int)XtlTransportMode.XTL_TRANSPORT_DTLS;

            session.host = sess.host;
            session.port = sess.port;
            session.call_uuid = sess.call_uuid;
            session.profile_uuid = UserManager.Instance.GetUser().Id;
            session.mic_codec = (int)sess.micCodec;
            session.spk_codec = (int)sess.spkCodec;
            session.state_callback = this.GetStateCallback();
            session.volume_callback = this.GetVolumeCallback();
            session.quality_callback = this.GetQualityCallback();

            // The metrics callback pointer is written only when info.is_khi_enabled is set.
            // Otherwise this method leaves that field as it was.
            if (this.info.is_khi_enabled)
            {
                session.audio_metrics_callback = this.GetAudioMetricsCallback();   
            }           
            session.mic_mute =  (byte)(sess.micMute ? 1 : 0);
            session.spk_mute =  (byte)(sess.spkMute ? 1 : 0);
            session.presenter = (byte)(sess.presenter ? 1 : 0);
            session.session_token = RestRequestManager.Instance.AuthToken;
            session.ws_url = sess.ws_url;
            session.mic_device_id = sess.mic_device_id;
            session.spk_device_id = sess.spk_device_id;           
            // The native side echoes this value back as the last argument of each callback.
            session.callback_ctx = this.peer;
            session.proxy_param_callback = Marshal.GetFunctionPointerForDelegate(AudioClient.proxy_cb);
            session.cvp_module_flag = (int)sess.cvp;
            session.cvp_pref_flag = (int)sess.cvp_pref;

            // The static session may still hold a feature array from an earlier call. Freeing it
            // first means the new allocation does not overwrite and lose the old pointers.
            this.disposeSessionFeatures();

            this.setupSessionFeatures(sess);
        }

        /// <summary>
        /// Builds a native array of ANSI string pointers for the feature list. For a null or empty
        /// list it returns early, leaving features at zero as disposeSessionFeatures left it. For
        /// example, 3 features in a 64-bit process allocate 3 × 8 = 24 bytes, and each slot holds
        /// its own unmanaged string copy.
        /// </summary>
        private void setupSessionFeatures(AudioSessionInfo sess)
        {
            if (sess.features == null || sess.features.Count == 0)
            {
                return;
            }

            session.features = Marshal.AllocHGlobal(sess.features.Count * Marshal.SizeOf(typeof(IntPtr)));
            IntPtr nativeStringArrayPtr = session.features;

            foreach (string feature in sess.features)
            {                               
                // StringToHGlobalAnsi allocates a separate copy, and its address is written into
                // the current slot. disposeSessionFeatures frees it later.
                Marshal.StructureToPtr(Marshal.StringToHGlobalAnsi(feature), nativeStringArrayPtr, false);
                // Moves forward by one pointer width to the next slot.
                nativeStringArrayPtr = IntPtr.Add(nativeStringArrayPtr, Marshal.SizeOf(typeof(IntPtr)));
            }
            // Set only after every slot is filled, so disposeSessionFeatures walks exactly the
            // slots that hold strings.
            session.num_features = sess.features.Count;
        }

        /// <summary>
        /// Frees what setupSessionFeatures allocated: each string in the first num_features slots,
        /// then the array itself, then resets the fields to zero. Because of that reset, calling it
        /// twice, or with no array, does nothing the second time.
        /// </summary>
        private void disposeSessionFeatures()
        {
            if (session.features == IntPtr.Zero)
            {
                return;
            }

            IntPtr nativeStringArrayPtr = session.features;
            for (int i = 0; i < session.num_features; i++)
            {
                IntPtr nativeStringPtr = new IntPtr();
                // Reads the string pointer stored in the current slot.
                nativeStringPtr = (IntPtr)Marshal.PtrToStructure(nativeStringArrayPtr, typeof(IntPtr));
                if (nativeStringPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(nativeStringPtr);
                }
                nativeStringArrayPtr = IntPtr.Add(nativeStringArrayPtr, Marshal.SizeOf(typeof(IntPtr)));
            }

            // The array is released only after every string it points to has been freed.
            Marshal.FreeHGlobal(session.features);
            session.features = IntPtr.Zero;
            session.num_features = 0;
        }

        /// <summary>
        /// This helper and the three below turn the stored delegates into function pointers for the
        /// session struct. They stay valid only while this instance holds those delegates.
        /// </summary>
        private IntPtr GetStateCallback()
        {
            return Marshal.GetFunctionPointerForDelegate(this.audioClientStatecallbackDelegate);
        }

        private IntPtr GetVolumeCallback()
        {
            return Marshal.GetFunctionPointerForDelegate(this.volumecallbackDelegate);
        }

        private IntPtr GetQualityCallback()
        {
            return Marshal.GetFunctionPointerForDelegate(this.qualitycallbackDelegate);
        }

        private IntPtr GetAudioMetricsCallback()
        {
            return Marshal.GetFunctionPointerForDelegate(this.audioMetricsCallbackDelegate);
        }

        /// <summary>
        /// Returns the AudioSessionInfo stored by the last StartSession call, or null if
        /// StartSession has not run.
        /// </summary>
        public AudioSessionInfo GetSessionInfo()
        {
            return this.info;
        }

        /// <summary>
        /// Stops the native session if one exists and disposes this instance, then calls ok. A call
        /// that arrives while another stop is running returns at once without calling ok. error is
        /// never called.
        /// </summary>
        public void StopSession(Action ok, Action<string> error)
        {
            LogManager.Instance.LogInfo("AudioClient::StopSession - Stopping session...");
            lock (stopLock)
            {
                if (this.stopping)
                {
                    return;
                }
                this.stopping = true;
            }

            // The native stop and Dispose are skipped when audio is unavailable or there is no
            // current session. ok still runs in both cases.
            if (!AudioSessionManager.IsAudioAvailable)
            {
                LogManager.Instance.LogInfo("AudioClient.StopSession:: Audio is not available, skip stopping the session...");
            }
            else if (AudioSessionManager.Instance.CurrentSession == null)
            {
                LogManager.Instance.LogInfo("AudioClient.StopSession:: audio session is null, skip stopping the session...");
            }
            else
            {
                int status = this.evmevoAudioClient.AudioClientStopSession(this.peer);

                if (status != 0)
                {
                    LogManager.Instance.LogWarning("audio_client_stop_session failed ret: " + status);
                }
                else
                {
                    LogManager.Instance.LogInfo("audio_client_stop_session succeeded");
                }

                // Disposes whether or not the native stop succeeded. The peer is destroyed and
                // StaticAudioClient is cleared.
                Dispose();
            }
                                  
            // Reached on every path that got past the stopping check.
            ok();
            // Cleared so a later StopSession can run again.
            stopping = false;
        }

        /// <summary>
        /// Runs on the UI thread through AcAudioClientStateCallback, under audioClientStateLock.
        /// Each case compares the new state with the previous callState, which is updated only
        /// after the switch. For example, CONNECTING → CONNECTED runs ok, CONNECTED → RECONNECTING
        /// raises RECONNECT_START, and RECONNECTING → CONNECTED raises RECONNECT_OK.
        /// </summary>
        private void handleAudioClientStateChange(audio_client_state newState, audio_client_status_t status)
        {
            LogManager.Instance.LogInfo($"AudioClient::handleAudioClientStateChange - new state: {newState}; status: {status}");
            lock (audioClientStateLock)
            {
                // UNKNOWN is ignored completely and does not replace callState.
                if (newState == audio_client_state.AUDIO_CLIENT_STATE_UNKNOWN)
                {
                    return;
                }

                // These two status checks run for any state, before the state-specific handling.
                if (status == audio_client_status_t.AUDIO_CLIENT_ERR_PROXY_AUTHENTICATION_FAILED)
                {
                    this.connectionCallback(ConnectionEvent.PROXY_AUTH_ERROR);
                }

                if (status == audio_client_status_t.AUDIO_CLIENT_ERR_START_AUDIO)
                {
                    this.connectionCallback(ConnectionEvent.START_AUDIO);
                }

                switch (newState)
                {
                    case audio_client_state.AUDIO_CLIENT_STATE_CONNECTED:
                        // A poor network status on CONNECTED raises the event. The connection is
                        // still handled as usual, and callState still becomes CONNECTED.
                        if (status == audio_client_status_t.AUDIO_CLIENT_STATUS_NETWORK_IS_NOT_GOOD_ENOUGH_FOR_VOIP)
                        {
                            EventManager.Instance.Send(new NetworkIsPoorEvent());
                        }

                        // Completes a pending StartSession only on the first CONNECTED after
                        // CONNECTING. The pending fields are then cleared, which lets StartSession
                        // run again.
                        if (callState == audio_client_state.AUDIO_CLIENT_STATE_CONNECTING)
                        {
                            this.pendingConnectOKCallback();
                            this.pendingConnectOKCallback = null;
                            this.pendingConnectErrorCallback = null;
                        }
                        else if (callState == audio_client_state.AUDIO_CLIENT_STATE_RECONNECTING)
                        {
                            this.connectionCallback(ConnectionEvent.RECONNECT_OK);
                        }
                        break;

                    case audio_client_state.AUDIO_CLIENT_STATE_DISCONNECTED_NORMAL:
                        // From CONNECTING, the pending callbacks are dropped without calling
                        // either one.
                        if (callState == audio_client_state.AUDIO_CLIENT_STATE_CONNECTING)
                        {
                            /* connect operation cancelled by user */
                            this.pendingConnectOKCallback = null;
                            this.pendingConnectErrorCallback = null;
                        }
                        else if (callState == audio_client_state.AUDIO_CLIENT_STATE_CONNECTED)
                        {
                            /* user hung up, do nothing here */
                        }
                        else if (callState == audio_client_state.AUDIO_CLIENT_STATE_RECONNECTING)
                        {
                            this.connectionCallback(ConnectionEvent.RECONNECT_CANCELLED);
                        }
                        break;

                    // From CONNECTING, the session is stopped (which can dispose this instance)
                    // and then the pending error callback reports NETWORK_FAILED.
                    case audio_client_state.AUDIO_CLIENT_STATE_FAILED_TO_CONNECT:
                    case audio_client_state.AUDIO_CLIENT_STATE_DISCONNECTED_ABNORMAL:
                        // Both of these two states means the client disconnected from
                        // the audio because of some kind of failure. State 'failed to connect'
                        // is to be deprecated. We still want to handle it to be safe.
                        if (callState == audio_client_state.AUDIO_CLIENT_STATE_CONNECTING)
                        {
                            /* failed to connect to the media conference */
                            StopSession(() => { }, (msg) => { });
                            // The pending error callback is read after StopSession has returned,
                            // and StopSession does not clear it.
                            this.pendingConnectErrorCallback(audio_client_session_failure_code.NETWORK_FAILED, "Failed to connect.");
                            this.pendingConnectOKCallback = null;
                            this.pendingConnectErrorCallback = null;
                        }
                        else if (callState == audio_client_state.AUDIO_CLIENT_STATE_RECONNECTING)
                        {
                            this.connectionCallback(ConnectionEvent.RECONNECT_FAILED);
                        }
                        else if (callState == audio_client_state.AUDIO_CLIENT_STATE_CONNECTED)
                        {
                            this.connectionCallback(ConnectionEvent.CONNECTION_FAILURE);
                        }
                        break;

                    case audio_client_state.AUDIO_CLIENT_STATE_RECONNECTING:
                        // Only a move from CONNECTED raises RECONNECT_START. Entering RECONNECTING
                        // from any other state raises no event.
                        if (callState == audio_client_state.AUDIO_CLIENT_STATE_CONNECTED)
                        {
                            this.connectionCallback(ConnectionEvent.RECONNECT_START);
                        }
                        break;

                    case audio_client_state.AUDIO_CLIENT_STATE_SERVER_HUNGUP:
                        // The status picks the specific hangup event, and any other status falls
                        // back to plain SERVER_HUNGUP.
                        if (status == audio_client_status_t.AUDIO_CLIENT_ERR_CALL_AT_CAPACITY)
                        {
                            this.connectionCallback(ConnectionEvent.SERVER_HUNGUP_CALL_FULL);
                        }
                        else if (status == audio_client_status_t.AUDIO_CLIENT_ERR_JOINED_FROM_ANOTHER_DEVICE)
                        {
                            this.connectionCallback(ConnectionEvent.SERVER_HUNGUP_OTHER_DEVICE);
                        }
                        else if (status == audio_client_status_t.AUDIO_CLIENT_ERR_SHOULD_DISCONNECT_AUDIO)
                        {
                            this.connectionCallback(ConnectionEvent.SERVER_HUNGUP_DISCONNECT_AUDIO);
                        }
                        else
                        {
                            this.connectionCallback(ConnectionEvent.SERVER_HUNGUP);
                        }
                        break;
                }

                // Recorded after the switch so that each case sees the previous state.
                this.callState = newState;
            }
        }

        /// <summary>
        /// Called from native code. It only queues the handler on the UI thread and returns, so
        /// state handling runs later and in queue order.
        /// </summary>
        private void AcAudioClientStateCallback(int audioClientState, int status, IntPtr peer)
        {
            UIRunner.Instance.BeginInvoke(() =>
            {
                this.handleAudioClientStateChange((audio_client_state)audioClientState, (audio_client_status_t)status);
            });
        }

        /// <summary>
        /// Copies count contiguous VolumeMessage structs from native memory, stepping by the
        /// marshalled size of one struct. For example, count 3 reads at offsets 0, s and 2s. The
        /// list is delivered on the thread that called in, not on the UI thread.
        /// </summary>
        private void AcVolumeCallback(IntPtr volumes, int count, IntPtr peer)
        {
            IList<VolumeMessage> volumeMessages = new List<VolumeMessage>(count);

            for (int i = 0; i < count; i++)
            {
                VolumeMessage volumeMessage = new VolumeMessage();
                volumeMessage = (VolumeMessage)Marshal.PtrToStructure(volumes, typeof(VolumeMessage));
                volumeMessages.Add(volumeMessage);

                volumes = IntPtr.Add(volumes, Marshal.SizeOf(volumeMessage));
            }

            this.volumeCallback(volumeMessages);
        }

        /// <summary>
        /// Same copying pattern as the volume callback, for QualityMessage. It always returns 0 to
        /// the native caller.
        /// </summary>
        private int AcQualityCallback(IntPtr qualities, int count, IntPtr peer)
        {
            LogManager.Instance.LogInfo(string.Format("AudioClient::AcQualityCallback - count: {0}", count));
            IList<QualityMessage> qualityMessages = new List<QualityMessage>(count);

            for (int i = 0; i < count; i++)
            {
                var qualityMessage = new QualityMessage();
                qualityMessage = (QualityMessage)Marshal.PtrToStructure(qualities, typeof(QualityMessage));
                qualityMessages.Add(qualityMessage);

                qualities = IntPtr.Add(qualities, Marshal.SizeOf(qualityMessage));
            }

            this.qualityCallback(qualityMessages);

            return 0;
        }

        /// <summary>
        /// Copies a single AudioMetricsMessage out of native memory and passes it to the managed
        /// callback. It returns 0.
        /// </summary>
        private int AcAudioMetricsCallback(IntPtr audio_metrics_message, IntPtr peer)
        {
            var audioMetricsMessage = new AudioMetricsMessage();
            audioMetricsMessage = (AudioMetricsMessage)Marshal.PtrToStructure(audio_metrics_message, typeof(AudioMetricsMessage));
            this.audioMetricsCallback(audioMetricsMessage);
   
            return 0; 
        }

        /// <summary>
        /// Teardown runs only on the first call, and only when disposing is true. The peer is
        /// destroyed once and zeroed, the shared feature array is freed, and the instrumentation
        /// client is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (!this.IsDisposed)
                {
                    if (disposing)
                    {
                        // Clears the static instance whether or not it is this object, so the next
                        // StaticAudioClient read creates a fresh one.
                        StaticAudioClient = null;

                        if (peer != IntPtr.Zero)
                        {
                            this.evmevoAudioClient.AudioClientDestroy(this.peer);
                            this.peer = IntPtr.Zero;
                        }

                        // Frees the feature strings held in the shared static session, not
                        // per-instance memory.
                        this.disposeSessionFeatures();

                        this.instrumentation.Dispose();
                    }
                }
            }
            finally
            {
                this.IsDisposed = true;
            }
        }

        /// <summary>
        /// Standard dispose pattern: runs the full teardown and skips finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// On a 0 status, reads a native list holding a count and a pointer to an array of device
        /// pointers, and copies each device into an AudioDevice that also keeps its native pointer.
        /// The native list is then released, possibly later on the dispatcher thread. Any other
        /// status gives an empty array.
        /// </summary>
        public AudioDevice[] GetAudioDevices()
        {
            var devices = new List<AudioDevice>();
            var nativeListPtr = new IntPtr();

            if (this.evmevoAudioClient.AudioClientGetDevices(this.peer, ref nativeListPtr) == 0)
            {
                var nativeList = (xal_device_list_t)Marshal.PtrToStructure(nativeListPtr, typeof(xal_device_list_t));

                var ptr = nativeList.devices;

                for (int i = 0; i < nativeList.count; i++)
                {
                    // Each array slot holds a pointer to one device struct, which is dereferenced
                    // on the next line.
                    var devicePtr = (IntPtr)Marshal.PtrToStructure(ptr, typeof(IntPtr));
                    var device = (xal_device_t)Marshal.PtrToStructure(devicePtr, typeof(xal_device_t));
                    devices.Add(new AudioDevice(device, devicePtr));
                    ptr = IntPtr.Add(ptr, Marshal.SizeOf(typeof(IntPtr)));
                }
                // The list is released only when both the peer and the list pointer are non-zero.
                // Otherwise the log says which one was zero.
                if (peer == IntPtr.Zero || nativeListPtr == IntPtr.Zero)
                {
                    (peer == IntPtr.Zero ? ((Action)(() => LogManager.Instance.LogError("Peer is IntPtrZero in GetAudioDevices when trying to destory device list."))) : ((Action)(() => LogManager.Instance.LogError("devices is IntPtr.Zero in GetAudioDevices when trying to destory device list."))))();
                }
                else
                {
                    this.evmevoAudioClient.AudioClientDestroyDeviceList(this.peer, nativeListPtr);
                }
            }
            return devices.ToArray();
        }

        /// <summary>
        /// Reads the native list struct directly from the returned pointer, without checking the
        /// status or releasing the list.
        /// </summary>
        xal_device_list_t GetDevices()
        {
            var devices = new IntPtr();

            this.evmevoAudioClient.AudioClientGetDevices(this.peer, ref devices);

            return (xal_device_list_t)Marshal.PtrToStructure(devices, typeof(xal_device_list_t));
        }

        /// <summary>
        /// Lazily creates a default instance. The constructor registers itself through the setter,
        /// which takes the same lock again on the same thread, and Monitor allows that. If native
        /// create fails, the constructor never registers, so the getter returns null.
        /// </summary>
        public static AudioClient StaticAudioClient
        {
            get
            {
                lock (staticAudioClientCreateLock)
                {
                    if (AudioClient.audioClient == null)
                    {
                        new AudioClient();
                    }

                    return AudioClient.audioClient;
                }
            }
            set
            {
                lock (staticAudioClientCreateLock)
                {
                    AudioClient.audioClient = value;
                }
            }
        }

        /// <summary>
        /// Fills the caller's buffer with the current mic device. A non-OK status is only logged.
        /// </summary>
        public void GetMicDevice(StringBuilder buf, int len)
        {
            audio_client_status_t status = this.evmevoAudioClient.AudioClientGetMicDevice(this.peer, buf, len);

            if (status != audio_client_status_t.AUDIO_CLIENT_STATUS_OK)
            {
                LogManager.Instance.LogError(string.Format("Could not get mic device, error {0}", status));
            }
        }

        /// <summary>
        /// Empty ids become null, so the native side receives a null pointer rather than an empty
        /// string.
        /// </summary>
        public void SetDevices(string inputDeviceId, string outputDeviceId)
        {
            inputDeviceId = string.IsNullOrEmpty(inputDeviceId) ? null : inputDeviceId;
            outputDeviceId = string.IsNullOrEmpty(outputDeviceId) ? null : outputDeviceId;
            LogManager.Instance.LogInfo($"AudioClientSetDevices setting input device id: {inputDeviceId}, output device id: {outputDeviceId}");

            // With no peer, nothing is sent and the problem is only logged.
            if (this.peer != IntPtr.Zero)
            {
                audio_client_status_t status = this.evmevoAudioClient.AudioClientSetDevices(this.peer, inputDeviceId, outputDeviceId);

                if (status != audio_client_status_t.AUDIO_CLIENT_STATUS_OK)
                {
                    LogManager.Instance.LogError(string.Format("Could not set devices, error {0}", status));
                }
            }
            else
            {
                LogManager.Instance.LogError("Could not set devices, peer was null or IntPtr.Zero.");
            }
        }

        /// <summary>
        /// Fills the caller's buffer with the current speaker device. A non-OK status is only
        /// logged.
        /// </summary>
        public void GetSpkDevice(StringBuilder buf, int len)
        {
            audio_client_status_t status = this.evmevoAudioClient.AudioClientGetSpkDevice(this.peer, buf, len);

            if (status != audio_client_status_t.AUDIO_CLIENT_STATUS_OK)
            {
                LogManager.Instance.LogError(string.Format("Could not get speaker device, error {0}", status));
            }
        }

        public void SetRemoteMute()
        {
            this.evmevoAudioClient.AudioClientSetRemoteMute(this.peer);
        }

        /// <summary>
        /// The getter returns the native mic-mute flag. The setter sends 1 or 0 and treats a result
        /// of 0 as success, logging either outcome.
        /// </summary>
        public bool Muted
        {
            get
            {
                return this.evmevoAudioClient.AudioClientGetMicMute(this.peer);
            }
            set
            {
                // With a zero peer the setter logs an error and changes nothing.
                if (this.peer != IntPtr.Zero)
                {
                    int result = this.evmevoAudioClient.AudioClientSetMicMute(this.peer, value ? 1 : 0);
                    if (result != 0)
                    {
                        LogManager.Instance.LogError(string.Format("Could not set audio client muted to {0}. Error code: {1}", value.ToString(), result.ToString()));
                    }
                    else
                    {
                        LogManager.Instance.LogInfo("Set audio client muted to ", value.ToString());
                    }
                }
                else
                {
                    LogManager.Instance.LogError("Trying to AudioClient.SetMute when peer is IntPtr.Zero");
                }
            }
        }

        public void StopAudioRecord()
        {
            if (this.evmevoAudioClient != null)
            {
                // The status enum is cast to int, and any nonzero value is logged as an error.
                int result = (int)this.evmevoAudioClient.AudioClientStopAudioRecord(this.peer);
                if (result != 0)
                {
                    LogManager.Instance.LogError(string.Format("Could not stop audio record. Error code: {0}", result.ToString()));
                }
            }
        }

        /// <summary>
        /// Returns the native lookup result for envVarName, with defaultValue passed through as the
        /// fallback. Without a native implementation it returns defaultValue directly.
        /// </summary>
        public int GetEvmevoEnv(string envVarName, int defaultValue)
        {
            if (this.evmevoAudioClient != null)
            {
                return this.evmevoAudioClient.AudioClientGetEvmevoEnv(this.peer, envVarName, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Always passes false for retrigger. loop defaults to false, and the native status is
        /// ignored.
        /// </summary>
        public void PlayAudioCue(AudioCue cueId, bool loop = false)
        {
            if (this.evmevoAudioClient != null)
            {
                this.evmevoAudioClient.AudioClientPlayCue(this.peer, cueId, loop, false);
            }
        }

        /// <summary>
        /// Stops the given cue on this peer. The native status is ignored.
        /// </summary>
        public void StopAudioCue(AudioCue cueId)
        {
            if (this.evmevoAudioClient != null)
            {
                this.evmevoAudioClient.AudioClientStopCue(this.peer, cueId);
            }
        }


    }
}
