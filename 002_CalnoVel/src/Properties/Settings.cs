/*
 * Typed accessors over the ApplicationSettingsBase store. Each property reads or writes the value
 * under its own string key, so the key must match the setting's name in the configuration. Writes
 * stay in memory until Save is called.
 */
namespace CalnoVel.Properties
{
    /// <summary>
    /// The add-in's settings: the sign-in state is per user, the service addresses and
    /// analytics ids come from the application configuration.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that every caller of Default shares one store whose
        /// access is serialized across threads.
        /// </summary>
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// User-scoped settings are read-write, and Save writes them to the current user's settings
        /// file.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string UserName
        {
            get { return (string)this["UserName"]; }
            set { this["UserName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ProtectedAuthToken
        {
            get { return (string)this["ProtectedAuthToken"]; }
            set { this["ProtectedAuthToken"] = value; }
        }

        /// <summary>
        /// With this default, reading DialInInfo before anything has been chosen gives an empty
        /// string.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DialInInfo
        {
            get { return (string)this["DialInInfo"]; }
            set { this["DialInInfo"] = value; }
        }

        /// <summary>
        /// Application-scoped settings come from the application configuration and are not written
        /// by Save. That is why these properties have getters only.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string IdentitySignInUrl
        {
            get { return (string)this["IdentitySignInUrl"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string RelayUrl
        {
            get { return (string)this["RelayUrl"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string SessionTokenPrefix
        {
            get { return (string)this["SessionTokenPrefix"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string TokenCookieName
        {
            get { return (string)this["TokenCookieName"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string AWSProfileName
        {
            get { return (string)this["AWSProfileName"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string AWSCognitoIdentityPoolID
        {
            get { return (string)this["AWSCognitoIdentityPoolID"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string AWSCognitoIdentityPoolRegion
        {
            get { return (string)this["AWSCognitoIdentityPoolRegion"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string AWSServiceRegion
        {
            get { return (string)this["AWSServiceRegion"]; }
        }
    }
}
