namespace CalnoVel
{
    /// <summary>
    /// The add-in's globals: the running add-in, set when the host creates it.
    /// </summary>
    public static class Globals
    {
        public static ThisAddIn ThisAddIn { get; internal set; }
    }
}
