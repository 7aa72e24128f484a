namespace RenveDex.Events
{
    /// <summary>
    /// Reports an error of the add-in.
    /// </summary>
    public class ErrorEvent : EvmevoBaseEvent
    {
        public string Message { get; set; }
    }
}
