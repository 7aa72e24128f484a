/*
 * Keeps feature flags in the application settings held by ConfigManager, with Get, Save and Reset
 * methods per flag, and refreshes them from a remote feature list. AssessEnabledFeaturesAsync
 * fetches the list through the repository. OnFeaturesSucceeded then resets the flags to their
 * defaults and writes the value of each recognized feature, so flags missing from the response
 * fall back to defaults. The returned task completes with true only when a non-empty list was
 * applied. It completes with false when there is no feature endpoint, the fetch fails or the list
 * is empty. Each Save writes one setting and persists the settings at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using RenveDex.Models;
using RenveDex.Models.Repositories;

namespace RenveDex.Managers
{
    /// <summary>
    /// Singleton class to house feature flagging functionality and saved values
    /// </summary>
    public class FeatureManager
    {
        /// <summary>
        /// Created lazily on first access to Instance; apart from the flag below the class keeps no
        /// state of its own, since every value lives in ConfigManager.AppSettings.
        /// </summary>
        private static FeatureManager _instance;
        /// <summary>
        /// True until the first fetch whose success callback runs; it gates the
        /// SingletonAudioClient entry so that flag is taken from the server only once per
        /// FeatureManager.
        /// </summary>
        private bool isInitialFeatureQuery = true;

        // Define private constants to common feature keys
        private const string ConferenceAttendeeRemovalFeatureKey = "ConferenceAttendeeRemoval";
        /// <summary>
        /// These keys are matched by a string switch, which is exact and case-sensitive, against
        /// the Name of each returned feature; a name differing in case or spelling is ignored.
        /// </summary>
        private const string DesktopEarlyAdoptersRing = "DesktopEarlyAdoptersRing";
        private const string BusinessCallingFeatureKey = "BusinessCalling";
        private const string ExpressContactBlockingFeatureKey = "ExpressContactBlocking";
        private const string AudioDelayEstimatorV2FeatureKey = "AudioDelayEstimatorV2";
        private const string AudioDebugRecordingFeatureKey = "AudioDebugRecording";
        private const string AudioCvpAecFeatureKey = "AudioCvpAec";
        private const string VideoCoturnAccessFeatureKey = "VideoCoturnAccess";
        private const string KeyHealthIndicatorsFeatureKey = "KeyHealthIndicators";
        private const string RegionIndicatorFeatureKey = "RegionIndicator";
        private const string DesktopAutoUpgradeFeatureKey = "DesktopAutoUpgrade";
        private const string SingletonAudioClientFeatureKey = "WindowsSingletonAudioClient";
        private const string AspectRatioChangeFeatureKey = "AspectRatioChange";
        private const string DispatchAudioAPIKey = "DispatchAudioAPI";

        /// <summary>
        /// Singleton instance accessor.
        /// </summary>
        public static FeatureManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FeatureManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Reset all feature flags to defaults
        /// </summary>
        public void ResetSavedFeatures()
        {
            // Defaults are false for every flag here except DesktopExpressServer and
            // DesktopAutoUpgrade, whose reset methods save true. SingletonAudioClient is not reset
            // here, so it keeps its saved value across refreshes. Each call persists the settings,
            // so a full reset saves them fourteen times.
            ResetIsEarlyAdopterUser();
            ResetDesktopExpressServerEnabled();
            ResetConferenceAttendeeRemovalEnabled();
            ResetIsBusinessCallEnabled();
            ResetIsExpressContactBlockingEnabled();
            ResetIsAudioDelayEstimatorV2Enabled();
            ResetIsAudioDebugRecordingEnabled();
            ResetIsAudioCvpAecEnabled();
            ResetIsVideoCoturnAccessEnabled();
            ResetIsKeyHealthIndicatorsEnabled();
            ResetIsRegionIndicatorEnabled();
            ResetIsDesktopAutoUpgradeEnabled();
            ResetIsAspectRatioChangeEnabled();
            ResetIsDispatchAudioAPIEnabled();
        }

        public bool GetIsEarlyAdopterUser()
        {
            // Getters read the in-memory settings directly and never trigger a fetch, so they
            // return the last saved or loaded value until a refresh completes.
            return ConfigManager.AppSettings.IsEarlyAdopterUser;
        }

        public bool GetIsBusinessCallEnabled()
        {
            return ConfigManager.AppSettings.IsBusinessCallEnabled;
        }

        public bool GetIsExpressContactBlockingEnabled()
        {
            return ConfigManager.AppSettings.IsExpressContactBlockingEnabled;
        }

        public bool GetIsAudioDelayEstimatorV2Enabled()
        {
            return ConfigManager.AppSettings.IsAudioDelayEstimatorV2Enabled;
        }

        public bool GetIsAudioDebugRecordingEnabled()
        {
            return ConfigManager.AppSettings.IsAudioDebugRecordingEnabled;
        }

        public bool GetIsAudioCvpAecEnabled()
        {
            return ConfigManager.AppSettings.IsAudioCvpAecEnabled;
        }

        public bool GetIsVideoCoturnAccessEnabled()
        {
            return ConfigManager.AppSettings.IsVideoCoturnAccessEnabled;
        }

        public bool GetIsKeyHealthIndicatorsEnabled()
        {
            return ConfigManager.AppSettings.IsKeyHealthIndicatorsEnabled;
        }

        public bool GetIsRegionIndicatorEnabled()
        {
            return ConfigManager.AppSettings.IsRegionIndicatorEnabled;
        }

        /// <summary>
        /// This flag has no reset method and the refresh only writes it on the initial query, so
        /// afterwards its value changes only through SaveIsSingletonAudioClientEnabled.
        /// </summary>
        public bool GetIsSingletonAudioClientEnabled()
        {
            return ConfigManager.AppSettings.IsSingletonAudioClientEnabled;
        }

        public bool GetIsDesktopAutoUpgradeEnabled()
        {
            return ConfigManager.AppSettings.IsDesktopAutoUpgradeEnabled;
        }

        public bool GetIsAspectRatioChangeEnabled()
        {
            return ConfigManager.AppSettings.IsAspectRatioChangeEnabled;
        }

        public bool GetIsDispatchAudioAPIEnabled()
        {
            return ConfigManager.AppSettings.IsDispatchAudioAPIEnabled;
        }

        public void SaveIsEarlyAdopterUser(bool isEarlyAdopterUser)
        {
            ConfigManager.AppSettings.IsEarlyAdopterUser = isEarlyAdopterUser;
            // Every Save method follows this pattern: set the property, then persist all settings
            // immediately, so each flag change reaches storage on its own.
            ConfigManager.Save();
        }

        public void SaveIsBusinessCallEnabled(bool isBusinessCallEnabled)
        {
            ConfigManager.AppSettings.IsBusinessCallEnabled = isBusinessCallEnabled;
            ConfigManager.Save();
        }

        public void SaveIsExpressContactBlockingEnabled(bool isExpressContactBlockingEnabled)
        {
            ConfigManager.AppSettings.IsExpressContactBlockingEnabled = isExpressContactBlockingEnabled;
            ConfigManager.Save();
        }

        public void SaveIsAudioDelayEstimatorV2Enabled(bool isAudioDelayEstimatorV2Enabled)
        {
            ConfigManager.AppSettings.IsAudioDelayEstimatorV2Enabled = isAudioDelayEstimatorV2Enabled;
            ConfigManager.Save();
        }

        public void SaveIsAudioDebugRecordingEnabled(bool isAudioDebugRecordingEnabled)
        {
            ConfigManager.AppSettings.IsAudioDebugRecordingEnabled = isAudioDebugRecordingEnabled;
            ConfigManager.Save();
        }

        public void SaveIsAudioCvpAecEnabled(bool isAudioCvpAecEnabled)
        {
            ConfigManager.AppSettings.IsAudioCvpAecEnabled = isAudioCvpAecEnabled;
            ConfigManager.Save();
        }

        public void SaveIsVideoCoturnAccessEnabled(bool isVideoCoturnAccessEnabled)
        {
            ConfigManager.AppSettings.IsVideoCoturnAccessEnabled = isVideoCoturnAccessEnabled;
            ConfigManager.Save();
        }

        public void SaveIsKeyHealthIndicatorsEnabled(bool isKeyHealthIndicatorsEnabled)
        {
            ConfigManager.AppSettings.IsKeyHealthIndicatorsEnabled = isKeyHealthIndicatorsEnabled;
            ConfigManager.Save();
        }

        public void SaveIsRegionIndicatorEnabled(bool isRegionIndicatorEnabled)
        {
            ConfigManager.AppSettings.IsRegionIndicatorEnabled = isRegionIndicatorEnabled;
            ConfigManager.Save();
        }

        public void SaveIsSingletonAudioClientEnabled(bool isSingletonAudioClientEnabled)
        {
            ConfigManager.AppSettings.IsSingletonAudioClientEnabled = isSingletonAudioClientEnabled;
            ConfigManager.Save();
        }

        public void SaveIsDesktopAutoUpgradeEnabled(bool isDesktopAutoUpgradeEnabled)
        {
            ConfigManager.AppSettings.IsDesktopAutoUpgradeEnabled = isDesktopAutoUpgradeEnabled;
            ConfigManager.Save();
        }

        public void SaveIsAspectRatioChangeEnabled(bool isAspectRatioChangeEnabled)
        {
            ConfigManager.AppSettings.IsAspectRatioChangeEnabled = isAspectRatioChangeEnabled;
            ConfigManager.Save();
        }

        public void SaveIsDispatchAudioAPIEnabled(bool isDispatchAudioAPIEnabled)
        {
            ConfigManager.AppSettings.IsDispatchAudioAPIEnabled = isDispatchAudioAPIEnabled;
            ConfigManager.Save();
        }

        public void ResetIsEarlyAdopterUser()
        {
            SaveIsEarlyAdopterUser(false);
        }

        public void ResetIsBusinessCallEnabled()
        {
            SaveIsBusinessCallEnabled(false);
        }

        public void ResetIsExpressContactBlockingEnabled()
        {
            SaveIsExpressContactBlockingEnabled(false);
        }

        public void ResetIsAudioDelayEstimatorV2Enabled()
        {
            SaveIsAudioDelayEstimatorV2Enabled(false);
        }

        public void ResetIsAudioDebugRecordingEnabled()
        {
            SaveIsAudioDebugRecordingEnabled(false);
        }

        public void ResetIsAudioCvpAecEnabled()
        {
            SaveIsAudioCvpAecEnabled(false);
        }

        public void ResetIsVideoCoturnAccessEnabled()
        {
            SaveIsVideoCoturnAccessEnabled(false);
        }

        public void ResetIsKeyHealthIndicatorsEnabled()
        {
            SaveIsKeyHealthIndicatorsEnabled(false);
        }

        public void ResetIsRegionIndicatorEnabled()
        {
            SaveIsRegionIndicatorEnabled(false);
        }

        public void ResetIsDesktopAutoUpgradeEnabled()
        {
            // Unlike most flags this one resets to true, so a feature list that omits
            // DesktopAutoUpgrade leaves auto-upgrade enabled.
            SaveIsDesktopAutoUpgradeEnabled(true);
        }

        public void ResetIsAspectRatioChangeEnabled()
        {
            SaveIsAspectRatioChangeEnabled(false);
        }

        public void ResetIsDispatchAudioAPIEnabled()
        {
            SaveIsDispatchAudioAPIEnabled(false);
        }

        public bool GetDesktopExpressServerEnabled()
        {
            // DesktopExpressServer has no feature key in the refresh switch, so each successful
            // refresh resets it to true and the server list never overwrites it.
            return ConfigManager.AppSettings.DesktopExpressServerEnabled;
        }

        public void SaveDesktopExpressServerEnabled(bool desktopExpressServerEnabled)
        {
            ConfigManager.AppSettings.DesktopExpressServerEnabled = desktopExpressServerEnabled;
            ConfigManager.Save();
        }

        public void ResetDesktopExpressServerEnabled()
        {
            SaveDesktopExpressServerEnabled(true);
        }

        public bool GetConferenceAttendeeRemovalEnabled()
        {
            return ConfigManager.AppSettings.ConferenceAttendeeRemovalEnabled;
        }

        public void SaveConferenceAttendeeRemovalEnabled(bool conferenceAttendeeRemovalEnabled)
        {
            ConfigManager.AppSettings.ConferenceAttendeeRemovalEnabled = conferenceAttendeeRemovalEnabled;
            ConfigManager.Save();
        }

        public void ResetConferenceAttendeeRemovalEnabled()
        {
            SaveConferenceAttendeeRemovalEnabled(false);
        }

        /// <summary>
        /// Get list of features and respectively, mark their enabled states.
        /// </summary>
        public Task<bool> AssessEnabledFeaturesAsync()
        {
            // Create a TaskCompletionSource out of which to create the Task.
            var taskSource = new TaskCompletionSource<bool>();

            // Without a feature endpoint the task completes with false at once, before the method
            // returns, and no fetch is made.
            if (EndpointManager.Instance.GetUri(Endpoint.FEATURE) == null)
            {
                // Set the task result to false.
                this.OnFeaturesFailed(taskSource, "FeatureManager:: no feature endpoint");
            }
            else
            {
                // ignoreCache forces a fresh fetch rather than a cached collection; the task is
                // completed only from inside one of the two callbacks below.
                EvmevoRepository<Models.FeatureCollection>.Instance.Get(
                    null,
                    null,
                    (collection) =>
                    {
                        OnFeaturesSucceeded(taskSource, collection.Features);
                        // The flag is cleared after the success callback even when the list was
                        // empty and the task reported false, so SingletonAudioClient is read only
                        // from the first response that reaches this callback.
                        isInitialFeatureQuery = false;
                    },
                    (error) =>
                    {
                        // The repository error's message becomes the logged reason and the task
                        // result is false; saved flags are left as they were.
                        OnFeaturesFailed(taskSource, error.Message);
                    },
                    ignoreCache: true);
            }

            // The caller gets the task immediately; if the repository invokes a callback
            // synchronously the task is already complete here.
            return taskSource.Task;
        }

        private void OnFeaturesSucceeded(TaskCompletionSource<bool> taskSource, List<Feature> features)
        {
            // A null or empty list counts as a failure and nothing is reset or saved, so existing
            // flag values are kept.
            if (features == null || features.Count <= 0)
            {
                OnFeaturesFailed(taskSource, "FeatureManager:: Invalid list of features returned");
                return;
            }

            LogManager.Instance.LogInfo("Successfully retrieved features");
            // Resetting first makes the response authoritative. For example, a list holding only
            // BusinessCalling enabled leaves BusinessCalling true, DesktopAutoUpgrade and
            // DesktopExpressServer true from their defaults, and every other reset flag false.
            FeatureManager.Instance.ResetSavedFeatures();

            // Null entries and blank names are dropped; names matching no key fall through the
            // switch with no effect, and if a name appears twice the later entry's value is the
            // one left saved.
            foreach (var feature in features
                .FindAll(f => f != null && !string.IsNullOrWhiteSpace(f.Name)))
            {
                switch (feature.Name)
                {
                    case ConferenceAttendeeRemovalFeatureKey:
                        SaveConferenceAttendeeRemovalEnabled(feature.IsEnabled);
                        // Each case saves, which persists the settings again, then logs the new
                        // value.
                        LogManager.Instance.LogInfo("FeatureManager::ConferenceAttendeeRemovalEnabled = " + feature.IsEnabled);
                        break;
                    case BusinessCallingFeatureKey:
                        SaveIsBusinessCallEnabled(feature.IsEnabled);
                        LogManager.Instance.LogInfo("FeatureManager::BusinessCallingFeatureKey = " + feature.IsEnabled);
                        break;
                    case DesktopEarlyAdoptersRing:
                        SaveIsEarlyAdopterUser(feature.IsEnabled);
                        LogManager.Instance.LogInfo("FeatureManager::DesktopEarlyAdoptersRing = " + feature.IsEnabled);
                        break;
                    case ExpressContactBlockingFeatureKey:
                        SaveIsExpressContactBlockingEnabled(feature.IsEnabled);
                        LogManager.Instance.LogInfo("FeatureManager::ExpressContactBlockingFeatureKey = " + feature.IsEnabled);
                        break;
                    case AudioDelayEstimatorV2FeatureKey:
                        SaveIsAudioDelayEstimatorV2Enabled(feature.IsEnabled);
                        LogManager.Instance.LogInfo("FeatureManager::AudioDelayEstimatorV2FeatureKey = " + feature.IsEnabled);
                        break;
                    case AudioDebugRecordingFeatureKey:
                        SaveIsAudioDebugRecordingEnabled(feature.IsEnabled);
                        LogManager.Instance.LogInfo("FeatureManager::AudioDebugRecordingFeatureKey = " + feature.IsEnabled);
                        break;
                    case AudioCvpAecFeatureKey:
                        SaveIsAudioCvpAecEnabled(feature.IsEnabled);
                        LogManager.Instance.LogInfo("FeatureManager::AudioCvpAecFeatureKey = " + feature.IsEnabled);
                        break;
                    case VideoCoturnAccessFeatureKey:
                        SaveIsVideoCoturnAccessEnabled(feature.IsEnabled);
                        LogManager.Instance.LogInfo("FeatureManager::VideoCoturnAccessFeatureKey = " + feature.IsEnabled);
                        break;
                    case KeyHealthIndicatorsFeatureKey:
                        SaveIsKeyHealthIndicatorsEnabled(feature.IsEnabled);
                        LogManager.Instance.LogInfo("FeatureManager::KeyHealthIndicatorsFeatureKey = " + feature.IsEnabled);
                        break;
                    case RegionIndicatorFeatureKey:
                        SaveIsRegionIndicatorEnabled(feature.IsEnabled);
                        LogManager.Instance.LogInfo("FeatureManager::RegionIndicatorFeatureKey = " + feature.IsEnabled);
                        break;
                    case SingletonAudioClientFeatureKey:
                        // Applied only while isInitialFeatureQuery is still true, so later
                        // refreshes leave this flag at whatever the first response set.
                        if (isInitialFeatureQuery)
                        {
                            SaveIsSingletonAudioClientEnabled(feature.IsEnabled);
                            LogManager.Instance.LogInfo("FeatureManager::SingletonAudioClientFeatureKey initialized to " + feature.IsEnabled);
                        }
                        break;
                    case DesktopAutoUpgradeFeatureKey:
                        // Because the reset saved true, an entry for this key with IsEnabled false
                        // is the only way a refresh turns auto-upgrade off.
                        SaveIsDesktopAutoUpgradeEnabled(feature.IsEnabled);
                        LogManager.Instance.LogInfo("FeatureManager::DesktopAutoUpgradeFeatureKey = " + feature.IsEnabled);
                        break;
                    case AspectRatioChangeFeatureKey:
                        SaveIsAspectRatioChangeEnabled(feature.IsEnabled);
                        LogManager.Instance.LogInfo("FeatureManager::AspectRatioChangeFeatureKey = " + feature.IsEnabled);
                        break;
                    case DispatchAudioAPIKey:
                        SaveIsDispatchAudioAPIEnabled(feature.IsEnabled);
                        LogManager.Instance.LogInfo("FeatureManager::DispatchAudioAPIKey = " + feature.IsEnabled);
                        break;
                }
            }

            // Set the task result to true.
            taskSource.TrySetResult(true);
        }

        private void OnFeaturesFailed(TaskCompletionSource<bool> taskSource, string errorMessage)
        {
            // Logs the reason, then completes the task with false; TrySetResult leaves an already
            // completed task unchanged instead of throwing.
            LogManager.Instance.LogError("FeatureManager:: Failed to retrieve features: ", errorMessage);
            // Set the task result to false.
            taskSource.TrySetResult(false);
        }
    }
}
