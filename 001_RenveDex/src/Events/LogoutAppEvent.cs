namespace RenveDex.Events
{
    /// <summary>
    /// Signs the user out, on this device or on all devices.
    /// </summary>
    public class LogoutAppEvent : EvmevoBaseEvent
    {
        public bool IsForced { get; set; }
        public bool IsLogoutAllDevices { get; set; }
    }
}
