namespace RenveDex.NativeInterfaces
{
    /// <summary>
    /// URL action codes grouped into ranges. Each group's MIN and MAX bound the codes reserved for
    /// it, and CURR_MAX is the highest code defined so far.
    /// </summary>
    public enum URLACTION : uint
    {
        //---downloads---
        MIN = 0x00001000,

        /// <summary>
        /// Same value as MIN. Enum.ToString may return either name for 0x1000.
        /// </summary>
        DOWNLOAD_MIN = 0x00001000,
        DOWNLOAD_SIGNED_ACTIVEX = 0x00001001,
        DOWNLOAD_UNSIGNED_ACTIVEX = 0x00001004,
        DOWNLOAD_CURR_MAX = 0x00001004,
        DOWNLOAD_MAX = 0x000011FF,

        //---security for ActiveX---
        ACTIVEX_MIN = 0x00001200,

        /// <summary>
        /// ACTIVEX_MIN and ACTIVEX_RUN share 0x1200, so name lookup by value is ambiguous.
        /// </summary>
        ACTIVEX_RUN = 0x00001200,
        ACTIVEX_OVERRIDE_OBJECT_SAFETY = 0x00001201,
        ACTIVEX_OVERRIDE_DATA_SAFETY = 0x00001202,
        ACTIVEX_OVERRIDE_SCRIPT_SAFETY = 0x00001203,     // allow ActiveX to run even if marked unsafe for scripting
        /// <summary>
        /// Although listed here, this value 0x1401 falls inside the scripting range, not the
        /// ActiveX range.
        /// </summary>
        SCRIPT_OVERRIDE_SAFETY = 0x00001401,           // allow scripting of an object marked unsafe for scripting
        ACTIVEX_CONFIRM_NOOBJECTSAFETY = 0x00001204,     // if COM CATID's for safety not registered, treat the control as      // safe for initializing and scripting. Without this flag they       // will be treated as unsafe. (i.e. it checks the explicit catid)
        ACTIVEX_TREATASUNTRUSTED = 0x00001205,           // treat the control as untrusted
        ACTIVEX_NO_WEBOC_SCRIPT = 0x00001206,            // don't run scripts on a webOC
        ACTIVEX_CURR_MAX = 0x00001206,
        ACTIVEX_MAX = 0x000013FF,

        //---scripting---
        SCRIPT_MIN = 0x00001400,

        /// <summary>
        /// Shares 0x1400 with SCRIPT_MIN.
        /// </summary>
        SCRIPT_RUN = 0x00001400,
        SCRIPT_JAVA_USE = 0x00001402,
        SCRIPT_SAFE_ACTIVEX = 0x00001405,
        CROSS_DOMAIN_DATA = 0x00001406,
        SCRIPT_PASTE = 0x00001407,
        SCRIPT_CURR_MAX = 0x00001407,
        SCRIPT_MAX = 0x000015FF,

        //------    HTML     ---
        HTML_MIN = 0x00001600,
        HTML_SUBMIT_FORMS = 0x00001601,
        HTML_SUBMIT_FORMS_FROM = 0x00001602,
        HTML_SUBMIT_FORMS_TO = 0x00001603,
        HTML_FONT_DOWNLOAD = 0x00001604,
        HTML_JAVA_RUN = 0x00001605,
        HTML_USERDATA_SAVE = 0x00001606,
        HTML_SUBFRAME_NAVIGATE = 0x00001607,
        HTML_META_REFRESH = 0x00001608,
        HTML_MIXED_CONTENT = 0x00001609,
        HTML_MAX = 0x000017FF,

        //------    Shell     ---
        SHELL_MIN = 0x00001800,
        /// <summary>
        /// Shares 0x1800 with SHELL_MIN.
        /// </summary>
        SHELL_INSTALL_DTITEMS = 0x00001800,
        SHELL_MOVE_OR_COPY = 0x00001802,
        SHELL_FILE_DOWNLOAD = 0x00001803,
        SHELL_VERB = 0x00001804,
        SHELL_WEBVIEW_VERB = 0x00001805,
        SHELL_SHELLEXECUTE = 0x00001806,
        SHELL_CURR_MAX = 0x00001806,
        SHELL_MAX = 0x000019FF,

        //------    Network     ---
        NETWORK_MIN = 0x00001A00,
        /// <summary>
        /// Shares 0x1A00 with NETWORK_MIN.
        /// </summary>
        CREDENTIALS_USE = 0x00001A00,
        AUTHENTICATE_CLIENT = 0x00001A01,
        COOKIES = 0x00001A02,
        COOKIES_SESSION = 0x00001A03,
        CLIENT_CERT_PROMPT = 0x00001A04,
        COOKIES_THIRD_PARTY = 0x00001A05,
        COOKIES_SESSION_THIRD_PARTY = 0x00001A06,
        COOKIES_ENABLED = 0x00001A10,
        NETWORK_CURR_MAX = 0x00001A10,
        NETWORK_MAX = 0x00001BFF,

        //------    JAVA     ---
        JAVA_MIN = 0x00001C00,
        /// <summary>
        /// The Java range holds one action, so MIN, the action and CURR_MAX are all 0x1C00.
        /// </summary>
        JAVA_PERMISSIONS = 0x00001C00,
        JAVA_CURR_MAX = 0x00001C00,
        JAVA_MAX = 0x00001CFF,

        //---- Info Delivery ---
        INFODELIVERY_MIN = 0x00001D00,
        /// <summary>
        /// Shares 0x1D00 with INFODELIVERY_MIN.
        /// </summary>
        INFODELIVERY_NO_ADDING_CHANNELS = 0x00001D00,
        INFODELIVERY_NO_EDITING_CHANNELS = 0x00001D01,
        INFODELIVERY_NO_REMOVING_CHANNELS = 0x00001D02,
        INFODELIVERY_NO_ADDING_SUBSCRIPTIONS = 0x00001D03,
        INFODELIVERY_NO_EDITING_SUBSCRIPTIONS = 0x00001D04,
        INFODELIVERY_NO_REMOVING_SUBSCRIPTIONS = 0x00001D05,
        INFODELIVERY_NO_CHANNEL_LOGGING = 0x00001D06,
        INFODELIVERY_CURR_MAX = 0x00001D06,
        INFODELIVERY_MAX = 0x00001DFF,

        //------    Channel Software Distribution     ---
        CHANNEL_SOFTDIST_MIN = 0x00001E00,
        /// <summary>
        /// This is the only code defined inside the 0x1E00 to 0x1EFF range.
        /// </summary>
        CHANNEL_SOFTDIST_PERMISSIONS = 0x00001E05,
        CHANNEL_SOFTDIST_MAX = 0x00001EFF,

        //------    Behaviors     ---
        URLACTION_BEHAVIOR_RUN = 0x00002000,

        //---Feature controls---
        // Put each feature's zone setting here 
        INPRIVATE_BLOCKING = 0x00002700,   // 0 - Allow InPrivate Blocking; 3 - Don't Allow
        /// <summary>
        /// This value lies below INPRIVATE_BLOCKING, so members are not in numeric order.
        /// </summary>
        FEATURE_DATA_BINDING = 0x00002106,
    }
}
