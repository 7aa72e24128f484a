namespace RenveDex.OnBoardingTasks
{
    /// <summary>
    /// A single onboarding step. Its state flags decide whether it may be shown, and Reset makes it
    /// showable again.
    /// </summary>
    public interface IOnboardingTask
    {
        /// <summary>
        /// Lower means higher
        /// </summary>
        int Priority { get; }

        /// <summary>
        /// A task that is not available should not be shown, whatever its priority.
        /// </summary>
        bool IsAvailable { get; }

        bool IsComplete { get; }

        bool IsTimedOut { get; }

        bool IsBeingShown { get; }

        /// <summary>
        /// Start showing the task
        /// </summary>
        void Show();

        /// <summary>
        /// Reset the task so that it can be shown again
        /// </summary>
        void Reset();
    }
}
