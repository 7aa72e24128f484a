/*
 * Combinable bit flags for processing a URL action: every member except PUAF_DEFAULT, which is
 * zero, is a distinct single bit from 0x1 up to 0x100.
 */
namespace RenveDex.NativeInterfaces
{
    public enum ProcessUrlActionFlags : uint
    {
        PUAF_DEFAULT = 0x00000000,
        PUAF_NOUI = 0x00000001,
        PUAF_ISFILE = 0x00000002,
        PUAF_WARN_IF_DENIED = 0x00000004,
        PUAF_FORCEUI_FOREGROUND = 0x00000008,
        PUAF_CHECK_TIFS = 0x00000010,
        PUAF_DONTCHECKBOXINDIALOG = 0x00000020,
        PUAF_TRUSTED = 0x00000040,
        PUAF_ACCEPT_WILDCARD_SCHEME = 0x00000080,
        PUAF_ENFORCERESTRICTED = 0x00000100
    }
}
