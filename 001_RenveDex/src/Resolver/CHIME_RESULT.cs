/*
 * Result codes as plain ints, grouped in numeric blocks: 0 to 6 general, 199 closing the global
 * block, 300 and 301 for session and authorization, 499 to 518 core, 519 to 524 service, and
 * further blocks opening at 1000, 2000 and 3000. Because the underlying type is int, any value the
 * native side returns converts to this enum even when no member carries it, so a switch over it
 * needs a default branch.
 */
namespace RenveDex.Resolver
{
    public enum CHIME_RESULT : int
    {
        CHIME_ERROR_OK = 0,
        /// <summary>
        /// Shares the value 0 with CHIME_ERROR_OK, so the two names compare equal and ToString on 0
        /// may give either name; compare values, not names.
        /// </summary>
        CHIME_RESULT_SUCCESS = 0,
        CHIME_ERROR_FAILED = 1,
        CHIME_ERROR_NOT_IMPLEMENTED = 2,
        CHIME_ERROR_INVALID_ARGUMENT = 3,
        CHIME_ERROR_NULL_HANDLE = 4,
        CHIME_ERROR_CLIENT_UNINITIALIZED = 5,
        CHIME_ERROR_NULL_CALLBACK = 6,
        /// <summary>
        /// The next member jumps from 199 to 300, so codes in between have no name and ToString
        /// prints them as bare numbers.
        /// </summary>
        CHIME_ERROR_GLOBAL_ERRORS_END = 199,
        // Common root errors (package=global, category=root)
        CHIME_ERROR_INVALID_SESSION_TOKEN = 300,
        CHIME_ERROR_AUTHORIZATION = 301,
        // Common Core errors
        CHIME_ERROR_CORE_INCOMPLETE_SIGNATURE = 499,
        /// <summary>
        /// Core codes run without gaps from 499 to 518, which allows a range check such as result
        /// &gt;= 499 &amp;&amp; result &lt;= 518.
        /// </summary>
        CHIME_ERROR_CORE_INTERNAL_FAILURE = 500,
        CHIME_ERROR_CORE_INVALID_ACTION = 501,
        CHIME_ERROR_CORE_INVALID_CLIENT_TOKEN_ID = 502,
        CHIME_ERROR_CORE_INVALID_PARAMETER_COMBINATION = 503,
        CHIME_ERROR_CORE_INVALID_QUERY_PARAMETER = 504,
        CHIME_ERROR_CORE_INVALID_PARAMETER_VALUE = 505,
        CHIME_ERROR_CORE_REQUIRED_ACTION = 506,
        CHIME_ERROR_CORE_REQUIRED_AUTHENTICATION_TOKEN = 507,
        CHIME_ERROR_CORE_REQUIRED_PARAMETER = 508,
        CHIME_ERROR_CORE_OPT_IN_REQUIRED = 509,
        CHIME_ERROR_CORE_REQUEST_EXPIRED = 510,
        CHIME_ERROR_CORE_SERVICE_UNAVAILABLE = 511,
        CHIME_ERROR_CORE_THROTTLING = 512,
        CHIME_ERROR_CORE_VALIDATION = 513,
        CHIME_ERROR_CORE_ACCESS_DENIED = 514,
        CHIME_ERROR_CORE_RESOURCE_NOT_FOUND = 515,
        CHIME_ERROR_CORE_UNRECOGNIZED_CLIENT = 516,
        CHIME_ERROR_CORE_MALFORMED_QUERY_STRING = 517,
        CHIME_ERROR_CORE_NETWORK_CONNECTION = 518,

        // -------------------------------- Common Service Errors --------------------------------- //
        CHIME_ERROR_SERVICE_BAD_REQUEST = 519,
        CHIME_ERROR_SERVICE_FORBIDDEN = 520,
        CHIME_ERROR_SERVICE_NOT_FOUND = 521,
        CHIME_ERROR_SERVICE_PAY_LOAD_TOO_LARGE = 522,
        CHIME_ERROR_SERVICE_RESOURCE_ALREADY_EXISTS = 523,
        CHIME_ERROR_SERVICE_UNAUTHORIZED = 524,
        /// <summary>
        /// 999 closes the service block; a value such as 600 lies between named members, and
        /// ToString returns just "600".
        /// </summary>
        CHIME_ERROR_SERVICE_COMMON_LAST_RESERVED = 999,

        /*
       * Messaging errors, these can be visible to the user
       * through notifications.  They should be concise,
       * just a few words, and user-friendly.
       */
        CHIME_MESSAGING_ERROR_START = 1000,
        // Reserving a large range for now, Service may have hundreds of error codes
        CHIME_MEETINGS_ERROR_START = 2000,
        CHIME_ERROR_UTIL_SRV_RECORD_QUERY_ERROR = 3000,
    };
}
