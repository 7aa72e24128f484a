/*
 * Decides whether to offer a "get mobile" onboarding notification, shows it, and tracks how often
 * it has appeared in a counter saved in the app config. Each read of IsAvailable loads the clients
 * and blocks briefly, and the task is offered only when no client is mobile. Show increments the
 * counter, builds the notification view model and launches it, and the Learn More command marks
 * the task complete. The same counter also serves as the completion flag: three shows time the
 * task out, and a value of 1000 marks it complete across restarts through the constructor.
 */
using System;
using System.Linq;
using System.Threading;
using RenveDex.Controls;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.OnBoardingTasks;
using RenveDex.Properties;
using RenveDex.ViewModels;

namespace RenveDex.OnboardingTasks
{
    class GetEvmevoMobileTask : IOnboardingTask
    {
        #region Properties
        private bool isBeingShown;
        private bool isAvailable;
        private bool isComplete;

        public int Priority
        {
            get { return 1; }
        }

        public bool IsBeingShown
        {
            get { return this.isBeingShown; }
        }

        public bool IsAvailable
        {
            get
            {
                // Every read reloads the clients, so this getter can block its caller for up to
                // two seconds.
                CheckMobileCount();

                return this.isAvailable;
            }
        }

        private void CheckMobileCount()
        {
            // just load the db
            var resetEvent = new AutoResetEvent(false);

            EvmevoRepository<Client>.Instance.Load(null, null, clients =>
            {
                var evmevoCount = clients.Count(client => client.IsMobile);
                // With zero mobile clients the task is available; with one or more it is not.
                this.isAvailable = evmevoCount <= 0;

                LogManager.Instance.LogInfo("Number of mobile clients returned: ", evmevoCount);

                resetEvent.Set();
            },
           err =>
           {
               // A failed load hides the task, and the reset event is signalled first so the
               // waiting getter is released before the error is logged and shown.
               this.isAvailable = false;
               resetEvent.Set();
               LogManager.Instance.LogError("Error loading clients...." + err.Message);
               err.ShowGeneralError();
           },
           true);

            // The wait lasts at most two seconds; if the load has not called back by then, the
            // getter returns whatever isAvailable already held, which is false on a new instance.
            resetEvent.WaitOne(TimeSpan.FromSeconds(2));
        }

        private int displayCount
        {
            get { return ConfigManager.AppSettings.GetMobileTaskCount; } 
            // Each write saves the config, so the increment in Show is persisted at once.
            set { ConfigManager.AppSettings.GetMobileTaskCount = value; ConfigManager.Save(); }
        }

        public void Show()
        {
            this.isBeingShown = true;
            displayCount++;

            BaseTaskNotification taskNotification = null;
            var vm = new BaseTaskNotificationViewModel(Resources.GetEvmevoMobileTask_Show_Get_Evmevo_Mobile_, Resources.GetEvmevoMobileTask_Show_Download_Evmevo_for_your_phone_or_tablet_for_free_);
            
            vm.RegisterEvent();
            
            vm.LearnMoreCommand = new DelegateCommand(() =>
                                                              {
                                                                  vm.CloseNotification();
                                                                  IsComplete = true;

                                                                  //first we hide the app window that is there if the slider is hidden
                                                                  WindowManager.Instance.HideWindow(typeof(AppWindowViewModel));

                                                                  //next we show the app window
                                                                  WindowManager.Instance.ShowWindow(
                                                                      typeof(AppWindowViewModel));

                                                                  WindowManager.Instance.ShowModalWindow(
                                                                      typeof(GetEvmevoMobileViewModel));
                                                              });

            UIRunner.Instance.Invoke(() =>
            {
                taskNotification = new BaseTaskNotification();
                taskNotification.DataContext = vm;
            });

            WindowManager.Instance.LaunchNotification(taskNotification, null);

            // Clearing the flag when the popup closes lets the task be shown again later.
            vm.AssociatedPopup.Closed += (o, e) => { isBeingShown = false; };
        }

        public bool IsComplete
        {
            get { return this.isComplete; }
            set
            {
                // Setting true pushes the counter to 1000, which makes IsTimedOut true and lets
                // the constructor restore the complete state on the next launch; setting false
                // leaves the counter unchanged.
                this.isComplete = value;

                // if the task is completed, then we want to kick it out of the running entirely
                if(this.isComplete)
                    this.displayCount = 1000;
            }
        }

        public bool IsTimedOut
        {
            // After the third Show the counter reaches 3 and the task times out.
            get { return displayCount >= 3; }
        }

        public void Reset()
        {
            ConfigManager.AppSettings.GetMobileTaskCount = 0;
            // The direct write above only changes the value in memory, while this setter write
            // also saves the config.
            displayCount = 0;
            isBeingShown = false;
            isComplete = false;
        }
        #endregion

        public GetEvmevoMobileTask()
        {
            // 1000 is the value the IsComplete setter writes, so completion survives a restart.
            isComplete = ConfigManager.AppSettings.GetMobileTaskCount >= 1000 ? true : false;
        }
    }
}
