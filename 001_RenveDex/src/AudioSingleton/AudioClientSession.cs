/*
 * Builds the managed description of one audio call session that is handed to the native
 * AudioClient library. Build runs the private constructor. The constructor first asks the native
 * side to initialise an audio_client_session_t, then fills it with connection details, the current
 * auth token, mute flags, device ids, processing flags and function pointers for the managed
 * callbacks. The struct lives in nativePeer, and nativePeerHasValue records whether setup
 * succeeded; Build returns null when it did not. Feature names are copied into unmanaged memory by
 * setupSessionFeatures and released by disposeSessionFeatures from the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using RenveDex.Managers;
using RenveDex.Helpers;

namespace RenveDex.AudioSingleton {
    public sealed class AudioClientSession {
        /// <summary>
        /// Field order and types must match the native session struct, because a C# struct is laid
        /// out sequentially by default. LPStr strings marshal as ANSI char pointers, and the IntPtr
        /// callback fields carry function pointers.
        /// </summary>
        internal struct audio_client_session_t {
            public int service;

            public int transport;

            [MarshalAs(UnmanagedType.LPStr)]
            public string host;

            public int port;

            [MarshalAs(UnmanagedType.LPStr)]
            public string session_token;

            [MarshalAs(UnmanagedType.LPStr)]
            public string ws_url;

            public int call_id;

            public int locale;

            [MarshalAs(UnmanagedType.LPStr)]
            public string call_uuid;

            [MarshalAs(UnmanagedType.LPStr)]
            public string profile_uuid;

            public int mic_codec;

            public int spk_codec;

            public int mic_test_freq;

            public int spk_test_freq;

            public IntPtr state_callback;

            public IntPtr volume_callback;

            public IntPtr quality_callback;

            public IntPtr audio_metrics_callback;

            public IntPtr callback_ctx;

            public byte mic_mute;

            public byte spk_mute;

            public byte presenter;

            public int spk_route;

            public IntPtr features; // embedded features array

            public int num_features; // length of above array

            [MarshalAs(UnmanagedType.LPStr)]
            public string mic_device_id;
            [MarshalAs(UnmanagedType.LPStr)]
            public string spk_device_id;

            public IntPtr audio_diagnostic_source;

            public IntPtr proxy_param_callback;

            public int cvp_module_flag;

            public int cvp_pref_flag;
        }

        /// <summary>
        /// Last state seen by the state callback; StateMessage compares each new state with this
        /// value to pick an event, then overwrites it.
        /// </summary>
        internal audio_client_state_t callState = audio_client_state_t.AUDIO_CLIENT_STATE_UNKNOWN;

        /// <summary>
        /// False when native init failed; Build then returns null and the finalizer skips freeing
        /// features.
        /// </summary>
        internal bool nativePeerHasValue = false;
        internal audio_client_session_t nativePeer;

        /// <summary>
        /// These fields keep the delegates whose pointers are written into nativePeer reachable for
        /// as long as this object lives, so native code can still call them.
        /// </summary>
        private StateMessage.audio_client_state_callback_t connectionCallbackDelegate;
        private VolumeMessage.volume_state_callback_t volumeCallbackDelegate;
        private QualityMessage.quality_callback_t qualityCallbackDelegate;
        private ProxyHelper.proxy_params_for_url_func proxyCallbackDelegate;
        private AudioMetrics.audio_metrics_callback_t audioMetricsCallbackDelegate;

        public enum FailureCode {
            AUDIO_INIT_FAILED = 1,
            NETWORK_FAILED,
            BAD_STATE
        }

        private AudioClientSession(string host, int port, string ws_url, string call_uuid, string profile_uuid, ConnectionEvent.Callback connection_callback, Action ok, Action<FailureCode, string> error, VolumeMessage.Callback volume_callback, QualityMessage.Callback quality_callback, AudioMetrics.Callback audio_metrics_callback, bool mic_mute, bool spk_mute, bool presenter, string mic_device_id, string spk_device_id) {
            // Native init fills nativePeer by ref. Every assignment below comes after it, so the
            // chosen values are laid over whatever init wrote.
            audio_client_status_t status = audio_client_session_init(ref nativePeer);
            if (status != audio_client_status_t.AUDIO_CLIENT_OK)
            {
                LogManager.Instance.LogError($"Unable to instantiate unmanaged audio client session [{status}]");
                nativePeerHasValue = false;
                return;
            }

            connectionCallbackDelegate = StateMessage.GetNativeStateChangeCallback(this, connection_callback, ok, error);
            volumeCallbackDelegate = VolumeMessage.GetNativeVolumeMessageCallback(volume_callback);
            qualityCallbackDelegate = QualityMessage.GetNativeQualityMessageCallback(quality_callback);
            proxyCallbackDelegate = ProxyManager.loggingWrapper;
            audioMetricsCallbackDelegate = AudioMetrics.GetNativeAudioMetricCallback(audio_metrics_callback);


            // Fixed values written for every session; the two codec fields below are likewise
            // fixed.
            nativePeer.service = 3;
            nativePeer.transport = 3;

            nativePeer.host = host;
            nativePeer.port = port;

            // The token is taken as it stands when the session is built.
            nativePeer.session_token = RestRequestManager.Instance.AuthToken;
            nativePeer.ws_url = ws_url;
            nativePeer.call_uuid = call_uuid;
            nativePeer.profile_uuid = profile_uuid;

            nativePeer.mic_codec = 7;
            nativePeer.spk_codec = 7;

            nativePeer.state_callback = Helper.getFunctionPointerForDelegate(connectionCallbackDelegate);
            nativePeer.volume_callback = Helper.getFunctionPointerForDelegate(volumeCallbackDelegate);
            nativePeer.quality_callback = Helper.getFunctionPointerForDelegate(qualityCallbackDelegate);
            nativePeer.audio_metrics_callback = Helper.getFunctionPointerForDelegate(audioMetricsCallbackDelegate);

            // The native flags are single bytes: true becomes 1 and false becomes 0.
            nativePeer.mic_mute = mic_mute ? (byte)1 : (byte)0;
            nativePeer.spk_mute = spk_mute ? (byte)1 : (byte)0;
            nativePeer.presenter = presenter ? (byte)1 : (byte)0;

            // A null or empty list leaves features at zero and num_features at 0.
            List<string> allowedFeatures = UserManager.Instance.GetFeaturesForCurrentUser();
            setupSessionFeatures(ref nativePeer, allowedFeatures);

            nativePeer.mic_device_id = mic_device_id;
            nativePeer.spk_device_id = spk_device_id;

            nativePeer.proxy_param_callback = Helper.getFunctionPointerForDelegate(proxyCallbackDelegate);

            // Base bits come from the echo-cancel setting, then feature switches OR in further
            // bits. Example: echo cancel on and delay estimator V2 on gives 7 | 16 = 23. The AEC
            // switch adds bit 1, which 7 already contains.
            nativePeer.cvp_module_flag = ConfigManager.AppSettings.EnhancedEchoCancel ? 7 : 0;

            // Inverted from the setting: AutoGain on gives 0, off gives 1.
            nativePeer.cvp_pref_flag = ConfigManager.AppSettings.AutoGain ? 0 : 1;

            if (FeatureManager.Instance.GetIsAudioDelayEstimatorV2Enabled())
            {
                nativePeer.cvp_module_flag |= 16;
            }

            if (FeatureManager.Instance.GetIsAudioDebugRecordingEnabled())
            {
                nativePeer.cvp_module_flag |= 32;
            }

            if (FeatureManager.Instance.GetIsAudioCvpAecEnabled())
            {
                nativePeer.cvp_module_flag |= 1;
            }

            LogManager.Instance.LogInfo("AudioClientSession::Constructor: cvp_module_flag is ", nativePeer.cvp_module_flag);

            // Set last, so a session only counts as valid once every field above has been filled.
            nativePeerHasValue = true;
        }

        /// <summary>
        /// Returns null instead of a half-built object when native init fails, so callers must
        /// check the result.
        /// </summary>
        internal static AudioClientSession Build(string host, int port, string ws_url, string call_uuid, string profile_uuid, ConnectionEvent.Callback connection_callback, Action ok, Action<FailureCode, string> error, VolumeMessage.Callback volume_callback, QualityMessage.Callback quality_callback, AudioMetrics.Callback audio_metrics_callback, bool mic_mute, bool spk_mute, bool presenter, string mic_device_id, string spk_device_id)
        {
            var session = new AudioClientSession(host, port, ws_url, call_uuid, profile_uuid, connection_callback, ok, error, volume_callback, quality_callback, audio_metrics_callback, mic_mute, spk_mute, presenter, mic_device_id, spk_device_id);
            if (!session.nativePeerHasValue)
            {
                return null;
            }

            return session;
        }

        /// <summary>
        /// Releases the unmanaged feature strings and their array. The nativePeerHasValue guard
        /// means a failed init, or a second run, frees nothing.
        /// </summary>
        ~AudioClientSession() {
            if (nativePeerHasValue)
            {
                disposeSessionFeatures(ref nativePeer);
                nativePeerHasValue = false;
            }

            connectionCallbackDelegate = null;
            volumeCallbackDelegate = null;
            qualityCallbackDelegate = null;
            audioMetricsCallbackDelegate = null;
        }

        /// <summary>
        /// Allocates a pointer array of features.Count slots and stores in each slot the address of
        /// a new ANSI copy of one name. Example: three names in a 64-bit process allocate 24 bytes
        /// and write pointers at offsets 0, 8 and 16. This memory belongs to the object until
        /// disposeSessionFeatures frees it.
        /// </summary>
        private static void setupSessionFeatures(ref audio_client_session_t session, List<string> features)
        {
            if (features == null || features.Count == 0)
                return;

            session.features = Marshal.AllocHGlobal(features.Count * Marshal.SizeOf(typeof(IntPtr)));
            IntPtr feature_iter = session.features;
            foreach (var feature in features)
            {
                Marshal.StructureToPtr(Marshal.StringToHGlobalAnsi(feature), feature_iter, false);
                feature_iter = IntPtr.Add(feature_iter, Marshal.SizeOf(typeof(IntPtr)));
            }
            session.num_features = features.Count;
        }

        /// <summary>
        /// Walks the same slots that setupSessionFeatures wrote and frees each non-zero string,
        /// then frees the array itself. Resetting the pointer and count afterwards makes a repeated
        /// call return at once.
        /// </summary>
        private void disposeSessionFeatures(ref audio_client_session_t session)
        {
            if (session.features == IntPtr.Zero)
                return;
            IntPtr feature_iter = session.features;
            for (int i = 0; i < session.num_features; i++)
            {
                IntPtr feature_self = new IntPtr();
                feature_self = (IntPtr)Marshal.PtrToStructure(feature_iter, typeof(IntPtr));
                if (feature_self != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(feature_self);
                }
                feature_iter = IntPtr.Add(feature_iter, Marshal.SizeOf(typeof(IntPtr)));
            }
            Marshal.FreeHGlobal(session.features);
            session.features = IntPtr.Zero;
            session.num_features = 0;
        }

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void audio_client_session_dump(ref audio_client_session_t sess,
                                                                 IntPtr audio_client);


        /// <summary>
        /// Native initialiser for the session struct; its status decides whether the constructor
        /// goes on.
        /// </summary>
        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_session_init(ref audio_client_session_t sess);
    }
}
