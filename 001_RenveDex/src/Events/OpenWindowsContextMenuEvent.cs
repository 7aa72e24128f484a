namespace RenveDex.Events
{
    /// <summary>
    /// Opens the main window's context menu from the keyboard.
    /// </summary>
    public class OpenWindowsContextMenuEvent : EvmevoBaseEvent
    {
    }
}
