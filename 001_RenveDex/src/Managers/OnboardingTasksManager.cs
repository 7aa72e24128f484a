/*
 * Holds onboarding tasks added by other code and shows the eligible ones when an
 * OnboardingTaskEvent arrives, once Init has subscribed to that event. A non-dev event is acted on
 * at most once per 24 hours, tracked through the LastOnboardTaskCheck setting, and only while
 * coach marks are off. Reset clears that timestamp and the state of every task.
 */
using RenveDex.OnBoardingTasks;
using System;
using System.Collections.Generic;
using System.Timers;
using RenveDex.Events;

namespace RenveDex.Managers
{
    public class OnboardingTasksManager : IOnboardingTasksManager
    {

        public static IOnboardingTasksManager Instance
        {
            get
            {

                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new OnboardingTasksManager();
                        }
                    }
                }
                return _instance;
            }
        }

        public static void SetMock(IOnboardingTasksManager manager)
        {
            _instance = manager;
        }

        public static void ResetMock()
        {
            _instance = null;
        }




        /// <summary>
        /// The list is read at event time, so tasks added after Init are still considered.
        /// </summary>
        List<IOnboardingTask> taskList = new List<IOnboardingTask>();


        private OnboardingTasksManager()
        {
        }

        public void Add(IOnboardingTask task)
        {
            taskList.Add(task);
        }

        public void Init()
        {
            EventManager.Instance.Register<OnboardingTaskEvent>(this, (taskEvent) =>
            {
                LogManager.Instance.LogInfo("Received Onboarding task event");
                // && binds tighter than ||, so a dev event always passes. Otherwise both the
                // elapsed time and ShowCoachMarks decide: a check 25 hours ago with coach marks
                // off passes, but one 10 hours ago does not.
                if (taskEvent.IsDevEvent || (DateTime.Now - ConfigManager.AppSettings.LastOnboardTaskCheck).TotalHours > 24 &&
                       !ConfigManager.AppSettings.ShowCoachMarks)
                {

                    // Dev events leave the timestamp untouched, so they do not push back the next
                    // regular check.
                    if(!taskEvent.IsDevEvent)
                    {
                        ConfigManager.AppSettings.LastOnboardTaskCheck = DateTime.Now;
                        ConfigManager.Save();
                    }

                    foreach (var task in taskList)
                    {
                        // A task is shown only when it is available and not already showing,
                        // complete or timed out.
                        if (!task.IsBeingShown && !task.IsComplete && !task.IsTimedOut && task.IsAvailable)
                        {
                            LogManager.Instance.LogInfo("Showing task: " + task);
                            task.Show();
                        }
                    }
                }
            });
        }


        public void Reset()
        {
            // MinValue makes the next non-dev event exceed the 24-hour gap.
            ConfigManager.AppSettings.LastOnboardTaskCheck = DateTime.MinValue;
            foreach (var task in taskList)
            {
                task.Reset();
            }
            ConfigManager.Save();
        }

        /// <summary>
        /// Times a task's notification is shown before the task counts as complete.
        /// </summary>
        public const int ONBOARD_MAX_VIEWS = 3;

        private static object _lock = new object();
        private static IOnboardingTasksManager _instance;


    }
}
