namespace RenveDex.Events
{
    /// <summary>
    /// A file was picked for upload while the upload control is hidden.
    /// </summary>
    public class TransferFilePatchEvent : EvmevoBaseEvent
    {
        public string FilePath { get; set; }
    }
}
