/*
 * Backs a start-meeting window that records how it was closed and can join an instant meeting.
 * UsingOneTimePIN is the inverse of the saved DefaultUsePersonalIDForInstantMeeting setting and
 * writes it back on every change. CloseCommand stores the chosen MeetingType in Result before
 * closing the window. JoinCommand joins the loaded InstantMeeting by its passcode when Flag is
 * set; otherwise it switches the view to its new-meeting form.
 */
using System.Windows.Input;
using RenveDex.Helpers;
using System;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.ViewModels;
using System.Linq.Expressions;
using RenveDex.Events;
using RenveDex.Models.Repositories;

namespace RenveDex.ViewModels
{
    public class StartNewMeetingViewModel : BaseViewModel
    {
        public enum MeetingType
        {
            Cancel,
            FullMeeting
        }

        private bool usingOneTimePIN;

        public Profile CurrentUser
        {
            get { return UserManager.Instance.GetUser(); }
        }

        public MeetingType Result { get; private set; }

        public bool UsingOneTimePIN
        {
            get { return usingOneTimePIN; }
            // Every set saves the configuration, including the set in the constructor. For
            // example, a saved DefaultUsePersonalIDForInstantMeeting of true gives UsingOneTimePIN
            // false, which writes true back unchanged.
            set
            {
                SetValueAndRaiseEvent(ref usingOneTimePIN, value, () => UsingOneTimePIN);
                ConfigManager.AppSettings.DefaultUsePersonalIDForInstantMeeting = !value;
                ConfigManager.Save();
            }
        }

        public StartNewMeetingViewModel()
        {
            UsingOneTimePIN = !ConfigManager.AppSettings.DefaultUsePersonalIDForInstantMeeting;
        }

        public ICommand CloseCommand
        {
            get
            {
                // The command parameter must be a MeetingType name, Cancel or FullMeeting, matched
                // case-sensitively. Any other string makes Enum.Parse throw before the window is
                // closed.
                return new DelegateCommandWithParam<String>((type) =>
                {
                    Result = (MeetingType)Enum.Parse(typeof(MeetingType), type);
                    WindowManager.Instance.CloseWindow(GetType());
                });
            }
        }

        #region Flag

        public bool Flag { get; set; }
        //used for instant meeting
        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetValueAndRaiseEvent(ref _title, value, (() => Title)); }
        }
        private bool _hasInstantMeeting;
        public bool HasInstantMeeting
        {
            get { return _hasInstantMeeting; }
            set
            {
                SetValueAndRaiseEvent(ref _hasInstantMeeting, value, (() => HasInstantMeeting));
            }
        }
        private bool _needShowNewMeetingView;
        public bool NeedShowNewMeetingView
        {
            get { return _needShowNewMeetingView; }
            set { SetValueAndRaiseEvent(ref _needShowNewMeetingView, value, (() => NeedShowNewMeetingView)); }
        }
        /// <summary>
        /// This starts true, so the view treats the instant meeting as loading until something sets
        /// it false.
        /// </summary>
        private bool _isLoadingInstantMeeting = true;
        public bool IsLoadingInstantMeeting
        {
            get { return _isLoadingInstantMeeting; }
            set { SetValueAndRaiseEvent(ref _isLoadingInstantMeeting, value, (() => IsLoadingInstantMeeting)); }
        }

        public UpComingMeetings _instantMeeting = null;
        public UpComingMeetings InstantMeeting
        {
            get { return _instantMeeting; }
            set
            {
                SetValueAndRaiseEvent(ref _instantMeeting, value, (() => InstantMeeting));
            }
        }

        public ICommand JoinCommand
        {
            get
            {
                return new DelegateCommand(OnJoinMeeting);
            }
        }

        /// <summary>
        /// Joining needs both a loaded InstantMeeting and Flag. Otherwise the view switches to the
        /// new-meeting form, hides the instant meeting and changes the title.
        /// </summary>
        private void OnJoinMeeting()
        {
            var mainView = WindowManager.Instance.GetAppWindowViewModel();
            if (InstantMeeting != null && Flag)
            {
                WindowManager.Instance.CloseWindow(typeof(StartNewMeetingViewModel));

                MeetingPinHelper.JoinMeetingUsingPin(InstantMeeting.Attendance.Passcode);
            }
            else
            {
                NeedShowNewMeetingView = true;
                HasInstantMeeting = false;
                Title = "Start Instant Meeting";
            }
        }
        #endregion
    }
}
