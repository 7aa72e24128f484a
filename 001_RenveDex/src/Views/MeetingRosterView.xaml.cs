using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CefSharp.Wpf;
using RenveDex.CefHandler;
using RenveDex.Events;
using RenveDex.Helpers;
using RenveDex.ViewModels;
using EventManager = RenveDex.Managers.EventManager;

namespace RenveDex.Views
{
    /// <summary>
    /// The meeting roster and its controls, shown by the meeting window and by a guest's join-by-PIN
    /// window.
    /// </summary>
    public partial class MeetingRosterView : UserControl
    {
        private RosterViewModel roster;
        private BrowserHandler meetingBrowserHandler;

        public MeetingRosterView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            EventManager.Instance.Register<BrowserFrameLoadEndEvent>(this, OnBrowserFrameLoadEnd);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (roster != null)
            {
                roster.PropertyChanged -= OnRosterPropertyChanged;
                if (meetingBrowserHandler != null)
                {
                    RemoveMeetingWebView();
                    JSInjectionHelper.RemoveBrowser(roster.HostedBrowserID);
                }
            }
            roster = e.NewValue as RosterViewModel;
            if (roster != null)
            {
                roster.PropertyChanged += OnRosterPropertyChanged;
                if (roster.ShowHostedMeetingView)
                    CreateMeetingWebView();
            }
        }

        /// <summary>
        /// The value is taken when the change is raised, so hiding and showing the view in a row (as
        /// the recreate handler does) removes the old web view and then makes a new one.
        /// </summary>
        private void OnRosterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(RosterViewModel.ShowHostedMeetingView))
                return;
            bool show = roster.ShowHostedMeetingView;
            UIRunner.Instance.BeginInvoke(() =>
            {
                if (sender != roster)
                    return;
                if (!show)
                    RemoveMeetingWebView();
                else if (meetingBrowserHandler == null)
                    CreateMeetingWebView();
            });
        }

        private void CreateMeetingWebView()
        {
            var browser = new ChromiumWebBrowser();
            roster.HostedBrowserID = Guid.NewGuid().ToString();
            meetingBrowserHandler = new BrowserHandler(browser, roster.HostedBrowserID, false, new MeetingBrowserPreKeyHandler());
            browser.Address = roster.HostedViewURL;
            meetingWebView.Content = browser;
        }

        private void RemoveMeetingWebView()
        {
            meetingBrowserHandler?.Cleanup();
            meetingBrowserHandler = null;
            meetingWebView.Content = null;
        }

        /// <summary>
        /// Once the meeting web view has loaded, it is turned to the meeting's chat room; the chat is
        /// ready when the page took the script.
        /// </summary>
        private void OnBrowserFrameLoadEnd(BrowserFrameLoadEndEvent evt)
        {
            var vm = roster;
            if (vm == null || evt.BrowserID != vm.HostedBrowserID)
                return;
            JSInjectionHelper.EvaluateShowMeetingRoomScript(vm.CurrentMeetingRoomID, vm.HostedBrowserID)
                .ContinueWith(t => vm.IsHostedChatReady = t.Result.Success);
        }
    }
}
