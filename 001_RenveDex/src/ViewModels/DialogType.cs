namespace RenveDex.ViewModels
{
    /// <summary>
    /// What the contact picker picks contacts for.
    /// </summary>
    public enum DialogType
    {
        Call,
        Message,
        Room,
        InviteOthers
    }
}
