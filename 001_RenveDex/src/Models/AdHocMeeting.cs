/*
 * Creates an ad hoc meeting on the server and reacts to the outcome through events and dialogs.
 * StartAdHocMeeting turns the call button off, builds an AdHocMeeting from the given profiles and
 * phone numbers, and posts it to the CCP "/ad_hoc_meetings" resource through the generic
 * EvmevoRepository. On success it sends an OutgoingCallEvent carrying the meeting returned by the
 * repository. On failure it turns the button back on and passes the error to
 * HandleAdHocMeetingError, which checks the error kinds in a fixed order and shows exactly one
 * response.
 */
using System;
using System.Collections.Generic;
using RenveDex.ViewModels;
using Newtonsoft.Json;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;
using RenveDex.Managers;
using EventManager = RenveDex.Managers.EventManager;
using RenveDex.Events;
using RenveDex.Helpers;
using System.Windows;
using RenveDex.Models.Repositories;

namespace RenveDex.Models
{
    [ResourceInfo("/ad_hoc_meetings", ServiceEndpoint = Endpoint.CCP)]
    public class AdHocMeeting : Meeting
    {
        /// <summary>
        /// Returns true in every case; no field or argument is read.
        /// </summary>
        public bool IsEvmevoEnabled()
        {
            return true;
        }

        /// <summary>
        /// StartAdHocMeeting always sets this to true.
        /// </summary>
        [SerializeTo("create_bridge_passcode")]
        public bool CreateBridgePasscode { get; set; }

        /// <summary>
        /// StartAdHocMeeting copies its IsOneOnOne argument here.
        /// </summary>
        [SerializeTo("p2p")]
        public bool P2p { get; set; }

        /// <summary>
        /// Posts this instance through the shared repository. argOk receives the AdHocMeeting
        /// produced from the response, and argErr receives the repository error.
        /// </summary>
        public virtual void Create(Action<AdHocMeeting> argOk, Action<IEvmevoRepositoryError> argErr)
        {
            EvmevoRepository<AdHocMeeting>.Instance.Create(this, argOk, argErr, true);
        }

        public static void StartAdHocMeeting(List<Profile> profiles, bool IsOneOnOne, List<string> phoneNumbers = null)
        {
            // The button is disabled before the request starts. This method turns it back on only
            // in the error callback, so after a success it stays disabled as far as this code
            // goes.
            EventManager.Instance.Send(new RefreshCallButtonStatusEvent { IsEnabled = false });
            // phoneNumbers defaults to null and is passed on unchanged when the caller omits it.
            var meeting = new AdHocMeeting
            {
                P2p = IsOneOnOne,
                CreateBridgePasscode = true,
                Attendees = profiles,
                PhoneNmbers = phoneNumbers
            };
            meeting.Create(
                adhocMeeting =>
                {
                    LogManager.Instance.LogInfo("Created adhoc meeting successfully.");
                    EventManager.Instance.Send(new OutgoingCallEvent { Meeting = adhocMeeting });
                },
                error =>
                {
                    LogManager.Instance.LogError("Error creating adhoc meeting..." + error.Message);
                    // The button is re-enabled before the error dialog is chosen, so it is usable
                    // again whatever dialog follows.
                    EventManager.Instance.Send(new RefreshCallButtonStatusEvent { IsEnabled = true });
                    HandleAdHocMeetingError(error);
                });
        }

        /// <summary>
        /// Checks run in order: paywall disabled, then role permission, then a parsed JSON error,
        /// which is split into bad-request-generic, forbidden-blocked-contact, or other. Every
        /// branch returns after one dialog. An error with no parsable JSON body ends in the general
        /// error dialog.
        /// </summary>
        public static void HandleAdHocMeetingError(IEvmevoRepositoryError err)
        {
            if (err.IsPaywallDisabledError(false))
            {
                PaywallSettingHelper.ShowPaywallSettingDisabledDialog(Properties.Resources.AbstractConversationViewModel_StartAdHocMeeting_Evmevo_Pro_is_required_to_use_this_feature__Contact_sales_to_upgrade_or_start_a_free_trial_);
                return;
            }
            if (err.IsRolePermissionDisabled())
            {
                RolePermissionHelper.ShowRolePermissionDisabledDialog(Properties.Resources.AbstractConversationViewModel_StartAdHocMeeting_Your_administrator_has_disabled_starting_a_meeting_, null);
                return;
            }
            string errorCode;
            ChimeRespJsonError jsonError;
            if (err.TryGetChimeResponseJsonError(out jsonError, out errorCode))
            {
                if (err.IsBadRequestAndGenericErrorCode(jsonError, out errorCode))
                {
                    // Shows a single OK button whose result callback does nothing, so closing the
                    // dialog triggers no further action.
                    DialogHelper.Instance.ShowDialogEx(null,
                        Properties.Resources.Bad_request,
                        Properties.Resources.Meeting_unable_to_use_the_same_open_pin,
                        string.Empty,
                        new string[] { Properties.Resources.Meeting_ok },
                        DialogHelper.ErrorIcon,
                        result => { },
                        null,
                        0,
                        double.NaN,
                        false);
                    return;
                }
                if (err.IsForbiddenAndBlockedContactCode(jsonError, out errorCode))
                {
                    MeetingHelper.ShowUserBlockedError();
                    return;
                }
                // A JSON error that matches neither special case is logged with its code and shown
                // as the general error.
                LogManager.Instance.LogError("Error on start adhoc meeting, ", errorCode);
                err.ShowGeneralError();
                return;
            }
            // This is reached only when TryGetChimeResponseJsonError returns false.
            LogManager.Instance.LogError("Error on start adhoc meeting, ", errorCode);
            err.ShowGeneralError();
        }
    }
}
