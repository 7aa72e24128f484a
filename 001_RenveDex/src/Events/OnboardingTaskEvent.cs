namespace RenveDex.Events
{
    /// <summary>
    /// Checks the onboarding tasks; a dev event skips the daily limit.
    /// </summary>
    public class OnboardingTaskEvent : EvmevoBaseEvent
    {
        public bool IsDevEvent { get; set; }
    }
}
