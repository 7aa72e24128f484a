namespace RenveDex.Events
{
    /// <summary>
    /// Sent when a frame of the embedded browser with this id has finished loading.
    /// </summary>
    public class BrowserFrameLoadEndEvent : EvmevoBaseEvent
    {
        public BrowserFrameLoadEndEvent(string browserID)
        {
            BrowserID = browserID;
        }

        public string BrowserID { get; private set; }
    }
}
