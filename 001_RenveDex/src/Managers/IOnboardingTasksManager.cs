/*
 * Collects onboarding tasks through Init, Add and Reset.
 */
using RenveDex.Meetings;
using RenveDex.ViewModels;
using RenveDex.OnBoardingTasks;

namespace RenveDex.Managers
{
    public interface IOnboardingTasksManager
    {
        void Init();

        void Add(IOnboardingTask task);

        void Reset();
    }
}
