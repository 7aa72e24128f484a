namespace RenveDex.NativeInterfaces
{
    /// <summary>
    /// Policy values returned for URL actions. The meaning of a value depends on the action
    /// queried: 0x10000 reads as a check list, must-prompt, challenge-response, high Java or no
    /// soft distribution.
    /// </summary>
    public enum URLPOLICY : uint
    {
        /// <summary>
        /// The low byte holds the basic permission. 0x02 is not defined here.
        /// </summary>
        ALLOW = 0x00,
        QUERY = 0x01,
        DISALLOW = 0x03,

        /// <summary>
        /// Several policy names share this value, so compare numbers rather than enum names.
        /// </summary>
        ACTIVEX_CHECK_LIST = 0x00010000, // we only support this policy for PUAF_DEFAULT

        /// <summary>
        /// Zero here means the same as ALLOW and the other zero-valued members.
        /// </summary>
        CREDENTIALS_SILENT_LOGON_OK = 0x00000000,
        CREDENTIALS_MUST_PROMPT_USER = 0x00010000,
        CREDENTIALS_CONDITIONAL_PROMPT = 0x00020000,
        CREDENTIALS_ANONYMOUS_ONLY = 0x00030000,

        AUTHENTICATE_CLEARTEXT_OK = 0x00000000,        // Fall back on Basic authentication when Integrated * is not available

                                                       // Allow fallback on Basic Auth, prompting the user for user name and password.
                                                       // Do not use cached credentials, unless the cache policy is set to cacheOK.
        AUTHENTICATE_CHALLENGE_RESPONSE = 0x00010000,

        // This is the recommend setting for running in secure zones.
        // Queries the user for User name and password when attempting Basic authentication.
        AUTHENTICATE_MUTUAL_ONLY = 0x00030000,

        /// <summary>
        /// Java policies sit in bits 16 and 17, above the basic permission byte.
        /// </summary>
        JAVA_PROHIBIT = 0x00000000,
        JAVA_HIGH = 0x00010000,
        JAVA_MEDIUM = 0x00020000,
        JAVA_LOW = 0x00030000,

        //------
        // Note that the numeric value looks weird, but this is
        // necessary to avoid conflicts with URLPOLICY_JAVA_*
        JAVA_CUSTOM = 0x00800000,     // Custom-defined Java


        //---- ADSubscription ---
        CHANNEL_SOFTDIST_PROHIBIT = 0x00010000,
        /// <summary>
        /// These values share 0x20000 and 0x30000 with the credential and Java policies; only the
        /// queried action tells them apart.
        /// </summary>
        CHANNEL_SOFTDIST_PRECACHE = 0x00020000,
        CHANNEL_SOFTDIST_AUTOINSTALL = 0x00030000,

        //---- Logging ---
        NOTIFY_ON_ALLOW = 0x00000010,
        /// <summary>
        /// Logging bits occupy 0x10 through 0x80 and can be ORed with a basic permission, e.g.
        /// DISALLOW | LOG_ON_DISALLOW = 0x83.
        /// </summary>
        NOTIFY_ON_DISALLOW = 0x00000020,
        LOG_ON_ALLOW = 0x00000040,
        LOG_ON_DISALLOW = 0x00000080,

        DONTCHECKDLGBOX = 0x00000100,    // Don't show the dialog box when a file is downloaded
    }

}
