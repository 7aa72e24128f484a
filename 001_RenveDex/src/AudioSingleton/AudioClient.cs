/*
 * Owns one native audio client for the whole process and exposes session, device, mute and cue
 * operations over it. The private constructor creates the native peer, preloads cues, passes
 * hardware information and sets processing flags. Every public call then runs through a
 * synchronized wrapper that takes one lock and reports when the peer is missing. StartSession
 * registers the device-change callback, drops requested device ids not in the current list, builds
 * the session and starts it, and StopSession unregisters the callback and stops it. currentSession
 * marks whether audio is available, and the finalizer stops any session before destroying the
 * native peer.
 */
using RenveDex.Audio;
using RenveDex.Helpers;
using RenveDex.Instrumentation;
using RenveDex.Managers;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Threading;

namespace RenveDex.AudioSingleton
{
    public sealed class AudioClient
    {
        #region singleton implementation
        /// <summary>
        /// With its default mode, Lazy builds the instance only once, on first access to Instance,
        /// even when several threads ask at the same time.
        /// </summary>
        private static readonly Lazy<AudioClient> audioClient =
            new Lazy<AudioClient>(() => new AudioClient());

        public static AudioClient Instance { get { return audioClient.Value; } }
        #endregion

        #region public methods
        /// <summary>
        /// Runs entirely under the lock. It returns AUDIO_CLIENT_OK when the native session
        /// started. On failure it calls error and returns AUDIO_CLIENT_ERR_SESSION_NOT_STARTED,
        /// leaving currentSession null. A failed callback registration or region discovery is only
        /// logged, and the method still returns OK.
        /// </summary>
        public audio_client_status_t StartSession(
            String host,
            int port,
            string ws_url,
            string call_uuid,
            string profile_uuid,
            ConnectionEvent.Callback connection_callback,
            Action ok, 
            Action<AudioClientSession.FailureCode, String> error,
            VolumeMessage.Callback volume_callback,
            QualityMessage.Callback quality_callback,
            AudioMetrics.Callback audio_metrics_callback,
            DeviceEvent.Callback device_event_callback,
            bool mic_mute,
            bool spk_mute,
            bool presenter,
            string mic_device_id,
            string spk_device_id)
        {

            return synchronized(() =>
             {
                 LogManager.Instance.LogInfo(string.Format("AudioClient::StartSession - User ID: {0}", profile_uuid));

                 // Set devices changed event callback
                 deviceEventCallbackDelegate = DeviceEvent.GetNativeDeviceEventCallback(device_event_callback);
                 
                 // The delegate is kept in deviceEventCallbackDelegate so the garbage collector
                 // does not reclaim it while native code holds its function pointer. It is
                 // registered before the session starts.
                 audio_client_status_t setResult = audio_client_set_devices_event_callback(
                     nativePeer,
                     Marshal.GetFunctionPointerForDelegate(deviceEventCallbackDelegate),
                     IntPtr.Zero);
                 // A failed registration is logged as a warning, and the session start goes on.
                 if (setResult != audio_client_status_t.AUDIO_CLIENT_OK)
                 {
                     LogManager.Instance.LogWarning(string.Format("Set Device Event Callback failed, error {0}", setResult));
                 }

                 // GetAudioDevices takes the same lock again. Monitor locks are reentrant, so this
                 // nested call on the same thread does not block.
                 var devices = GetAudioDevices();

                 // A requested id that no listed device has is replaced with null before the
                 // session is built. The other id is checked on its own and is kept if it is
                 // present.
                 if (mic_device_id != null && devices.Where(x => x.Id == mic_device_id).FirstOrDefault() == null)
                 {
                     mic_device_id = null;
                 }

                 if (spk_device_id != null && devices.Where(x => x.Id == spk_device_id).FirstOrDefault() == null)
                 {
                     spk_device_id = null;
                 }

                 // The filtered ids and all callbacks go into AudioClientSession.Build. The
                 // returned object holds the native session struct that the calls below pass by
                 // ref.
                 currentSession = AudioClientSession.Build(
                     host,
                     port,
                     ws_url,
                     call_uuid,
                     profile_uuid,
                     connection_callback,
                     ok,
                     error,
                     volume_callback,
                     quality_callback,
                     audio_metrics_callback,
                     mic_mute,
                     spk_mute,
                     presenter,
                     mic_device_id,
                     spk_device_id);

                 // Build returning null is reported as AUDIO_INIT_FAILED, which is distinct from
                 // the BAD_STATE used below when the native start fails.
                 if (currentSession == null)
                 {
                     error(AudioClientSession.FailureCode.AUDIO_INIT_FAILED, "Unable to create audio client session");
                     return audio_client_status_t.AUDIO_CLIENT_ERR_SESSION_NOT_STARTED;
                 }

                 // Set the log dir if the debug recording bit is present in the cvp flag
                 if ((currentSession.nativePeer.cvp_module_flag & CvpModuleDebugRecording) > 0)
                 {
                     setResult = audio_client_set_audio_log_dir(nativePeer, LogHelper.GetLogFolder());
                     if (setResult != audio_client_status_t.AUDIO_CLIENT_OK)
                     {
                         LogManager.Instance.LogWarning(string.Format("audio_client_set_audio_log_dir failed, error {0}", setResult));
                     }
                 }

                 // The session struct is passed by ref, so native code receives a pointer to it.
                 // On failure currentSession is cleared, so IsAudioAvailable stays false.
                 var result = audio_client_start_session(nativePeer, ref currentSession.nativePeer);
                 if (result != audio_client_status_t.AUDIO_CLIENT_OK)
                 {
                     currentSession = null;
                     error(AudioClientSession.FailureCode.BAD_STATE, string.Format("Unable to start audio client session ({0})", result));
                     return audio_client_status_t.AUDIO_CLIENT_ERR_SESSION_NOT_STARTED;
                 }

                 // Region discovery runs on the started session against a fixed host from
                 // AudioConstants. Its failure does not undo the session.
                 result = audio_client_start_region_discovery(
                     nativePeer,
                     ref currentSession.nativePeer,
                     AudioConstants.kAudioClientRegionDiscoveryHost);
                 if (result != audio_client_status_t.AUDIO_CLIENT_OK)
                 {
                     LogManager.Instance.LogError($"startRegionDiscovery failed to start region discovery, error {result}");
                 }

                 LogManager.Instance.LogInfo("StartSession succeeded");
                 return audio_client_status_t.AUDIO_CLIENT_OK;

             }, error);
        }

        /// <summary>
        /// Calls ok only when the native stop succeeds. error can be called twice in one call, once
        /// for the callback reset and once for the stop. If the stop fails, currentSession is kept
        /// and IsAudioAvailable remains true.
        /// </summary>
        public void StopSession(Action ok, Action<String> error)
        {
            synchronized(() =>
             {
                 LogManager.Instance.LogInfo("AudioClient::StopSession - Stopping session...");

                 // Unset the devices changed callback
                 audio_client_status_t result = audio_client_set_devices_event_callback(nativePeer, IntPtr.Zero, IntPtr.Zero);
                 if (result != audio_client_status_t.AUDIO_CLIENT_OK)
                 {
                     error(string.Format("Unable to reset devices event callback ({0})", result));
                 }
                 else
                 {
                     // The delegate reference is dropped only after native code has been told to
                     // stop using its pointer.
                     deviceEventCallbackDelegate = null;
                 }

                 result = audio_client_stop_session(nativePeer);
                 if (result != audio_client_status_t.AUDIO_CLIENT_OK)
                 {
                     error(string.Format("Unable to stop audio client session ({0})", result));
                 }
                 else
                 {
                     currentSession = null;
                     LogManager.Instance.LogInfo("StopSession succeeded");
                     ok();
                 }
             }, error);
        }

        /// <summary>
        /// True between a successful StartSession and a successful StopSession. It reads
        /// currentSession without taking the lock.
        /// </summary>
        public bool IsAudioAvailable
        {
            get
            {
                return currentSession != null;
            }
        }

        public void SetCvpFlags(int module_flag, int pref_flag)
        {
            synchronized(() =>
            {
                audio_client_set_cvp_flags(nativePeer, module_flag, pref_flag);
            });
        }
        
        /// <summary>
        /// Returns an empty array when the native list cannot be fetched. The managed AudioDevice
        /// array is built from the native list before that list is destroyed. The list is destroyed
        /// either at once or, with the dispatch feature on, later on the dispatcher thread after
        /// this method has returned.
        /// </summary>
        public AudioDevice[] GetAudioDevices()
        {
            return synchronized(() =>
            {
                IntPtr devices = new IntPtr();

                audio_client_status_t result = audio_client_get_devices(nativePeer, ref devices);
                if (result != audio_client_status_t.AUDIO_CLIENT_OK)
                {
                    LogManager.Instance.LogError(string.Format("Unable to get audio devices, error ({0})", result));
                    return new AudioDevice[] { };
                }

                AudioDevice[] results = AudioDevice.GetAudioDevicesFromNativeList(devices);
                if(FeatureManager.Instance.GetIsDispatchAudioAPIEnabled())
                {
                    // The queued destroy runs on the dedicated dispatcher thread at Normal
                    // priority, outside _lock.
                    dispatcherThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action) (() =>
                    {
                        LogManager.Instance.LogInfo("AudioClientSingleton: Invoking audio_client_destroy_device_list");
                        audio_client_destroy_device_list(nativePeer, devices);
                    }));
                    return results;
                }

                // Without the dispatch feature, the list is destroyed synchronously while the lock
                // is still held.
                audio_client_destroy_device_list(nativePeer, devices);
                return results;
            });
        }

        /// <summary>
        /// The native side writes the device into buf, which has room for len characters.
        /// </summary>
        public void GetMicDevice(StringBuilder buf, int len)
        {
            synchronized(() =>
             {
                 // The StringBuilder is marshalled as an ANSI buffer. A failure is only logged,
                 // and no status is returned to the caller.
                 audio_client_status_t result = audio_client_get_mic_device(nativePeer, buf, len);
                 if (result != audio_client_status_t.AUDIO_CLIENT_OK)
                 {
                     LogManager.Instance.LogError(string.Format("Could not get mic device, error {0}", result));
                 }
             });
        }
        /// <summary>
        /// Unlike StartSession, this does not check the ids against the current device list before
        /// passing them to native code.
        /// </summary>
        public void SetDevices(string inputDeviceId, string outputDeviceId)
        {
            synchronized(() =>
            {
                // Native code expects a null string to set blank input/output device. Set as null if different language empty string representation exists
                inputDeviceId = string.IsNullOrEmpty(inputDeviceId) ? null : inputDeviceId;
                outputDeviceId = string.IsNullOrEmpty(outputDeviceId) ? null : outputDeviceId;

                LogManager.Instance.LogInfo(string.Format("AudioClientSetDevices setting input device id: {0}, output device id: {1}",
                    inputDeviceId,
                    outputDeviceId));

                audio_client_status_t result = audio_client_set_devices(nativePeer, inputDeviceId, outputDeviceId);
                if (result != audio_client_status_t.AUDIO_CLIENT_OK)
                {
                    LogManager.Instance.LogError(string.Format("Could not set devices, error {0}", result));
                }
            });
        }

        public void GetSpkDevice(StringBuilder buf, int len)
        {
            synchronized(() =>
             {
                 audio_client_status_t result = audio_client_get_spk_device(nativePeer, buf, len);
                 if (result != audio_client_status_t.AUDIO_CLIENT_OK)
                 {
                     LogManager.Instance.LogError(string.Format("Could not get speaker device, error {0}", result));
                 }

             });
        }

        public void SetRemoteMute()
        {
            synchronized(() =>
            {
                audio_client_set_remote_mute(nativePeer);
            });
        }

        /// <summary>
        /// The getter returns the native mic-mute state under the lock. The setter sends 1 or 0 and
        /// logs the outcome instead of throwing.
        /// </summary>
        public bool Muted
        {
            get
            {
                return synchronized(() =>
                {
                    return audio_client_get_mic_mute(nativePeer);
                });
            }
            set
            {
                synchronized(() =>
                {
                    audio_client_status_t result = audio_client_set_mic_mute(nativePeer, value ? 1 : 0);
                    if (result != audio_client_status_t.AUDIO_CLIENT_OK)
                    {
                        LogManager.Instance.LogError(string.Format("Could not set audio client muted to {0}. Error code: {1}", value, result));
                    }
                    else
                    {
                        LogManager.Instance.LogInfo("Set audio client muted to ", value.ToString());
                    }
                });
            }
        }

        public void StopAudioRecord()
        {
            synchronized(() =>
            {
                audio_client_status_t result = audio_client_stop_audio_record(nativePeer);
                if (result != audio_client_status_t.AUDIO_CLIENT_OK)
                {
                    LogManager.Instance.LogError(string.Format("Could not stop audio record, error {0}", result));
                }
            });
        }
        /// <summary>
        /// Forwards envVarName and defaultValue to native code, which supplies the returned
        /// integer.
        /// </summary>
        public int GetEvmevoEnv(String envVarName, int defaultValue)
        {
            return synchronized(() =>
             {
                 return audio_client_get_evmevo_env(nativePeer, envVarName, defaultValue);
             });
        }

        // Play audio cue, optionally looping
        public void PlayAudioCue(audio_cue_id cueId, bool loop = false)
        {
            synchronized(() =>
            {
                // The last argument, retrigger, is always false here.
                audio_client_status_t result = audio_client_play_cue(nativePeer, cueId, loop, false);
                if (result != audio_client_status_t.AUDIO_CLIENT_OK)
                {
                    LogManager.Instance.LogError(string.Format("Could not play cue {0}, error {1}", cueId, result));
                }
            });
        }

        // Stop any audio cue, playing or waiting; does nothing if not already playing
        public void StopAudioCue(audio_cue_id cueId)
        {
            synchronized(() =>
            {
                audio_client_status_t result = audio_client_stop_cue(nativePeer, cueId);
                if (result != audio_client_status_t.AUDIO_CLIENT_OK)
                {
                    LogManager.Instance.LogError(string.Format("Could not stop cue {0}, error {1}", cueId, result));
                }
            });
        }
        
        /**
         * Return the actual port number to use for establishing a connection given the base port number from a reachability response
         */
        public int PortFromBasePort(audio_client_transport_mode_t transport, int base_port)
        {
            return synchronized(() =>
             {
                 // This native call takes no peer, yet it still runs through synchronized. So it
                 // waits on _lock, and it triggers the missing-peer log when the client failed to
                 // initialize.
                 return audio_client_port_from_base_port(transport, base_port);
             });
        }
        #endregion

        #region private implementation

        #region cvp flags
        /// <summary>
        /// Module bits are combined with OR in the constructor. With enhanced echo cancel, delay
        /// estimator V2 and debug recording all on, 7 | 16 | 32 gives 55. Adding CvpModuleAec
        /// leaves 55, because 7 already has its lowest bit set.
        /// </summary>
        private const int CvpModuleEnhancedEchoCancel = 7;
        private const int CvpModuleDelayEstimatorV2 = 16;
        private const int CvpModuleDebugRecording = 32;
        private const int CvpModuleAec = 1;
        /// <summary>
        /// The pref flag is sent as this value only when AutoGain is off; otherwise it is 0.
        /// </summary>
        private const int CvpPrefMicDisableAgc = 1;
        #endregion
        
        #region native delegates
        private Logger.log_callback_t logCallbackDelegate;
        private DeviceEvent.audio_client_event_callback_t deviceEventCallbackDelegate;

        /// <summary>
        /// Each import uses the Cdecl convention. Functions returning audio_client_status_t report
        /// success as AUDIO_CLIENT_OK, while the int returned by audio_client_create reports
        /// success as 0.
        /// </summary>
        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_set_devices_event_callback(IntPtr peer, IntPtr cb, IntPtr user_data);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int audio_client_create(ref IntPtr peer, IntPtr log_callback, IntPtr log_callback_ctx, IntPtr inst_client);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void audio_client_destroy(IntPtr peer);
        
        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void audio_client_set_cvp_flags(IntPtr peer, int module_flag, int pref_flag);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_get_devices(IntPtr peer, ref IntPtr devices);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void audio_client_destroy_device_list(IntPtr peer, IntPtr devices);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_get_mic_device(IntPtr peer, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buf, int len);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool audio_client_get_mic_mute(IntPtr peer);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_get_spk_device(IntPtr peer, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buf, int len);
 
        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int audio_client_get_evmevo_env(IntPtr peer, [MarshalAs(UnmanagedType.LPStr)] String env_var_name, int def_val);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_play_cue(IntPtr peer, audio_cue_id n, bool loop, bool retrigger);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void audio_client_set_remote_mute(IntPtr peer);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_preload_cues(IntPtr peer, IntPtr user_data);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_set_devices(IntPtr peer, [MarshalAs(UnmanagedType.LPStr)] string inputDeviceId, [MarshalAs(UnmanagedType.LPStr)] string outputDeviceId);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_stop_audio_record(IntPtr peer);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_set_mic_mute(IntPtr peer, int mute);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_set_presenter(IntPtr peer, int presenter);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_start_session(IntPtr peer, ref AudioClientSession.audio_client_session_t sess);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_stop_cue(IntPtr peer, audio_cue_id n);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_stop_session(IntPtr peer);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int audio_client_port_from_base_port(audio_client_transport_mode_t transport, int base_port);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_set_audio_log_dir(IntPtr peer, string log_dir);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_start_region_discovery(IntPtr peer, ref AudioClientSession.audio_client_session_t session, string hostname);

        [DllImport("AudioClient.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern audio_client_status_t audio_client_set_computer_system(IntPtr peer, string comp_sys);
        #endregion

        /// <summary>
        /// Static, so one dispatcher thread serves the process. GetAudioDevices posts device-list
        /// destruction to it, and the finalizer disposes it.
        /// </summary>
        private static EvmevoDispatcherThread dispatcherThread = new EvmevoDispatcherThread("AudioClientSingletonDispatcherThread", ThreadPriority.Normal);

        /// <summary>
        /// Serializes every native call made through synchronized. Nested synchronized calls on the
        /// same thread re-enter it.
        /// </summary>
        private readonly Object _lock = new Object();
        
        /// <summary>
        /// Stays IntPtr.Zero when the DLL check fails or when audio_client_create leaves it unset.
        /// synchronized logs each later use in that state.
        /// </summary>
        private IntPtr nativePeer;

        private InstrumentationClient instrumentation;

        // Track the current session so we can lazily tear it down
        private AudioClientSession currentSession;

        // Synchronized wrappers for all audio client operations
        #region synch wrappers
        private T synchronized<T>(Func<T> delegatemethod, Action<AudioClientSession.FailureCode, String> error = null)
        {
            // With no native peer, this calls error with AUDIO_INIT_FAILED if one was given, and
            // logs a stack trace that skips its first 20 frames. It then still runs the delegate
            // under the lock and returns its result.
            lock (_lock)
            {
                if (nativePeer == IntPtr.Zero)
                {
                    if(error != null)
                    {
                        error(AudioClientSession.FailureCode.AUDIO_INIT_FAILED, "No native peer, Audio Client not initialized properly");
                    }
                    string errmsg = string.Format("{0}\n{1}", "Native peer audio client is missing", new StackTrace(20).ToString());
                    LogManager.Instance.LogError(errmsg);
                }
                return delegatemethod();
            }
        }

        /// <summary>
        /// Runs a parameterless delegate through DynamicInvoke, so any exception it throws reaches
        /// the caller wrapped in a TargetInvocationException.
        /// </summary>
        private void synchronized(Delegate delegatemethod, Action<AudioClientSession.FailureCode, String> error)
        {
            synchronized<object>(() =>
             {
                 delegatemethod.DynamicInvoke();
                 return null;
             }, error);
        }

        /// <summary>
        /// Adapts a message-only error callback by discarding the failure code.
        /// </summary>
        private void synchronized(Delegate delegatemethod, Action<string> error)
        {
            synchronized(delegatemethod, (AudioClientSession.FailureCode code, String message) =>
             {
                 error(message);
             });
        }

        /// <summary>
        /// With no caller-supplied callback, a missing peer produces two error log entries: the
        /// plain message, then the message with the stack trace.
        /// </summary>
        private void synchronized(Delegate delegatemethod)
        {
            synchronized(delegatemethod, (string message) =>
             {
                 LogManager.Instance.LogError(message);
             });
        }
        #endregion

        #region constructor etc

        /// <summary>
        /// An early return leaves nativePeer at zero and skips the later steps. A failed cue
        /// preload or computer-system call is only logged, and construction continues.
        /// </summary>
        private AudioClient()
        {
            if (!Helper.CheckLoadAudioClientDLL())
            {
                return;
            }

            instrumentation = new InstrumentationClient("AudioClient.dll", "audioclient");

            // Held in a field for the lifetime of the instance, so the function pointer given to
            // audio_client_create stays backed by a live delegate.
            logCallbackDelegate = Logger.GetNativeLogCallback();

            int result = audio_client_create(ref nativePeer, Marshal.GetFunctionPointerForDelegate(logCallbackDelegate), IntPtr.Zero, instrumentation.instrumentation_client_handle);
            if (result != 0)
            {
                LogManager.Instance.LogError($"Could not create audio client, error {result}");
                return;
            }
            
            // Cues are preloaded once per process, before any PlayAudioCue call can run.
            audio_client_status_t cueresult = audio_client_preload_cues(nativePeer, IntPtr.Zero);
            if(cueresult != audio_client_status_t.AUDIO_CLIENT_OK)
            {
                LogManager.Instance.LogError($"Failed to preload cues, error {cueresult}");
            }

            // INFO: Computer system is important for AEC logic in native client
            string computerSystem = SystemHelper.Instance.GetHardwareInformation(HardwareKeyEnum.Win32_ComputerSystem);
            var computerSystemResult = audio_client_set_computer_system(nativePeer, computerSystem);
            if (computerSystemResult != audio_client_status_t.AUDIO_CLIENT_OK)
            {
                LogManager.Instance.LogError($"Could not set Computer System, error {computerSystemResult}");
            }

            // Flags are computed from config and feature switches and sent once. SetCvpFlags can
            // replace them later.
            int cvpModuleFlag = ConfigManager.AppSettings.EnhancedEchoCancel ? CvpModuleEnhancedEchoCancel : 0;
            int cvpPrefFlag = ConfigManager.AppSettings.AutoGain ? 0 : CvpPrefMicDisableAgc;
            if (FeatureManager.Instance.GetIsAudioDelayEstimatorV2Enabled())
            {
                cvpModuleFlag |= CvpModuleDelayEstimatorV2;
            }
            if(FeatureManager.Instance.GetIsAudioDebugRecordingEnabled())
            {
                cvpModuleFlag |= CvpModuleDebugRecording;
            }
            if (FeatureManager.Instance.GetIsAudioCvpAecEnabled())
            {
                cvpModuleFlag |= CvpModuleAec;
            }
            LogManager.Instance.LogInfo("AudioClient::Constructor: cvp_module_flag is ", cvpModuleFlag);
            // Sent without the lock, since the constructor runs inside Lazy's single
            // initialization.
            audio_client_set_cvp_flags(nativePeer, cvpModuleFlag, cvpPrefFlag);
        }

        
        /// <summary>
        /// Runs when the singleton is finalized and takes no lock. Order matters: any session is
        /// stopped before the peer is destroyed. The log callback delegate is released only after
        /// audio_client_destroy, so the pointer passed at creation stays backed until the peer is
        /// gone.
        /// </summary>
        ~AudioClient()
        {
            // Attempt to destroy the dispatcher thread
            dispatcherThread.Dispose();

            // A stop is attempted only when a session is tracked and the peer exists, and its
            // status is ignored.
            if (currentSession != null)
            {
                if (nativePeer != IntPtr.Zero)
                {
                    audio_client_stop_session(nativePeer);
                }
                currentSession = null;
            }

            // Clear the device event callback first
            deviceEventCallbackDelegate = null;

            // Clean up native objects
            if (instrumentation != null)
            {
                instrumentation.Dispose();
                instrumentation = null;
            }
            if (nativePeer != IntPtr.Zero)
            {
                audio_client_destroy(nativePeer);
                nativePeer = IntPtr.Zero;
            }

            logCallbackDelegate = null;
        }
        #endregion

        #endregion
        
    }
}
