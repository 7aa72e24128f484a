// ReSharper disable InconsistentNaming

namespace RenveDex.Events
{
    /// <summary>
    /// Enum representing the steps in the create account process.
    /// </summary>
    public enum CreateAccountStep
    {
        /// <summary>
        /// Steps are listed in flow order, so their implicit values run 0-4.
        /// </summary>
        Login,
        Create,
        VerifyEmail,
        Invite,
        Complete
    }
}
