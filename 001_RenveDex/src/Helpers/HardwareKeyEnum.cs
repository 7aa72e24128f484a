/*
 * Keys passed to ISystemHelper.GetHardwareInformation. Each is named after a Win32 WMI class and
 * numbered 0 to 8.
 */
namespace RenveDex.Helpers
{
    public enum HardwareKeyEnum
    {
        Win32_ComputerSystem = 0,
        Win32_OperatingSystem = 1,
        Win32_Processor = 2,
        Win32_Keyboard = 3,
        Win32_PointingDevice = 4,
        Win32_SoundDevice = 5,
        Win32_DisplayConfiguration = 6,
        Win32_VideoController = 7,
        Win32_USBController = 8
    }
}
