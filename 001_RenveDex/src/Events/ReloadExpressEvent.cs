namespace RenveDex.Events
{
    /// <summary>
    /// Reloads the web app.
    /// </summary>
    public class ReloadExpressEvent : EvmevoBaseEvent
    {
    }
}
