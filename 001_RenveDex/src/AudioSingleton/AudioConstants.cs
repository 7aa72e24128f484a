namespace RenveDex.AudioSingleton
{
    public static class AudioConstants
    {
        /// <summary>
        /// Host the audio client asks for the nearest media region.
        /// </summary>
        public const string kAudioClientRegionDiscoveryHost = "region-discovery.example";
    }
}
