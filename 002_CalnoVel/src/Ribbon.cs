/*
 * The host calls GetCustomUI once per ribbon type, and every ribbon it loads registers itself
 * through Ribbon_Load. Button handlers pass the work to AppVM. After a change, a
 * SetRibbonButtonEvent leads ThisAddIn to call Invalidate, which makes the host call the
 * getEnabled callbacks again; those ask AppVM.IsScheduled. OnDialIns and OnAddMeetingInfo pass
 * continuations, so their results arrive later through callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using CalnoVel.Managers;
using CalnoVel.ViewModels;
using CalnoVel.Views;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using RenveDex.Events;
using EventManager = RenveDex.Managers.EventManager;

namespace CalnoVel
{
    /// <summary>
    /// The add-in's ribbon: a tab in the main window for scheduling and the account, and a group in the
    /// appointment window that adds or removes the meeting information. The callbacks call AppViewModel.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Ribbon : IRibbonExtensibility
    {
        /// <summary>
        /// The host finds the onLoad and onAction callbacks by name on this COM-visible class. Each
        /// name here must match a public method below.
        /// </summary>
        private const string ExplorerXml =
@"<customUI xmlns=""http://schemas.microsoft.com/office/2009/07/customui"" onLoad=""Ribbon_Load"">
  <ribbon><tabs><tab id=""CalnoVelTab"" label=""CalnoVel"">
    <group id=""Meetings"" label=""Meetings"">
      <button id=""ScheduleMeeting"" label=""Schedule Meeting"" onAction=""OnScheduleMeeting""/>
      <button id=""ScheduleWebinar"" label=""Schedule Webinar"" onAction=""OnScheduleWebinar""/>
      <button id=""DialIns"" label=""International Dial-ins"" onAction=""OnDialIns""/>
    </group>
    <group id=""Account"" label=""Account"">
      <button id=""SignIn"" label=""Sign In"" onAction=""OnSignIn""/>
      <button id=""SignOut"" label=""Sign Out"" onAction=""OnSignOut""/>
      <button id=""Settings"" label=""Settings"" onAction=""OnSettings""/>
      <button id=""Proxy"" label=""Proxy Settings"" onAction=""OnProxy""/>
    </group>
  </tab></tabs></ribbon>
</customUI>";

        /// <summary>
        /// idMso puts this group on the built-in appointment tab. Because of getEnabled, each
        /// button's state is asked for at load and after every Invalidate.
        /// </summary>
        private const string AppointmentXml =
@"<customUI xmlns=""http://schemas.microsoft.com/office/2009/07/customui"" onLoad=""Ribbon_Load"">
  <ribbon><tabs><tab idMso=""TabAppointment"">
    <group id=""MeetingInfo"" label=""CalnoVel"">
      <button id=""AddMeetingInfo"" label=""Add Meeting Info"" onAction=""OnAddMeetingInfo"" getEnabled=""GetAddMeetingInfoEnabled""/>
      <button id=""RemoveMeetingInfo"" label=""Remove Meeting Info"" onAction=""OnRemoveMeetingInfo"" getEnabled=""GetRemoveMeetingInfoEnabled""/>
    </group>
  </tab></tabs></ribbon>
</customUI>";

        /// <summary>
        /// The explorer and appointment ribbons both report through Ribbon_Load, so the list holds
        /// one entry per loaded ribbon. Entries are never removed.
        /// </summary>
        private readonly List<IRibbonUI> loadedRibbons = new List<IRibbonUI>();

        private static AppViewModel AppVM { get { return Globals.ThisAddIn.AppVM; } }

        public string GetCustomUI(string RibbonID)
        {
            // Any other ribbon, such as a mail or contact window, gets null, so the host adds
            // nothing there.
            switch (RibbonID)
            {
                case "Microsoft.Outlook.Explorer": return ExplorerXml;
                case "Microsoft.Outlook.Appointment": return AppointmentXml;
                default: return null;
            }
        }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            loadedRibbons.Add(ribbonUI);
        }

        /// <summary>
        /// Makes the host ask the state callbacks again.
        /// </summary>
        public void Invalidate()
        {
            // Every loaded ribbon is invalidated, so the button states are asked for again in
            // every open appointment window, not only the one that changed.
            loadedRibbons.ForEach(r => r.Invalidate());
        }

        public void OnScheduleMeeting(IRibbonControl control)
        {
            AppVM.ScheduleMeetingFromCalendar(null, false);
        }

        public void OnScheduleWebinar(IRibbonControl control)
        {
            // Differs from OnScheduleMeeting only in the second argument.
            AppVM.ScheduleMeetingFromCalendar(null, true);
        }

        public void OnAddMeetingInfo(IRibbonControl control)
        {
            // For a button on an appointment window, Context is that window's Inspector. These
            // buttons appear only in AppointmentXml.
            var inspector = (Inspector)control.Context;
            // A null result is ignored. An added result refreshes the ribbons so that Add and
            // Remove swap their enabled states. Otherwise a non-blank message is shown through an
            // ErrorEvent.
            AppVM.AddMeetingInfo(inspector.CurrentItem as AppointmentItem, meetingInfo =>
            {
                if (meetingInfo == null)
                {
                    return;
                }
                if (meetingInfo.IsMeetingInfoAdded)
                {
                    EventManager.Instance.Send(new SetRibbonButtonEvent());
                }
                else if (!string.IsNullOrWhiteSpace(meetingInfo.Message))
                {
                    EventManager.Instance.Send(new ErrorEvent { Message = meetingInfo.Message });
                }
            }, null, true, inspector);
        }

        public void OnRemoveMeetingInfo(IRibbonControl control)
        {
            AppVM.RemoveMeetingInfo((Inspector)control.Context);
            // Sent after RemoveMeetingInfo returns, so the button states are asked for again on
            // the changed item.
            EventManager.Instance.Send(new SetRibbonButtonEvent());
        }

        public bool GetAddMeetingInfoEnabled(IRibbonControl control)
        {
            // Add and Remove are never enabled together. An item that is not an appointment counts
            // as not scheduled, so only Add is enabled.
            return !IsScheduled(control);
        }

        public bool GetRemoveMeetingInfoEnabled(IRibbonControl control)
        {
            return IsScheduled(control);
        }

        private static bool IsScheduled(IRibbonControl control)
        {
            var item = ((Inspector)control.Context).CurrentItem as AppointmentItem;
            return item != null && AppVM.IsScheduled(item);
        }

        public void OnSignIn(IRibbonControl control)
        {
            AppVM.SignIn();
        }

        public void OnSignOut(IRibbonControl control)
        {
            AppVM.Signout();
        }

        public void OnSettings(IRibbonControl control)
        {
            // The window is kept on AppVM before ShowDialog blocks, so the view model holds the
            // open window while it is shown.
            AppVM.settingsWindow = new Views.Settings { DataContext = AppVM };
            AppVM.settingsWindow.ShowDialog();
        }

        public void OnProxy(IRibbonControl control)
        {
            AppVM.ProxyWindow = new ProxySettings { DataContext = AppVM };
            AppVM.ProxyWindow.ShowDialog();
        }

        /// <summary>
        /// The dial-ins come from the signed-in profile, so sign-in comes first; the choice is kept when
        /// the window is closed with OK.
        /// </summary>
        public void OnDialIns(IRibbonControl control)
        {
            var profile = UserManager.Instance.GetUser();
            // When no one is signed in, sign-in runs first and OnDialIns is called again from its
            // callback. If there is still no user afterwards, it stops there, so this cannot loop.
            if (profile == null)
            {
                AppVM.SignIn(() =>
                {
                    if (UserManager.Instance.GetUser() != null)
                    {
                        OnDialIns(control);
                    }
                });
                return;
            }
            var viewModel = new InternationalDialInsViewModel(profile.ScheduleMeetingInfo.DialIns);
            if (new InternationalDialIns { DataContext = viewModel }.ShowDialog() == true)
            {
                // Only the checked numbers are stored, as a JSON array, in the DialInInfo user
                // setting. Closing without OK keeps the earlier choice.
                Globals.ThisAddIn.DialInInfoJson = JsonConvert.SerializeObject(viewModel.DialInNumbers.Where(x => x.IsDialInChecked));
            }
        }
    }
}
