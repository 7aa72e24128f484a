namespace RenveDex.Managers
{
    /// <summary>
    /// What a screen-sharing session shares: a whole screen or one window.
    /// </summary>
    public enum ScreenSharingTarget
    {
        Screen,
        Window
    }
}
