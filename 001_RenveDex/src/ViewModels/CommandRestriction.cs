namespace RenveDex.ViewModels
{
    /// <summary>
    /// Condition under which a roster command given from a shortcut may run.
    /// </summary>
    public enum CommandRestriction
    {
        PresentingOnly,
        ControlExcluded
    }
}
