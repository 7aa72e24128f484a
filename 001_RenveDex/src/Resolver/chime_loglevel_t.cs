/*
 * A higher number means more detail: FATAL is 1 and TRACE is 6, the reverse of
 * screen_client_loglevel_t.
 */
namespace RenveDex.Resolver
{
    public enum chime_loglevel_t : int
    {
        CHIME_LOGGER_TRACE = 6,
        CHIME_LOGGER_DEBUG = 5,
        CHIME_LOGGER_INFO = 4,
        CHIME_LOGGER_WARNING = 3,
        CHIME_LOGGER_ERROR = 2,
        CHIME_LOGGER_FATAL = 1,
    };
}
