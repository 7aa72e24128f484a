using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Properties;
using RenveDex.ViewModels;

namespace RenveDex.OnboardingTasks
{
    /// <summary>
    /// task to display when you have suggested contacts that have NOT already been invited
    /// </summary>
    internal class SuggestedContactsTask : OnBoardingTasks.IOnboardingTask
    {
        //raw object from the app server (since we don't have a repository object for this)
        //two sets, since this needs to know if you've invited/rejected before and has none of those
        private List<SuggestedContact> suggestions = null;

        private int sentInvitesCount;
        private int rejectedCount;

        /// <summary>
        /// Lower numbers seem to rank first, going by the comment beside it.
        /// </summary>
        public int Priority { get { return 2; } } //1 greater than small evmevo, because the warning has priority

        public bool IsBeingShown { get { return isBeingShown; } }

        private bool isBeingShown = false;

        /// <summary>
        /// Each read blocks on three server requests for up to 2 seconds each, so avoid reading it
        /// on the UI thread.
        /// </summary>
        public bool IsAvailable {
            get {
                isAvailable = CheckSuggestedContactsStatus();

                return isAvailable;
            }
        }

        private bool isAvailable = false;

        //resets backend values around suggestions AND stores the suggestions themselves, so we can check states properly
        private bool CheckSuggestedContactsStatus() {
            // One event per request; every error path also sets its event, so a failed request
            // does not stall the full wait.
            AutoResetEvent[] waitHandles = new AutoResetEvent[] { new AutoResetEvent(false), new AutoResetEvent(false), new AutoResetEvent(false) };

            //get count of sent invites on the backend
            EvmevoRepository<SentInvites>.Instance.Load(null, null, (ok) => {
                sentInvitesCount = ok.Count;
                LogManager.Instance.LogInfo("Server returned sent invites count: ", sentInvitesCount);
                waitHandles[0].Set();
            }, (err) => {
                LogManager.Instance.LogError("Failed to get sent invites count: " + err.Message);
                waitHandles[0].Set();
                err.ShowGeneralError(false);
            });

            EvmevoRepository<RejectedContactSuggestions>.Instance.Load(null, null, (ok) => {
                rejectedCount = ok.Count;
                LogManager.Instance.LogInfo("Server returned rejected invites count: ", rejectedCount);
                waitHandles[1].Set();
            }, (err) => {
                LogManager.Instance.LogError("Failed to get rejected invites count: " + err.Message);
                waitHandles[1].Set();
                err.ShowGeneralError(false);
            });

            EvmevoRepository<ContactSuggestion>.Instance.Get(null, null, (ok) => {
                suggestions = ok.Suggestions;
                LogManager.Instance.LogInfo("Server returned suggested contacts count: " + suggestions.Count());
                waitHandles[2].Set();
            }, (err) => {
                LogManager.Instance.LogError("Failed to get suggested contacts count: " + err.Message);
                waitHandles[2].Set();
            });

            // Waits are in turn, so the worst case is about 6 seconds; a request still running on
            // timeout leaves its field unchanged.
            foreach(var wh in waitHandles) {
                wh.WaitOne(2 * 1000);
            }

            // Both counts start at 1, so if either request times out or fails, the task stays
            // unavailable.
            return suggestions != null && suggestions.Any() && rejectedCount == 0 && sentInvitesCount == 0;
        }

        /// <summary>
        /// Every set saves the config to disk.
        /// </summary>
        private int displayCount {
            get {
                return ConfigManager.AppSettings.SuggestContactsTaskCount;
            }
            set {
                ConfigManager.AppSettings.SuggestContactsTaskCount = value;
                ConfigManager.Save();
            }
        }

        public void Show() {
            isBeingShown = true;

            // Counted before the view is built, so each Show uses one of its allowed views.
            displayCount++;

            RenveDex.Controls.BaseTaskNotification notificationView = null;

            BaseTaskNotificationViewModel vm = new BaseTaskNotificationViewModel(
                Resources.SuggestedContactsTask_Show_People_You_May_Know,
                string.Format(Resources.SuggestedContactsTask_Show_Invite_the__0__friends_and_colleagues_you_may_know_to_join_Evmevo_, suggestions.Count()));

            vm.RegisterEvent();

            vm.LearnMoreCommand = new DelegateCommand(() => {
                vm.CloseNotification();

                IsComplete = true; //don't show this again, regardless of display count

                // suggestions is captured when the command runs, not at Show, so a later status
                // check may change it.
                WindowManager.Instance.ShowModalWindow(typeof(SuggestedContactsViewModel), true, new SuggestedContactsViewModel(suggestions),
                                                       null, 0, HorizontalPosition.Default, 0, true, true, true, false);                
            });

            // The view has to be made on the UI thread, and Invoke is expected to block until
            // notificationView is set.
            UIRunner.Instance.Invoke(() => {
                notificationView = new Controls.BaseTaskNotification();
                notificationView.DataContext = vm;
            });

            WindowManager.Instance.ShowWindow(typeof(AppWindowViewModel), null, null, 0, HorizontalPosition.Default, 0, true, true, true);
            WindowManager.Instance.ShowWindow(typeof(AppWindowViewModel), null, null, 0, HorizontalPosition.Default, 0, true, true, true);

            WindowManager.Instance.LaunchNotification(notificationView, null, true);
            // Assumes LaunchNotification has set AssociatedPopup; otherwise this throws.
            vm.AssociatedPopup.Closed += (o, e) => {
                isBeingShown = false;
            };
        }

        public bool IsComplete
        {
            get { return isComplete; }
            set {
                isComplete = value;
                if (isComplete) {
                    // 1000 goes past every view limit, so IsTimedOut stays true after the task is
                    // complete.
                    displayCount = 1000;
                }
            }
        }

        /// <summary>
        /// This uses 3 while the constructor uses ONBOARD_MAX_VIEWS for its own check.
        /// </summary>
        public bool IsTimedOut { get { return displayCount >= 3; } }

        private bool isComplete = false;

        public void Reset() {
            // The setter already saves; setting the config to 0 again below makes no further
            // change.
            displayCount = 0;
            isBeingShown = false;
            isComplete = false;
            ConfigManager.AppSettings.SuggestContactsTaskCount = 0;
        }

        public SuggestedContactsTask() {
            //we assume from the beginning that these have been sent/rejected so we will never bother anyone until we know otherwise
            sentInvitesCount = 1;
            rejectedCount = 1;

            //otherwise, we would get an append-only config file and never be able (without modification) to determine if we're done or not
            isComplete = displayCount >= OnboardingTasksManager.ONBOARD_MAX_VIEWS;
        }
    }
}
