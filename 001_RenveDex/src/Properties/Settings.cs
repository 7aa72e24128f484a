/*
 * Exposes the program's persisted configuration as typed properties over the .NET application
 * settings store. One shared instance, reached through Default, is wrapped with Synchronized, so
 * property reads and writes from several threads each go through a lock on that instance. Every
 * property reads or writes the base indexer under its own name and casts the returned object to
 * the declared type. User-scoped properties have setters, and their values are written back only
 * when Save is called on the base class. Application-scoped properties have only getters and take
 * their values from the application's configuration file.
 */
namespace RenveDex.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Created once, when the class is first used. Synchronized marks this instance so that
        /// each indexer get or set locks on it. A compound read-modify-write, such as incrementing
        /// a counter, still takes two separate locks rather than one.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Callers share this instance. A Settings object built with new would load its own values,
        /// would not be synchronized, and would not see changes made here that have not yet been
        /// saved.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The indexer key must match the property name exactly. The base class builds its list of
        /// settings from this class's properties, so a key that names no property makes the indexer
        /// throw instead of returning a value.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public string AcknowledgedMeetings { get { return ((string)(this["AcknowledgedMeetings"])); } set { this["AcknowledgedMeetings"] = value; } }
        
        /// <summary>
        /// Assigning through a setter first raises the base class's SettingChanging event, which a
        /// handler may cancel, and then raises PropertyChanged. The new value stays in memory until
        /// Save is called.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public string ActiveConversations { get { return ((string)(this["ActiveConversations"])); } set { this["ActiveConversations"] = value; } }
        
        /// <summary>
        /// Bool settings are unboxed directly from the indexer's object. Converting the stored text
        /// to a bool happens when the base class loads the value, not in this getter.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public bool AlwaysUseMicAndSpeakers { get { return ((bool)(this["AlwaysUseMicAndSpeakers"])); } set { this["AlwaysUseMicAndSpeakers"] = value; } }
        
        /// <summary>
        /// Application-scoped values have no setter and are not written by Save. Changing one means
        /// editing the application's configuration file.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        public string AnonymousChatURI { get { return ((string)(this["AnonymousChatURI"])); } }
        
        /// <summary>
        /// A read-only string. The class does not check whether it is empty or well formed before
        /// returning it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        public string AnonymousSignInUrl { get { return ((string)(this["AnonymousSignInUrl"])); } }
        
        /// <summary>
        /// The getter and setter pass the string through unchanged; nothing in this class
        /// transforms the value in either direction.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public string AuthToken { get { return ((string)(this["AuthToken"])); } set { this["AuthToken"] = value; } }
        
        /// <summary>
        /// A user-scoped bool. A value assigned here survives to the next run only after Save has
        /// been called.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public bool AutoGain { get { return ((bool)(this["AutoGain"])); } set { this["AutoGain"] = value; } }
        
        /// <summary>
        /// All five settings whose names begin with AWS are read-only strings. This class gives
        /// none of them a default value and does not validate them.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        public string AWSBucketName { get { return ((string)(this["AWSBucketName"])); } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string AWSCognitoIdentityPoolID { get { return ((string)(this["AWSCognitoIdentityPoolID"])); } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string AWSCognitoIdentityPoolRegion { get { return ((string)(this["AWSCognitoIdentityPoolRegion"])); } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string AWSProfileName { get { return ((string)(this["AWSProfileName"])); } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string AWSServiceRegion { get { return ((string)(this["AWSServiceRegion"])); } }
        
        /// <summary>
        /// Each user-scoped bool flag maps to its own key. Setting one flag never changes any other
        /// flag.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public bool CallThisDevice { get { return ((bool)(this["CallThisDevice"])); } set { this["CallThisDevice"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool ConferenceAttendeeRemovalEnabled { get { return ((bool)(this["ConferenceAttendeeRemovalEnabled"])); } set { this["ConferenceAttendeeRemovalEnabled"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public string CustomDialIn { get { return ((string)(this["CustomDialIn"])); } set { this["CustomDialIn"] = value; } }
        
        /// <summary>
        /// Typed as string, so a caller that needs a port number must parse the text itself and
        /// handle values that are not numeric.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        public string DebugPort { get { return ((string)(this["DebugPort"])); } }
        
        /// <summary>
        /// A user-scoped string with no default attribute. Callers should be ready for a value that
        /// is absent or empty.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public string DefaultCalendarApplication { get { return ((string)(this["DefaultCalendarApplication"])); } set { this["DefaultCalendarApplication"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public string DefaultInputAudioDevice { get { return ((string)(this["DefaultInputAudioDevice"])); } set { this["DefaultInputAudioDevice"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public string DefaultJoinByPinName { get { return ((string)(this["DefaultJoinByPinName"])); } set { this["DefaultJoinByPinName"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public string DefaultOutputAudioDevice { get { return ((string)(this["DefaultOutputAudioDevice"])); } set { this["DefaultOutputAudioDevice"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public string DefaultPingDomain { get { return ((string)(this["DefaultPingDomain"])); } set { this["DefaultPingDomain"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool DefaultUsePersonalIDForInstantMeeting { get { return ((bool)(this["DefaultUsePersonalIDForInstantMeeting"])); } set { this["DefaultUsePersonalIDForInstantMeeting"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool DefaultUsePersonalIDForScheduleMeeting { get { return ((bool)(this["DefaultUsePersonalIDForScheduleMeeting"])); } set { this["DefaultUsePersonalIDForScheduleMeeting"] = value; } }
        
        /// <summary>
        /// Device choices are stored as plain strings. Whether the stored text still matches a
        /// device that is present is not checked here.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public string DefaultVideoCaptureDevice { get { return ((string)(this["DefaultVideoCaptureDevice"])); } set { this["DefaultVideoCaptureDevice"] = value; } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string DesktopExpressAssetGroup { get { return ((string)(this["DesktopExpressAssetGroup"])); } }
        
        /// <summary>
        /// Unlike the bool flags around it, this setting is typed as string. Callers therefore
        /// compare or parse the text themselves instead of receiving true or false.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        public string DesktopExpressEnabled { get { return ((string)(this["DesktopExpressEnabled"])); } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool DesktopExpressServerEnabled { get { return ((bool)(this["DesktopExpressServerEnabled"])); } set { this["DesktopExpressServerEnabled"] = value; } }
        
        /// <summary>
        /// An application-scoped bool, so it can only be switched in the configuration file, not by
        /// assignment while the program runs.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        public bool EnableCEFLogging { get { return ((bool)(this["EnableCEFLogging"])); } }
        
        /// <summary>
        /// Read and written like the other user-scoped flags. The cast requires the loaded value to
        /// be a bool.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public bool EnhancedEchoCancel { get { return ((bool)(this["EnhancedEchoCancel"])); } set { this["EnhancedEchoCancel"] = value; } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string ExpressUrl { get { return ((string)(this["ExpressUrl"])); } }
        
        /// <summary>
        /// With no stored user value, the base class parses the default text "2" into the int 2 on
        /// first read. Once a setter has run and Save has been called, the user's value replaces
        /// the default on later loads.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("2")]
        public int FontScalePos { get { return ((int)(this["FontScalePos"])); } set { this["FontScalePos"] = value; } }
        
        /// <summary>
        /// An int with no default attribute. The cast from the indexer's object requires the loaded
        /// value to be an int.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public int GetMobileTaskCount { get { return ((int)(this["GetMobileTaskCount"])); } set { this["GetMobileTaskCount"] = value; } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string HelpUrl { get { return ((string)(this["HelpUrl"])); } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string HockeyAppId { get { return ((string)(this["HockeyAppId"])); } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string IdentitySignInUrl { get { return ((string)(this["IdentitySignInUrl"])); } }
        
        /// <summary>
        /// When nothing is configured, the default text "10000" becomes the int 10000. Because the
        /// setting is application-scoped, it cannot be changed through this class.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("10000")]
        public int IdleCheckInterval { get { return ((int)(this["IdleCheckInterval"])); } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool IsAspectRatioChangeEnabled { get { return ((bool)(this["IsAspectRatioChangeEnabled"])); } set { this["IsAspectRatioChangeEnabled"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool IsAudioCvpAecEnabled { get { return ((bool)(this["IsAudioCvpAecEnabled"])); } set { this["IsAudioCvpAecEnabled"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool IsAudioDebugRecordingEnabled { get { return ((bool)(this["IsAudioDebugRecordingEnabled"])); } set { this["IsAudioDebugRecordingEnabled"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool IsAudioDelayEstimatorV2Enabled { get { return ((bool)(this["IsAudioDelayEstimatorV2Enabled"])); } set { this["IsAudioDelayEstimatorV2Enabled"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool IsBusinessCallEnabled { get { return ((bool)(this["IsBusinessCallEnabled"])); } set { this["IsBusinessCallEnabled"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool IsConferenceRoomComputer { get { return ((bool)(this["IsConferenceRoomComputer"])); } set { this["IsConferenceRoomComputer"] = value; } }
        
        /// <summary>
        /// A user-scoped flag. Its value is kept for each user rather than for the whole
        /// application.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public bool IsDesktopAutoUpgradeEnabled { get { return ((bool)(this["IsDesktopAutoUpgradeEnabled"])); } set { this["IsDesktopAutoUpgradeEnabled"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool IsDispatchAudioAPIEnabled { get { return ((bool)(this["IsDispatchAudioAPIEnabled"])); } set { this["IsDispatchAudioAPIEnabled"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool IsEarlyAdopterUser { get { return ((bool)(this["IsEarlyAdopterUser"])); } set { this["IsEarlyAdopterUser"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool IsExpressContactBlockingEnabled { get { return ((bool)(this["IsExpressContactBlockingEnabled"])); } set { this["IsExpressContactBlockingEnabled"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool IsKeyHealthIndicatorsEnabled { get { return ((bool)(this["IsKeyHealthIndicatorsEnabled"])); } set { this["IsKeyHealthIndicatorsEnabled"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool IsRegionIndicatorEnabled { get { return ((bool)(this["IsRegionIndicatorEnabled"])); } set { this["IsRegionIndicatorEnabled"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool IsSingletonAudioClientEnabled { get { return ((bool)(this["IsSingletonAudioClientEnabled"])); } set { this["IsSingletonAudioClientEnabled"] = value; } }
        
        /// <summary>
        /// Like the other flags, a change made through this setter takes effect in memory at once
        /// but persists only through Save.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public bool IsSuppressNotifications { get { return ((bool)(this["IsSuppressNotifications"])); } set { this["IsSuppressNotifications"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool IsVideoCoturnAccessEnabled { get { return ((bool)(this["IsVideoCoturnAccessEnabled"])); } set { this["IsVideoCoturnAccessEnabled"] = value; } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string JuggernautServer { get { return ((string)(this["JuggernautServer"])); } }
        
        /// <summary>
        /// A DateTime value with no default attribute. Each setter call replaces the whole value.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public global::System.DateTime LastOnboardTaskCheck { get { return ((global::System.DateTime)(this["LastOnboardTaskCheck"])); } set { this["LastOnboardTaskCheck"] = value; } }
        
        /// <summary>
        /// The default 10485760 equals 10 × 1024 × 1024. It applies when the configuration file
        /// gives no value.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("10485760")]
        public int MaxLogSize { get { return ((int)(this["MaxLogSize"])); } }
        
        [global::System.Configuration.UserScopedSetting]
        public string MessageDraft { get { return ((string)(this["MessageDraft"])); } set { this["MessageDraft"] = value; } }
        
        /// <summary>
        /// Defaults to 5. The property is read-only here, so the value stays fixed unless the base
        /// class reloads the configuration with Reload.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("5")]
        public int MinutesBeforeIdle { get { return ((int)(this["MinutesBeforeIdle"])); } }
        
        /// <summary>
        /// A user-scoped bool. It is persisted together with every other user-scoped value in the
        /// same Save call.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public bool NeedBlinkApplicationIcon { get { return ((bool)(this["NeedBlinkApplicationIcon"])); } set { this["NeedBlinkApplicationIcon"] = value; } }
        
        /// <summary>
        /// Defaults to 5000. The default text is parsed once, when the setting is first loaded, not
        /// on every read.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("5000")]
        public int NotificationTimeout { get { return ((int)(this["NotificationTimeout"])); } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool NotifyForAllCallEvents { get { return ((bool)(this["NotifyForAllCallEvents"])); } set { this["NotifyForAllCallEvents"] = value; } }
        
        /// <summary>
        /// Written and returned exactly as given. Like every user-scoped string here, it reaches
        /// the user's settings store only when Save runs.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public string Password { get { return ((string)(this["Password"])); } set { this["Password"] = value; } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string PasswordResetURL { get { return ((string)(this["PasswordResetURL"])); } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string PingIdentityUrl { get { return ((string)(this["PingIdentityUrl"])); } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool PlayCallRingtone { get { return ((bool)(this["PlayCallRingtone"])); } set { this["PlayCallRingtone"] = value; } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string PluginInstallerUrl { get { return ((string)(this["PluginInstallerUrl"])); } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string PluginVersion { get { return ((string)(this["PluginVersion"])); } }
        
        /// <summary>
        /// A separate key from ActiveConversations. Setting one leaves the other unchanged, because
        /// each property maps to its own entry.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public string ProtectedActiveConversations { get { return ((string)(this["ProtectedActiveConversations"])); } set { this["ProtectedActiveConversations"] = value; } }
        
        /// <summary>
        /// Kept apart from AuthToken. This class does not relate the two, so any pairing between
        /// them is managed by callers.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public string ProtectedAuthToken { get { return ((string)(this["ProtectedAuthToken"])); } set { this["ProtectedAuthToken"] = value; } }
        
        /// <summary>
        /// A distinct entry from ProxyUserName. Assigning either property leaves the other
        /// untouched.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public string ProtectedProxyUserName { get { return ((string)(this["ProtectedProxyUserName"])); } set { this["ProtectedProxyUserName"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public string ProtectedUserName { get { return ((string)(this["ProtectedUserName"])); } set { this["ProtectedUserName"] = value; } }
        
        /// <summary>
        /// A user-scoped string passed through unchanged in both directions, like ProxyUserName
        /// below it.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public string ProxyPassword { get { return ((string)(this["ProxyPassword"])); } set { this["ProxyPassword"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public string ProxyUserName { get { return ((string)(this["ProxyUserName"])); } set { this["ProxyUserName"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public string RecentSearchesContent { get { return ((string)(this["RecentSearchesContent"])); } set { this["RecentSearchesContent"] = value; } }
        
        /// <summary>
        /// Defaults to 10000, twice the 5000 default of SenderSideTimerInterval. Both are
        /// read-only, so they keep that ratio unless the configuration file changes one of them.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("10000")]
        public int RecipientSideTimerInterval { get { return ((int)(this["RecipientSideTimerInterval"])); } }
        
        /// <summary>
        /// The indexer key keeps the same lowercase-and-underscore form as the property name,
        /// because the two must be identical.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        public string relay_url { get { return ((string)(this["relay_url"])); } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string ReleaseNoteUrl { get { return ((string)(this["ReleaseNoteUrl"])); } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("5000")]
        public int SenderSideTimerInterval { get { return ((int)(this["SenderSideTimerInterval"])); } }
        
        [global::System.Configuration.UserScopedSetting]
        public string Session { get { return ((string)(this["Session"])); } set { this["Session"] = value; } }
        
        /// <summary>
        /// A read-only string with no default attribute. Callers use it as supplied by the
        /// configuration file.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        public string SessionTokenPrefix { get { return ((string)(this["SessionTokenPrefix"])); } }
        
        /// <summary>
        /// A user-scoped bool, stored per user and changed only through this setter or a reload of
        /// the settings.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public bool ShouldPopOutVideo { get { return ((bool)(this["ShouldPopOutVideo"])); } set { this["ShouldPopOutVideo"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool ShowCoachMarks { get { return ((bool)(this["ShowCoachMarks"])); } set { this["ShowCoachMarks"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool ShowPreviewForMyVideo { get { return ((bool)(this["ShowPreviewForMyVideo"])); } set { this["ShowPreviewForMyVideo"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool SkipPluginUpdateCheck { get { return ((bool)(this["SkipPluginUpdateCheck"])); } set { this["SkipPluginUpdateCheck"] = value; } }
        
        /// <summary>
        /// Read-only. SparkleUrlEarlyAdopters is a separate key, and this class does not choose
        /// between the two URLs.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        public string SparkleUrl { get { return ((string)(this["SparkleUrl"])); } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string SparkleUrlEarlyAdopters { get { return ((string)(this["SparkleUrlEarlyAdopters"])); } }
        
        /// <summary>
        /// Like GetMobileTaskCount, an int counter with no default attribute, kept per user.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public int SuggestContactsTaskCount { get { return ((int)(this["SuggestContactsTaskCount"])); } set { this["SuggestContactsTaskCount"] = value; } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string TermsUrl { get { return ((string)(this["TermsUrl"])); } }
        
        [global::System.Configuration.ApplicationScopedSetting]
        public string TokenCookieName { get { return ((string)(this["TokenCookieName"])); } }
        
        /// <summary>
        /// ProtectedUserName is a distinct entry. This property neither reads nor writes it.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public string UserName { get { return ((string)(this["UserName"])); } set { this["UserName"] = value; } }
        
        [global::System.Configuration.UserScopedSetting]
        public bool VerifyEmail { get { return ((bool)(this["VerifyEmail"])); } set { this["VerifyEmail"] = value; } }
        
        /// <summary>
        /// For any setting added after this one, the property name, the scope attribute and the
        /// indexer key must stay in step, or the lookup fails.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public bool VideoAlwaysInFront { get { return ((bool)(this["VideoAlwaysInFront"])); } set { this["VideoAlwaysInFront"] = value; } }
    }
}
