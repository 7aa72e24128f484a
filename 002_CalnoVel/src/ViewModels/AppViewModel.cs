/*
 * Fills Outlook appointments with meeting invite text and extra recipients, and later removes them
 * again. The public entry points ScheduleMeetingFromApp, ScheduleMeetingFromCalendar and
 * AddMeetingInfo first make sure an identity session exists, either restoring it from a stored
 * token or showing a modal login. The flow then goes through delegator selection and an optional
 * PIN-type prompt in CreateMeeting, and ends in WriteMeetingContent. The caller learns the outcome
 * through a single Action<MeetingInfo> callback, which gets null when there is no item.
 * WriteMeetingContent records the optional addresses it adds in optionalAddrAdded, and
 * RemoveMeetingInfo reads and clears that list, so removal depends on an earlier write on the same
 * instance. The class also carries the sign-in, sign-out and proxy commands, plus settings-backed
 * properties for binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenveDex.Helpers;
using CalnoVel.Managers;
using System.Windows.Input;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using CalnoVel.Views;
using CalnoVel.Models;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Net.Mail;
using System.Diagnostics;
using RenveDex.Events;
using TaskDialogInterop;
using EventManager = RenveDex.Managers.EventManager;
using MeetingPinHelper = CalnoVel.Helpers.MeetingPinHelper;

namespace CalnoVel.ViewModels
{
    public class AppViewModel : NotificationObject
    {
        private const string ONETIME_PIN_INFO = "onetime_pin_info";
        private const string PERSONAL_PIN_INFO = "personal_pin_info";
        private const string WEBINAR_PIN_INFO = "webinar_pin_info";

        public Views.Settings settingsWindow;
        public ProxySettings ProxyWindow;

        public IdentityLoginView LoginView { get; set; }

        /// <summary>
        /// Wires the commands to their handlers. It resets both proxy credentials to empty through
        /// their setters, which write the empty strings into the add-in's globals and raise change
        /// notifications.
        /// </summary>
        public AppViewModel()
        {
            this.SaveProxyCommand = new DelegateCommand(SaveProxyInfo);
            this.SaveClickCommand = new DelegateCommand(SaveAll);
            this.LogoutClickCommand = new DelegateCommand(Logout);
            this.CreateAccountCommand = new DelegateCommand(() => Process.Start("https://meetings.example/signin"));
            this.PassAssist = new DelegateCommand(() => Process.Start("http://app.meetings.example/signin#password-reset-modal"));
            this.ProxyUserName = string.Empty;
            this.ProxyPassword = string.Empty;
        }

        /// <summary>
        /// Addresses added as optional attendees by the latest WriteMeetingContent, plus the
        /// delegator's address when it was added. RemoveMeetingInfo uses the list to know which
        /// recipients to strip, then clears it. A new write also clears it first, so only the most
        /// recent appointment's additions are remembered.
        /// </summary>
        private List<string> optionalAddrAdded = new List<string>();

        /// <summary>
        /// Passed unchanged to MeetingPinHelper.GetMeetingInformation when invite text is fetched
        /// from the server. Its setter, like ShowVtc's, raises no change notification, unlike the
        /// string properties further down.
        /// </summary>
        private bool _isProvidedDialinChecked = true;
        public bool IsProvidedDialinChecked
        {
            get
            {
                return _isProvidedDialinChecked;
            }
            set
            {
                _isProvidedDialinChecked = value;
            }
        }


        private bool _showVtc = true;
        public bool ShowVtc
        {
            get
            {
                return _showVtc;
            }
            set
            {
                _showVtc = value;
            }
        }

        /// <summary>
        /// Persists the application settings and then closes the proxy window if one is open. When
        /// ProxyWindow is null, only the save happens.
        /// </summary>
        private void SaveProxyInfo()
        {
            Properties.Settings.Default.Save();
            if (this.ProxyWindow != null)
            {
                this.ProxyWindow.Close();
            }
        }

        public ICommand SaveClickCommand { get; set; }

        public ICommand SaveProxyCommand { get; set; }

        public ICommand LogoutClickCommand { get; set; }

        public ICommand CreateAccountCommand { get; set; }

        public ICommand PassAssist { get; set; }

        public bool IsScheduled(MeetingItem meetingItem)
        {
            return IsScheduled(meetingItem.Recipients);
        }

        public bool IsScheduled(AppointmentItem meetingItem)
        {
            return IsScheduled(meetingItem.Recipients);
        }

        /// <summary>
        /// Reports whether the signed-in user's scheduling address is among the recipients. A
        /// missing profile, missing schedule info, blank scheduling address, or null/empty
        /// recipient collection each log a reason and give false.
        /// </summary>
        public bool IsScheduled(Microsoft.Office.Interop.Outlook.Recipients recipients)
        {
            var profile = UserManager.Instance.GetUser();
            if (profile == null)
            {
                LogManager.Instance.LogInfo("IsScheduled:: profile is null");
                return false;
            }

            var scheduledMeetingInfo = profile.ScheduleMeetingInfo;
            if (scheduledMeetingInfo == null)
            {
                LogManager.Instance.LogInfo("IsScheduled:: schedule meeting info is null");
                return false;
            }

            if (string.IsNullOrWhiteSpace(scheduledMeetingInfo.SchedulingAddress))
            {
                LogManager.Instance.LogInfo("IsScheduled:: scheduling address is empty");
                return false;
            }

            if (recipients == null || recipients.Count == 0)
            {
                LogManager.Instance.LogInfo("IsScheduled:: recipients is empty");
                return false;
            }

            LogManager.Instance.LogInfo("IsScheduled:: recipients count = ", recipients.Count);

            // Outlook collections are 1-based, so this walks indexes Count down to 1. The
            // comparison is string.Equals, which is ordinal and case-sensitive, so an address
            // differing only in letter case does not count as a match.
            for (int i = recipients.Count; i > 0; i--)
            {
                if (scheduledMeetingInfo.SchedulingAddress.Equals(recipients[i].Address))
                {
                    LogManager.Instance.LogInfo("IsScheduled:: scheduling address is found and this is a scheduled meeting");
                    return true;
                }
            }

            LogManager.Instance.LogInfo("IsScheduled:: this is not a scheduled meeting");

            return false;
        }



        /// <summary>
        /// Completes a meeting whose Mileage field carries MeetingInfo JSON written by the app. An
        /// empty Mileage or a null item does nothing, and a null inspector only logs.
        /// </summary>
        public void ScheduleMeetingFromApp(Inspector inspector, AppointmentItem meetingItem)
        {
            if (inspector == null)
            {
                LogManager.Instance.LogInfo("ScheduleMeetingFromApp :: inspector is null");
                return;
            }
            if (meetingItem != null)
            {
                var mileage = meetingItem.Mileage;
                if (!string.IsNullOrEmpty(mileage))
                {
                    LogManager.Instance.LogInfo("Scheduling meeting from app");

                    MeetingInfo meetingInfo = null;

                    try
                    {
                        // If deserialization throws, or yields null so that reading IsFromApp
                        // throws, the catch only logs and meetingInfo stays null. AddMeetingInfo
                        // then treats the item as a new meeting rather than an app meeting.
                        meetingInfo = JsonConvert.DeserializeObject<MeetingInfo>(mileage);
                        if (!meetingInfo.IsFromApp)
                        {
                            LogManager.Instance.LogInfo("ScheduleMeetingFromApp :: meeting info is not from app");
                            return;
                        }
                    }
                    catch (System.Exception)
                    {
                        LogManager.Instance.LogInfo("ScheduleMeetingFromApp :: failed to get the meeting info");
                    }
                    finally
                    {
                        // This finally block also runs after the early return for a non-app
                        // MeetingInfo. So whenever Mileage was non-empty, the field is cleared and
                        // AddMeetingInfo is called with the Word editor path and this inspector.
                        meetingItem.Mileage = string.Empty;
                        LogManager.Instance.LogInfo("ScheduleMeetingFromApp :: add meeting info");
                        AddMeetingInfo(meetingItem, (m) =>
                        {
                            // A null result means there was no appointment, so the item is
                            // discarded. A successful add refreshes the ribbon through
                            // SetRibbonButtonEvent. A failed add shows its message, if any, and
                            // discards the item.
                            if (m == null)
                            {
                                meetingItem.Close(OlInspectorClose.olDiscard);
                                return;
                            }
                            if (m.IsMeetingInfoAdded)
                            {
                                EventManager.Instance.Send<SetRibbonButtonEvent>(new SetRibbonButtonEvent());
                            }
                            else
                            {
                                if (!string.IsNullOrWhiteSpace(m.Message)) // Error message, show it
                                {
                                    EventManager.Instance.Send<ErrorEvent>(new ErrorEvent { Message = m.Message });
                                }
                                meetingItem.Close(OlInspectorClose.olDiscard);
                            }

                        }, meetingInfo, true, inspector);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new appointment, runs it through AddMeetingInfo, and displays it non-modally
        /// only when the info was added. In every other outcome the item is discarded. The COM
        /// object is then released and callback runs whatever the result.
        /// </summary>
        public void ScheduleMeetingFromCalendar(System.Action callback, bool isWebinar = false)
        {
            var appItem = Globals.ThisAddIn.Application.CreateItem(OlItemType.olAppointmentItem) as AppointmentItem;
            if (appItem != null)
            {
                // Mileage is used here only as a round trip. The anonymous object is serialized
                // into the field and read straight back as a MeetingInfo, and Json.NET's
                // case-insensitive name matching carries isWebinar into MeetingInfo.IsWebinar. The
                // field is then emptied in the finally block below.
                appItem.Mileage = JsonConvert.SerializeObject(new { callback = false, isWebinar = isWebinar });
                appItem.MeetingStatus = OlMeetingStatus.olMeeting;

                MeetingInfo oMeetingInfo = new MeetingInfo();
                try
                {
                    // A failed parse leaves the default MeetingInfo created above, so
                    // AddMeetingInfo still receives a non-null object.
                    oMeetingInfo = JsonConvert.DeserializeObject<MeetingInfo>(appItem.Mileage);
                }
                catch { }
                finally
                {
                    appItem.Mileage = string.Empty;
                    AddMeetingInfo(appItem, (mInfo) =>
                    {
                        if (mInfo == null)
                        {
                            appItem.Close(OlInspectorClose.olDiscard);
                        }
                        else
                        {
                            if (mInfo.IsMeetingInfoAdded == true)
                            {
                                appItem.Display(false);
                            }
                            else
                            {
                                if (!string.IsNullOrWhiteSpace(mInfo.Message)) // Error message, show it
                                {
                                    EventManager.Instance.Send<ErrorEvent>(new ErrorEvent { Message = mInfo.Message });
                                }
                                appItem.Close(OlInspectorClose.olDiscard);
                            }
                        }

                        // The release happens inside the completion callback rather than after
                        // AddMeetingInfo returns, because the item is still needed until the
                        // asynchronous flow reports back.
                        if (System.Runtime.InteropServices.Marshal.IsComObject(appItem))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(appItem);
                        }
                        if (callback != null) { callback(); }

                    }, oMeetingInfo);
                }

            }
        }
        /// <summary>
        /// Returns the member addresses of an Exchange distribution list recipient. Any recipient
        /// that is not sendable or is not an Exchange DL gives an empty list.
        /// </summary>
        private List<string> GetDLMembers(Recipient r)
        {
            List<string> members = new List<string>();

            try
            {
                AddressEntry addrEntry = r.AddressEntry;
                if (r.Sendable
                        && addrEntry.AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry)
                {
                    ExchangeDistributionList exchDL = addrEntry.GetExchangeDistributionList();
                    AddressEntries entries = exchDL.GetExchangeDistributionListMembers();

                    if (entries != null)
                    {
                        foreach (AddressEntry entry in entries)
                        {
                            members.Add(entry.Address);
                        }
                    }
                }
            }
            catch
            {
                // A failure while reading members raises an ErrorEvent. The method still returns
                // whatever addresses were collected before the exception, so the list may be
                // partial.
                EventManager.Instance.Send<ErrorEvent>(new ErrorEvent { Message = "Failed to get exchange distribution list members." });
            }

            return members;
        }

        /// <summary>
        /// Gives the 1-based position of the first recipient with a non-null Address whose
        /// distribution-list expansion is non-empty, or -1 when there is none. For recipients
        /// [person, DL, DL] the result is 2, because the loop stops at the first hit.
        /// </summary>
        private int FindDL(AppointmentItem appItem)
        {
            var recipients = appItem.Recipients;

            int index = -1;
            int i = 1;
            foreach (Recipient r in recipients)
            {
                if (r.Address != null)
                {
                    var members = GetDLMembers(r);
                    if (members.Count > 0)
                    {
                        index = i;
                        break;
                    }
                }
                i++;
            }

            return index;
        }

        /// <summary>
        /// Entry point that guarantees a session before the real work. A null appointment reports
        /// null to the callback at once. With a live session it goes straight to the private
        /// overload, which takes the session explicitly.
        /// </summary>
        public void AddMeetingInfo(AppointmentItem appointmentItem, Action<MeetingInfo> onMeetingInfoAdded, MeetingInfo meetingInfo = null, bool pasteByWordEditor = false, Inspector inspector = null)
        {
            if (appointmentItem == null)
            {
                if (onMeetingInfoAdded != null)
                {
                    onMeetingInfoAdded(null);
                }
                return;
            }
            var session = UserManager.Instance.IdentitySession;
            if (session == null)
            {
                LogManager.Instance.LogInfo("AddMeetingInfo: session is null");

                // Without a session, a stored auth token is tried first. Only if that token is
                // empty, or rebuilding the session from it fails, is the login dialog shown.
                var storedToken = ProtectedStorageHelper.AuthToken;
                if (!string.IsNullOrEmpty(storedToken))
                {
                    LogManager.Instance.LogInfo("AddMeetingInfo: try saved token");

                    // saved settings, try to create session from it
                    UserManager.Instance.CreateIdentitySessionFromConfig(
                        (newSession) =>
                        {
                            LogManager.Instance.LogInfo("AddMeetingInfo: session has been created.");
                            AddMeetingInfo(appointmentItem, meetingInfo, pasteByWordEditor, inspector, newSession, onMeetingInfoAdded);
                        },
                        (error) =>
                        {
                            LogManager.Instance.LogError("AddMeetingInfo: failed to create identity session from saved config, show login view, error=", error);

                            ShowLoginViewAndAddMeetingInfo(appointmentItem, onMeetingInfoAdded, meetingInfo, pasteByWordEditor, inspector);
                        });
                    return;
                }

                LogManager.Instance.LogInfo("AddMeetingInfo: no saved token, show login view");

                ShowLoginViewAndAddMeetingInfo(appointmentItem, onMeetingInfoAdded, meetingInfo, pasteByWordEditor, inspector);
                return;
            }
            AddMeetingInfo(appointmentItem, meetingInfo, pasteByWordEditor, inspector, session, onMeetingInfoAdded);
        }

        /// <summary>
        /// Opens the modal login through the add-in's shared view model and resumes the add once
        /// the dialog closes. If the user did not end up signed in, the situation is only logged
        /// and onMeetingInfoAdded is not invoked.
        /// </summary>
        private void ShowLoginViewAndAddMeetingInfo(AppointmentItem appointmentItem, Action<MeetingInfo> onMeetingInfoAdded, MeetingInfo meetingInfo, bool pasteByWordEditor, Inspector inspector)
        {
            Globals.ThisAddIn.AppVM.SignIn(() =>
            {
                var session = UserManager.Instance.IdentitySession;
                if (session != null)
                {
                    AddMeetingInfo(appointmentItem, meetingInfo, pasteByWordEditor, inspector, session, onMeetingInfoAdded);
                    return;
                }

                LogManager.Instance.LogInfo("AddMeetingInfo: session is still null.");
            });
        }

        /// <summary>
        /// Chooses how to pick the delegator whose meeting details will be used. A missing profile
        /// reports failure with the message "Profile is null". The three routes below all end in
        /// CreateMeeting, unless the delegator dialog is cancelled or the delegator fetch fails.
        /// </summary>
        private void AddMeetingInfo(AppointmentItem appointmentItem, MeetingInfo meetingInfo, bool pasteByWordEditor, Inspector inspector, IdentitySession session, Action<MeetingInfo> onMeetingInfoAdded)
        {
            var myProfile = session.Profile;
            if (myProfile == null)
            {
                LogManager.Instance.LogInfo("AddMeetingInfo: profile is null");
                if (onMeetingInfoAdded != null)
                {
                    if (meetingInfo == null)
                    {
                        meetingInfo = new MeetingInfo();
                    }
                    meetingInfo.IsMeetingInfoAdded = false;
                    meetingInfo.Message = "Profile is null";
                    onMeetingInfoAdded(meetingInfo);
                }
                return;
            }

            LogManager.Instance.LogInfo("Start to add meeting info");

            DelegateSelectionViewModel dsVM = null;
            bool isFromApp = (meetingInfo != null && meetingInfo.IsFromApp);
            bool isWebinar = (meetingInfo != null && meetingInfo.IsWebinar);

            // A null MeetingInfo counts as a normal new meeting. Only an explicit UsingOneTimePIN
            // skips the server delegator fetch, as does a webinar on the inner branch.
            if (meetingInfo == null || meetingInfo.UsingOneTimePIN == false)
            {
                // create a new meeting
                if (!isWebinar)
                {
                    // Here the delegator list is fetched from the server, and the success callback
                    // continues the flow. The error callback reports IsMeetingInfoAdded false with
                    // the server's error text as the message.
                    dsVM = new DelegateSelectionViewModel(myProfile, () =>
                    {
                        LogManager.Instance.LogInfo("AddMeetingInfo:: deletegator count = ", dsVM.Delegators.Count());

                        // The chooser appears only when there are at least two delegators. With
                        // one or none, CreateMeeting runs directly with whatever SelectedDelegator
                        // the view model holds.
                        if (dsVM.Delegators.Count > 1)
                        {
                            // show delegator view
                            bool cancelMeeting = true;
                            LogManager.Instance.LogInfo("AddMeetingInfo::Show deletegator view");

                            System.Action showDelegatorSelectionAction = () => {
                                var ds = new Views.DelegatorSelection() { DataContext = dsVM, Topmost = true };
                                dsVM.CloseWindowCommand = new DelegateCommand(() =>
                                {
                                    ds.Close();
                                });
                                
                                dsVM.SelectDelegatorCommand = new DelegateCommandWithParam<Profile>((delegator) =>
                                {
                                    dsVM.SelectedDelegator = delegator;
                                    cancelMeeting = false;
                                    ds.Close();
                                });
                                ds.ShowDialog();
                            };

                            // The cancelMeeting check right after this call relies on
                            // DispatcherInvoke running the modal dialog to completion before it
                            // returns.
                            Globals.ThisAddIn.DispatcherInvoke(showDelegatorSelectionAction);

                            if (cancelMeeting)
                            {
                                LogManager.Instance.LogInfo("Abort scheduling meeting");
                                // Actively close the new meeting window
                                if (onMeetingInfoAdded != null)
                                {
                                    if (meetingInfo == null)
                                    {
                                        meetingInfo = new MeetingInfo();
                                    }
                                    meetingInfo.IsMeetingInfoAdded = false;
                                    onMeetingInfoAdded(meetingInfo);
                                }
                                return;
                            }
                            else
                            {
                                CreateMeeting(appointmentItem, meetingInfo, pasteByWordEditor, inspector, myProfile, dsVM, isFromApp, isWebinar, onMeetingInfoAdded);
                            }
                        }
                        else
                        {
                            CreateMeeting(appointmentItem, meetingInfo, pasteByWordEditor, inspector, myProfile, dsVM, isFromApp, isWebinar, onMeetingInfoAdded);
                        }

                    }, (err) =>
                    {
                        if (onMeetingInfoAdded != null)
                        {
                            if (meetingInfo == null)
                            {
                                meetingInfo = new MeetingInfo();
                            }
                            meetingInfo.IsMeetingInfoAdded = false;
                            meetingInfo.Message = err;
                            onMeetingInfoAdded(meetingInfo);
                        }
                    }, fetchServer: true);
                }
                else
                {
                    // For webinars and one-time-PIN meetings no server fetch or callbacks are
                    // given, and CreateMeeting follows immediately in the same call.
                    dsVM = new DelegateSelectionViewModel(myProfile, null, null, fetchServer: false);
                    CreateMeeting(appointmentItem, meetingInfo, pasteByWordEditor, inspector, myProfile, dsVM, isFromApp, isWebinar, onMeetingInfoAdded);
                }
            }
            else
            {
                dsVM = new DelegateSelectionViewModel(myProfile, null, null, fetchServer: false);
                // create a oneTimePin meeting
                CreateMeeting(appointmentItem, meetingInfo, pasteByWordEditor, inspector, myProfile, dsVM, isFromApp, isWebinar, onMeetingInfoAdded);
            }
        }

        /// <summary>
        /// Settles the PIN type and whether the invite comes from the server, then hands off to
        /// WriteMeetingContent. For a meeting not from the app, or with no MeetingInfo, the
        /// incoming object is replaced by a fresh one with dial-in enabled.
        /// </summary>
        private void CreateMeeting(AppointmentItem appointmentItem, MeetingInfo meetingInfo, bool pasteByWordEditor, Inspector inspector, Profile myProfile, DelegateSelectionViewModel dsVM, bool isFromApp, bool isWebinar, Action<MeetingInfo> onMeetingInfoAdded)
        {
            LogManager.Instance.LogInfo("CreateMeeting:: isFromApp = ", isFromApp.ToString(), " meetingInfo==null? ", (meetingInfo == null).ToString());
            Profile delegator = dsVM.SelectedDelegator;
            bool isOneTimePinMeeting = false;

            if (!isFromApp || meetingInfo == null)
            {
                meetingInfo = new MeetingInfo();
                meetingInfo.IsProvidedDialinChecked = true;
                // The PIN-type prompt appears only when the delegator has a vanity name with a
                // non-empty passcode. Otherwise the meeting uses the personal ID, because
                // isOneTimePinMeeting stays false.
                if (delegator.VanityName != null && !string.IsNullOrEmpty(delegator.VanityName.Passcode))
                {
                    // post message asking the user to select personal meeting or onetimepin meeting
                    string vanityName = delegator.VanityName == null || delegator.VanityName.Name == null ? string.Empty : string.Format(" ({0})", delegator.VanityName.Name);

                    bool isCancelled = false;

                    LogManager.Instance.LogInfo("CreateMeeting:: show pin type selection window");
                    Globals.ThisAddIn.DispatcherInvoke(() =>
                    {
                        var options = new TaskDialogOptions()
                        {
                            CustomMainIcon = System.Drawing.SystemIcons.Question,
                            Title = "Schedule Amazon Chime Meeting",
                            MainInstruction = "Select the ID to use",
                            RadioButtons = new string[] { "Personal Meeting ID" + vanityName, "One-time Meeting ID" },
                            CommonButtons = TaskDialogCommonButtons.OKCancel,
                        };

                        var result = TaskDialog.Show(options);

                        if (result.Result != TaskDialogSimpleResult.Ok)
                        {
                            // Cancelled, do nothing
                            LogManager.Instance.LogInfo("CreateMeeting:: cancelled pin type selection");
                            meetingInfo.IsMeetingInfoAdded = false;
                            isCancelled = true;
                            return;
                        }

                        // Radio index 0 is the personal ID and index 1 is the one-time ID. Any
                        // other result leaves the personal-ID choice in place.
                        if (result.RadioButtonResult == 1 && result.RadioButtonResult != null)
                        {
                            // one time pin meeting
                            isOneTimePinMeeting = true;
                        }
                    });

                    // The flag is set inside the dispatcher action, so this check also depends on
                    // DispatcherInvoke completing synchronously. A cancel reports the MeetingInfo
                    // with IsMeetingInfoAdded false.
                    if (isCancelled)
                    {
                        onMeetingInfoAdded(meetingInfo);
                        return;
                    }

                }
                else
                {
                    LogManager.Instance.LogInfo("CreateMeeting:: selected delegator has no passcode");
                }
            }

            // Write the meeting info
            bool getMeetingInfoFromServer = (!isFromApp || (isFromApp && !myProfile.Email.Equals(delegator.Email))) ? true : false;
            // getMeetingInfoFromServer is true for every non-app meeting. For an app meeting it is
            // true only when the delegator is someone else; the email comparison is
            // case-sensitive. For example, an app meeting where the user is their own delegator is
            // written from meetingInfo.InviteText without any server call.
            WriteMeetingContent(appointmentItem, meetingInfo, pasteByWordEditor, inspector, dsVM, isOneTimePinMeeting, getMeetingInfoFromServer, onMeetingInfoAdded);
        }

        /// <summary>
        /// Writes the invite into the appointment and adjusts recipients. The text comes either
        /// from the server through MeetingPinHelper or from the app's MeetingInfo. Success and
        /// failure both end in onMeetingInfoAdded, through onWriteMeetingInfo or onError
        /// respectively.
        /// </summary>
        private void WriteMeetingContent(AppointmentItem appointmentItem, MeetingInfo meetingInfo, bool pasteByWordEditor, Inspector inspector, DelegateSelectionViewModel dsVM, bool isOneTimePinMeeting, bool getMeetingInfoFromServer, Action<MeetingInfo> onMeetingInfoAdded)
        {
            if (meetingInfo == null)
            {
                meetingInfo = new MeetingInfo();
                meetingInfo.Message = "meetingInfo is null";
                return;
            }

            LogManager.Instance.LogInfo("Writing meeting, one time pin meeting = ", isOneTimePinMeeting.ToString(), ", get info from server = ", getMeetingInfoFromServer.ToString());
            appointmentItem.MeetingStatus = OlMeetingStatus.olMeeting;

            Action<string, List<string>> onWriteMeetingInfo = (inviteText, addresses) =>
            {
                string textToAdd = "---------- Amazon Chime Meeting Information ----------\r\n\r\n" + inviteText + "\r\n---------- End of Amazon Chime Meeting Information ---------";
                // The plain Body append is used only when there is neither a Word-editor request
                // nor an inspector. A request with a null inspector makes inspector.WordEditor
                // throw, and the catch then falls back to the Body append.
                if (pasteByWordEditor == false && inspector == null)
                {
                    appointmentItem.Body += textToAdd;
                }
                else
                {
                    try
                    {
                        dynamic wordEditor = inspector.WordEditor;
                        // The document end is captured before and after the insert, so startPos
                        // and endPos enclose exactly the newly inserted text.
                        var startPos = wordEditor.Content.End;
                        wordEditor.Characters.Last.InsertAfter("\n" + textToAdd);
                        var endPos = wordEditor.Content.End;

                        // For meetings not from the app, the inserted range has its formatting
                        // cleared and its highlight set to Word's "no highlight" index 0.
                        if (meetingInfo.IsFromApp == false)
                        {
                            var selection = wordEditor.Windows[1].Selection;
                            selection.Start = startPos;
                            selection.End = endPos;
                            selection.ClearFormatting();
                            selection.Range.HighlightColorIndex = 0;
                        }
                    }
                    catch
                    {
                        appointmentItem.Body += textToAdd;
                    }

                }

                LogManager.Instance.LogInfo("Wrote meeting info");

                // Expand distribution lists "the recipients of this appointment" into individual recipitents
                List<string> emailsFromDL = new List<string>();
                // The walk goes backwards because Remove(i) shifts every later recipient down by
                // one. Each DL recipient is removed, and its members that are already recipients,
                // compared case-insensitively, are dropped. The rest are gathered and added only
                // after the loop, so the loop never visits them.
                for (int i = appointmentItem.Recipients.Count; i > 0; i--)
                {
                    var listMembers = GetDLMembers(appointmentItem.Recipients[i]);
                    if (listMembers.Count > 0)
                    {
                        appointmentItem.Recipients.Remove(i);
                        foreach (Recipient r in appointmentItem.Recipients)
                        {
                            listMembers.RemoveAll(s => s.Equals(r.Address, System.StringComparison.OrdinalIgnoreCase));
                        }
                        emailsFromDL.AddRange(listMembers);
                    }
                }

                foreach (string email in emailsFromDL)
                {
                    appointmentItem.Recipients.Add(email);
                }

                LogManager.Instance.LogInfo("No. of emails from distribution list = ", emailsFromDL.Count);

                // The list is reset here, so it describes only this write. Every server-supplied
                // address is added as an optional attendee and remembered for RemoveMeetingInfo.
                optionalAddrAdded.Clear();
                foreach (string address in addresses)
                {
                    var recipient = appointmentItem.Recipients.Add(address);
                    recipient.Type = (int)OlMeetingRecipientType.olOptional;
                    optionalAddrAdded.Add(address);
                }

                LogManager.Instance.LogInfo("No. of emails from server = ", addresses.Count);

                try
                {
                    // The current user's address is read through the MAPI property accessor. The
                    // delegator is added as an optional attendee only when that address differs,
                    // ignoring case. If reading the property throws, the catch adds the delegator
                    // anyway.
                    var currentUserEmail = appointmentItem.Session.CurrentUser.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E") as string;
                    if (!string.Equals(currentUserEmail, dsVM.SelectedDelegator.Email, StringComparison.OrdinalIgnoreCase))
                    {
                        var recipient = appointmentItem.Recipients.Add(dsVM.SelectedDelegator.Email);
                        recipient.Type = (int)OlMeetingRecipientType.olOptional;
                        optionalAddrAdded.Add(dsVM.SelectedDelegator.Email);
                        LogManager.Instance.LogInfo("Added delegator email");
                    }
                }
                catch
                {
                    var recipient = appointmentItem.Recipients.Add(dsVM.SelectedDelegator.Email);
                    recipient.Type = (int)OlMeetingRecipientType.olOptional;
                    optionalAddrAdded.Add(dsVM.SelectedDelegator.Email);
                }

                // All added addresses are resolved against the address book before success is
                // reported.
                appointmentItem.Recipients.ResolveAll();

                LogManager.Instance.LogInfo("Added and resolved all the emails");
                if (onMeetingInfoAdded != null)
                {
                    meetingInfo.IsMeetingInfoAdded = true;
                    if (onMeetingInfoAdded != null)
                    {
                        onMeetingInfoAdded(meetingInfo);
                    }
                }
            };

            // Failure path shared by the server call and the missing-dial-in case. It stores the
            // error text, marks the info as not added, and notifies the caller.
            Action<string> onError = (err) =>
            {
                meetingInfo.Message = err;
                meetingInfo.IsMeetingInfoAdded = false;
                if (onMeetingInfoAdded != null)
                {
                    onMeetingInfoAdded(meetingInfo);
                }
                return;
            };

            if (getMeetingInfoFromServer)
            {
                // Get preferred dialins
                List<DialInViewModel> prefDialIns = null;
                // Preferred dial-ins come from the cached JSON when present. Otherwise they are
                // built from the profile, and the result is cached for later calls.
                var dialInJson = Globals.ThisAddIn.DialInInfoJson;
                if (!string.IsNullOrEmpty(dialInJson))
                {
                    prefDialIns = JsonConvert.DeserializeObject<List<DialInViewModel>>(dialInJson);
                    LogManager.Instance.LogInfo("Saved dialins count=", prefDialIns.Count);
                }
                else
                {
                    var profile = CalnoVel.Managers.UserManager.Instance.GetUser();
                    if (profile != null)
                    {
                        if (profile.ScheduleMeetingInfo != null && profile.ScheduleMeetingInfo.DialIns != null)
                        {
                            var dialins = profile.ScheduleMeetingInfo.DialIns;
                            // Only the profile's default toll and toll-free numbers are kept,
                            // marked as checked on the profile's own objects. For dial-ins [A, B,
                            // C] with toll default A and toll-free default C, the list becomes [A,
                            // C]. If one dial-in is both, the else-if adds it only once.
                            var tollDialIn = MeetingPinHelper.GetDefaultTollDialIn(dialins);
                            var tollFreeDialIn = MeetingPinHelper.GetDefaultTollFreeDialIn(dialins);
                            prefDialIns = new List<DialInViewModel>();
                            foreach (var d in dialins)
                            {
                                if (d == tollDialIn)
                                {
                                    d.IsDialInChecked = true;
                                    prefDialIns.Add(new DialInViewModel(d));
                                }
                                else if (d == tollFreeDialIn)
                                {
                                    d.IsDialInChecked = true;
                                    prefDialIns.Add(new DialInViewModel(d));
                                }
                            }

                            Globals.ThisAddIn.DialInInfoJson = JsonConvert.SerializeObject(prefDialIns);
                            LogManager.Instance.LogInfo("Default dialins from server count=", dialins.Count);
                        }
                    }
                }

                if (prefDialIns != null && prefDialIns.Count > 0)
                {
                    // Each dial-in is mapped to the invite format. A blank ISO code becomes "" and
                    // a blank toll model becomes "Local".
                    var list = prefDialIns.Select(d => new ConferenceInviteDialin()
                    {
                        Description = d.DialIn.DisplayString,
                        Number = d.DialIn.Number,
                        IsDialInChecked = d.IsDialInChecked,
                        ISOCode = string.IsNullOrWhiteSpace(d.DialIn.Iso) ? "" : d.DialIn.Iso,
                        OneClick = d.DialIn.OneClick,
                        TollModel = string.IsNullOrWhiteSpace(d.DialIn.TollModel) ? "Local" : d.DialIn.TollModel
                    }).ToList();

                    MeetingPinHelper.GetMeetingInformation(dsVM.SelectedDelegator.Id, IsProvidedDialinChecked, ShowVtc, list, isOneTimePinMeeting, onWriteMeetingInfo, onError);
                    return;
                }

                // Reached when no dial-ins were cached and the profile provided none either. The
                // request fails with "No preferred dialins" and no server call is made.
                if (onError != null)
                {
                    onError("No preferred dialins");
                }
            }
            else
            {
                onWriteMeetingInfo(meetingInfo.InviteText, meetingInfo.SchedulingEmailAddresses);
            }
        }

        /// <summary>
        /// Undoes WriteMeetingContent on the inspector's current appointment: it removes the added
        /// recipients and cuts the banner-delimited invite text out of the body. A null inspector,
        /// a non-appointment item, or null recipients make it return without changes.
        /// </summary>
        public void RemoveMeetingInfo(Inspector i)
        {
            AppointmentItem appItem = null;
            if (i != null)
            {
                appItem = i.CurrentItem as AppointmentItem;
            }

            if (appItem == null || appItem.Recipients == null)
            {
                return;
            }
            LogManager.Instance.LogInfo("Removing meeting info, recipients count = ", appItem.Recipients.Count);

            if (optionalAddrAdded.Count == 0)
            {
                // We do not know which addresses are added by outlook plugin, e.g., when the meeting is from other app, will remove all the addresses defined in amazon chime config
                var session = UserManager.Instance.IdentitySession;
                if (session != null)
                {
                    var profile = session.Profile;
                    if (profile != null && profile.ScheduleMeetingInfo != null && profile.ScheduleMeetingInfo.DelegateSchedulingEmail != null)
                    {
                        var domainAddress = new MailAddress(profile.ScheduleMeetingInfo.SchedulingAddress);

                        LogManager.Instance.LogWarning("No optional address saved in the current operation, only amazon chime scheduling addresses will be removed, domain = ", domainAddress.Host);

                        for (int index = appItem.Recipients.Count; index > 0; index--)
                        {
                            try
                            {
                                var mailAddr = new MailAddress(appItem.Recipients[index].Address);
                                if (string.Equals(domainAddress.Host, mailAddr.Host, StringComparison.OrdinalIgnoreCase))
                                {
                                    appItem.Recipients.Remove(index);
                                }
                            }
                            catch(System.Exception ex)
                            {
                                LogManager.Instance.LogError("Failed to remove address = ", appItem.Recipients[index].Address, ", exception = ", ex.Message);
                            }
                        }
                    }
                }
            }
            else
            {
                for (int index = appItem.Recipients.Count; index > 0; index--)
                {
                    // List.Contains compares case-sensitively, so an exact match is removed
                    // directly. When it does not match, the recipient's Exchange primary SMTP
                    // address is tried as well. Any failure during that lookup leaves the
                    // recipient in place.
                    if (optionalAddrAdded.Contains(appItem.Recipients[index].Address))
                    {
                        appItem.Recipients.Remove(index);
                    }
                    else
                    {
                        try
                        {
                            var user = appItem.Recipients[index].AddressEntry.GetExchangeUser();
                            if (user != null)
                            {
                                var addr = user.PrimarySmtpAddress;
                                if (!string.IsNullOrWhiteSpace(addr))
                                {
                                    if (optionalAddrAdded.Contains(addr))
                                    {
                                        appItem.Recipients.Remove(index);
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }

            // The remembered addresses are cleared even when none of them were found, so a second
            // call uses the host-based fallback.
            optionalAddrAdded.Clear();

            var body = appItem.Body;

            if (body != null)
            {
                var startString = "---------- Amazon Chime";
                var endString = "End of Amazon Chime Meeting Information ---------";

                try
                {
                    dynamic wordEditor = i.WordEditor;

                    // Find moves the Word selection onto a match. So after the start banner is
                    // found, the selection's Start is the banner's beginning. The end-banner
                    // search then moves the selection onto the end banner, whose End closes the
                    // range to delete.
                    var range = Find(startString, wordEditor);
                    if (range.Found)
                    {
                        var selection = wordEditor.Windows[1].Selection;
                        var startPos = selection.Start;

                        range = Find(endString, wordEditor);
                        if (range.Found)
                        {
                            var endPos = selection.End;

                            selection.Start = startPos;
                            selection.End = endPos;

                            // Clear text
                            selection.Text = "";

                            // After the deletion, the first occurrence of the document's first
                            // character is searched for, which puts the selection back at the top
                            // of the document.
                            Find(wordEditor.Characters.First.Text, wordEditor);
                        }
                    }
                }
                catch
                {
                    // This fallback removes text only when both banners are present, with the end banner searched
                    // from the start banner onward. For example, a start at index 10 and an end
                    // banner found at 200 give an endPos of 249 with the 49-character end banner,
                    // removing 239 characters from index 10.
                    var startPos = body.IndexOf(startString);
                    var endIndex = startPos < 0 ? -1 : body.IndexOf(endString, startPos);
                    if (endIndex >= 0)
                    {
                        var endPos = endIndex + endString.Length;

                        var adjBody = body.Remove(startPos, endPos - startPos);
                        appItem.Body = adjBody;
                    }
                }

                LogManager.Instance.LogInfo("Removed meeting info");
            }
        }

        /// <summary>
        /// Selects the whole document and runs a plain-text Word Find over it. The returned Find
        /// object's Found tells whether the text occurs, and on a match Word moves the selection
        /// onto the first occurrence. Every search therefore starts from the document start.
        /// </summary>
        private dynamic Find(string text, dynamic wordEditor)
        {
            int charIndex = wordEditor.Content.Start;

            var selection = wordEditor.Windows[1].Selection;
            selection.Start = charIndex;

            int lastIndex = wordEditor.Content.End;
            selection.End = lastIndex;

            var find = selection.Find;
            find.ClearFormatting();
            find.Text = text;
            find.Execute();
            return find;
        }

        /// <summary>
        /// Ends the session as Signout does and clears the stored credentials and token, then closes
        /// settingsWindow, which must be open, before showing the login dialog modally.
        /// </summary>
        private void Logout()
        {
            LogManager.Instance.LogInfo("About to sign out");

            // The stored user name, password and protected token are cleared and saved. Then the
            // password held by CredentialsManager is cleared too.
            Properties.Settings.Default.UserName = string.Empty;
            Properties.Settings.Default.Password = string.Empty;
            Properties.Settings.Default.ProtectedAuthToken = string.Empty;
            Properties.Settings.Default.Save();
            CredentialsManager.Instance.ClearPassword();
            // Started after this save, so that Signout's own save of the settings never overlaps it.
            Signout();

            settingsWindow.Close();

            ShowLoginView();
        }

        /// <summary>
        /// Shows the login dialog modally with a fresh view model. onSignInCompleted runs after the
        /// dialog closes, whether or not sign-in succeeded, so callers must check the session
        /// themselves.
        /// </summary>
        private void ShowLoginView(System.Action onSignInCompleted = null)
        {
            LogManager.Instance.LogInfo("Show login view");

            IdentityLoginView loginView = new IdentityLoginView
            {
                DataContext = new IdentityLoginViewModel(),
                Topmost = true
            };

            loginView.ShowDialog();

            if (onSignInCompleted != null)
            {
                onSignInCompleted();
            }
        }

        /// <summary>
        /// LoginError is cleared before the dialog opens, so a message from an earlier attempt is
        /// not shown again.
        /// </summary>
        public void SignIn(System.Action onSignInCompleted = null)
        {
            // clear previous error message
            this.LoginError = string.Empty;
            ShowLoginView(onSignInCompleted);
        }

        /// <summary>
        /// Clears the saved user name and dial-in info and saves the settings. Signout runs it on
        /// both the success and the failure path.
        /// </summary>
        private void CleanupAfterLogout()
        {
            Properties.Settings.Default.UserName = string.Empty;
            Properties.Settings.Default.DialInInfo = string.Empty;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Asks UserManager to end the session. On failure the error is logged and shown in a
        /// message box, and local settings are still cleaned up, so the stored user data is removed
        /// either way.
        /// </summary>
        public void Signout()
        {
            LogManager.Instance.LogInfo("About to delete session");

            UserManager.Instance.Logout(() =>
            {
                CleanupAfterLogout();
            },
               (err) =>
               {
                   LogManager.Instance.LogError("Failed to delete session, err=", err);
                   MessageBox.Show(err);
                   CleanupAfterLogout();
               });
        }

        private void SaveAll()
        {

        }

        /// <summary>
        /// Reads and writes the add-in's global user name and raises change notification for
        /// bindings. Password and the two proxy properties below follow the same pattern.
        /// </summary>
        public string UserName
        {
            get { return Globals.ThisAddIn.Username; }
            set
            {
                Globals.ThisAddIn.Username = value;
                this.RaisePropertyChanged(() => UserName);
            }
        }

        public string Password
        {
            get { return Globals.ThisAddIn.Password; }
            set
            {
                Globals.ThisAddIn.Password = value;
                this.RaisePropertyChanged(() => Password);
            }
        }

        
        public string ProxyUserName
        {
            get { return Globals.ThisAddIn.ProxyUserName; }
            set
            {
                Globals.ThisAddIn.ProxyUserName = value;
                this.RaisePropertyChanged(() => ProxyUserName);
            }
        }

        public string ProxyPassword
        {
            get { return Globals.ThisAddIn.ProxyPassword; }
            set
            {
                Globals.ThisAddIn.ProxyPassword = value;
                this.RaisePropertyChanged(() => ProxyPassword);
            }
        }

        private string loginError;
        public string LoginError
        {
            get { return loginError; }
            set
            {
                loginError = value;
                this.RaisePropertyChanged(() => LoginError);
            }
        }

        public string Version
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Loads logo.png from the folder holding the add-in assembly, found through its CodeBase
        /// URI. Each read creates a new BitmapImage.
        /// </summary>
        public ImageSource ImgSource
        {
            get
            {
                var uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
                var path = Path.GetDirectoryName(uri.LocalPath.ToString());
                return new BitmapImage(new Uri(path + @"\logo.png"));
            }
        }

    }
}
