/*
 * Drives a window that offers to enable meeting at a scheduling address for the current user.
 * Construction starts a repository Get of ScheduleMeetingInfo for the user from UserManager. Its
 * success callback fills SchedulingAddress and the formatted EnableAddrForCalendarSchedule text.
 * Its error callback logs the error and shows either a paywall dialog or a general error.
 * CloseWindowCommand asks the user object to enable the feature and closes the window on either
 * outcome, adding an error dialog on failure.
 */
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.Properties;
using System;
using System.Windows;
using System.Windows.Input;

namespace RenveDex.ViewModels
{
    public class EnableMeetAtEvmevoComViewModel : BaseViewModel
    {
        /// <summary>
        /// The parameterless constructor chains to the main one with FromScheduleDialog set to
        /// false.
        /// </summary>
        public EnableMeetAtEvmevoComViewModel() : this(false)
        {
        }

        private string _schedulingAddress = string.Empty;
        public string SchedulingAddress
        {
            get { return _schedulingAddress; }
            set { SetValueAndRaiseEvent(ref _schedulingAddress, value, () => SchedulingAddress); }
        }

        private string _enableAddrForCalendarSchedule = string.Empty;
        public string EnableAddrForCalendarSchedule
        {
            get { return _enableAddrForCalendarSchedule; }
            private set { SetValueAndRaiseEvent(ref _enableAddrForCalendarSchedule, value, () => EnableAddrForCalendarSchedule); }
        }

        public bool FromScheduleDialog { get; private set; }

        public EnableMeetAtEvmevoComViewModel(bool fromScheduleDialog)
        {
            this.FromScheduleDialog = fromScheduleDialog;

            // Both displayed properties stay empty until the success callback runs, because their
            // values arrive only through it.
            EvmevoRepository<ScheduleMeetingInfo>.Instance.Get(
                new ScheduleMeetingInfo() { Profile = UserManager.Instance.GetUser() },
                null,
                new Action<ScheduleMeetingInfo>((scheduleMeetingInfo) =>
                {
                    this.SchedulingAddress = scheduleMeetingInfo.SchedulingAddress;
                    // The resource string is used as a format with SchedulingAddress as its
                    // argument, so this must run after the line above has set it.
                    this.EnableAddrForCalendarSchedule = string.Format(Properties.Resources.EnableMeetEvmevoComForCalendarScheduling, this.SchedulingAddress);
                }),
                new Action<IEvmevoRepositoryError>((err) =>
                {
                    LogManager.Instance.LogError("Error loading ScheduleMeetingInfo......" + err.Message);
                    // A paywall-disabled error gets its own dialog; every other error falls
                    // through to the generic error display.
                    if (err.IsPaywallDisabledError(false))
                    {
                        PaywallSettingHelper.ShowPaywallSettingDisabledDialog(Properties.Resources.AbstractConversationViewModel_StartAdHocMeeting_Evmevo_Pro_is_required_to_use_this_feature__Contact_sales_to_upgrade_or_start_a_free_trial_);
                    }
                    else
                    {
                        err.ShowGeneralError(false);
                    }
                }), true);
        }

        public ICommand CloseWindowCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    var user = UserManager.Instance.GetUser();
                    // With no current user the command does nothing and the window stays open.
                    if (user != null)
                    {
                        user.EnableMeetAtEvmevo(
                            (enableMeetAtEvmevo) =>
                            {
                                WindowManager.Instance.CloseWindow(typeof(EnableMeetAtEvmevoComViewModel));
                            }, (err) =>
                            {
                                // On failure the window still closes, and then an error dialog
                                // with a single OK button is shown.
                                WindowManager.Instance.CloseWindow(typeof(EnableMeetAtEvmevoComViewModel));
                                DialogHelper.Instance.ShowDialogEx(null,
                                Resources.EnableMeetAtEvmevoComViewModel_CloseWindowCommand_Couldn_t_enable_meet_evmevo,
                                Resources.EnableMeetAtEvmevoComViewModel_CloseWindowCommand_Couldn_t_enable_meet_evmevo__Please_try_again_later_,
                                null,
                                new String[] { Resources.EnableMeetAtEvmevoComViewModel_CloseWindowCommand_OK },
                                DialogHelper.ErrorIcon);
                            }
                        );
                    }
                });
            }
        }

    }
}
