/*
 * Result codes with explicit, non-sequential values, so a native int converts by value; members
 * are not listed in numeric order.
 */
namespace RenveDex.Bot
{
    public enum BOT_RESULT
    {
        CHIME_BOT_ERROR_OK = 0,
        CHIME_BOT_ERROR_FAILED = 1,
        CHIME_BOT_ERROR_SERVICE_BAD_REQUEST = 519,
        CHIME_BOT_ERROR_SERVICE_FORBIDDEN = 520,
        CHIME_BOT_ERROR_SERVICE_NOT_FOUND = 521,
        CHIME_BOT_ERROR_SERVICE_UNAUTHORIZED = 524,
        CHIME_BOT_ERROR_ACCESS_DENIED = 514,
        CHIME_BOT_ERROR_INVALID_SESSION_TOKEN = 300,
        CHIME_BOT_ERROR_NOT_IMPLEMENTED = 2,
        CHIME_BOT_ERROR_INVALID_ARGUMENT = 3,
        CHIME_BOT_ERROR_NULL_HANDLE = 4,
        CHIME_BOT_ERROR_NULL_CALLBACK = 6,


        /// <summary>
        /// The 4000 entry sits just below the limit code at 4001.
        /// </summary>
        CHIME_BOT_ERROR_CDOE_START = 4000,
        CHIME_BOT_ERROR_CREATE_BOT_EXCEED_BOT_LIMIT = 4001
    }
}
