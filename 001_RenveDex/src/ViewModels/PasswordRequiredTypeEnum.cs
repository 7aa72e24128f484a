namespace RenveDex.ViewModels
{
    /// <summary>
    /// The action that asks for the password before it goes on.
    /// </summary>
    public enum PasswordRequiredTypeEnum
    {
        SignOut,
        Quit
    }
}
