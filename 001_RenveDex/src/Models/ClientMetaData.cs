namespace RenveDex.Models
{
    /// <summary>
    /// Describes this client and its machine for metrics and device upgrades.
    /// </summary>
    public class ClientMetaData
    {
        public string AppTitle { get; set; }
        public string AppVersionCode { get; set; }
        public string AppVersionName { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Platform { get; set; }
        public string PlatformVersion { get; set; }
    }
}
