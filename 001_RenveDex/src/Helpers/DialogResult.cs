namespace RenveDex.Helpers
{
    /// <summary>
    /// Button indexes of the add-in install dialogs: Install or Continue is the first button,
    /// Cancel the second.
    /// </summary>
    public enum DialogResult
    {
        Install = 0,
        Continue = 0,
        Cancel = 1
    }
}
