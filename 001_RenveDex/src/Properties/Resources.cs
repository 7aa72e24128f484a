#pragma warning disable 1591

namespace RenveDex.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resources {
        
        /// <summary>
        ///   Looks up a localized string similar to Enabled.
        /// </summary>
        public static string PersonalizedLinkDisclaimerConfirm {
            get {
                // Each getter looks up the key on every call, so the text follows the culture in
                // effect at that moment. If resourceCulture is null, ResourceManager uses the
                // thread's current UI culture and falls back to the neutral resources. The key
                // literal must match the resource name exactly, because GetString returns null for
                // an unknown key rather than throwing.
                return ResourceManager.GetString("PersonalizedLinkDisclaimerConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If you enable personalized links, you are choosing to allow Evmevo to collect certain information about you. This information will enable us to personalize Evmevo-hosted sessions, reminder emails, support and renewals with reference to prior purchases or attendance at online sessions. By enabling personalized links, you consent to the transfer of your data to and use by the US. By not enabling personalized links, you may still access and use all Evmevo services but information may not be suitable to your experience on Bi [rest of string was truncated]&quot;;.
        /// </summary>
        public static string PersonalizedLinkDisclaimerText {
            get {
                return ResourceManager.GetString("PersonalizedLinkDisclaimerText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Personalized Link Disclaimer.
        /// </summary>
        public static string PersonalizedLinkDisclaimerTitle {
            get {
                return ResourceManager.GetString("PersonalizedLinkDisclaimerTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Personal Meeting ID.
        /// </summary>
        public static string PersonalMeetingID {
            get {
                return ResourceManager.GetString("PersonalMeetingID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Personal Meeting ID:.
        /// </summary>
        public static string PersonalMeetingIDColon {
            get {
                // The trailing colon is part of the text, so labels built from this key must not
                // add their own.
                return ResourceManager.GetString("PersonalMeetingIDColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pin:.
        /// </summary>
        public static string PinColon {
            get {
                return ResourceManager.GetString("PinColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PingOne.
        /// </summary>
        public static string PingOne {
            get {
                // The text is returned as stored, with no formatting.
                return ResourceManager.GetString("PingOne", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Play sound when someone is calling you.
        /// </summary>
        public static string PlayCallRingtone {
            get {
                return ResourceManager.GetString("PlayCallRingtone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please change these at your own risk, then save and restart Evmevo..
        /// </summary>
        public static string PleaseChangeTheseAtYourOwnRiskSaveAndRestartApp {
            get {
                return ResourceManager.GetString("PleaseChangeTheseAtYourOwnRiskSaveAndRestartApp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Poor Connection, Video will resume when connection improves.
        /// </summary>
        public static string PoorConnectionRNVideoWillResumeWhenConnectionImproves {
            get {
                // The key name keeps "RN", but the lookup depends only on the exact key string, so
                // renaming the property alone does not change what is returned.
                return ResourceManager.GetString("PoorConnectionRNVideoWillResumeWhenConnectionImproves", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pop Out Video.
        /// </summary>
        public static string PopOutVideo {
            get {
                return ResourceManager.GetString("PopOutVideo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Preferred Dial-in:.
        /// </summary>
        public static string PreferredDialInColon {
            get {
                return ResourceManager.GetString("PreferredDialInColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Premium dial-ins are only available when enabled by the meeting host in the meeting.
        /// </summary>
        public static string PremiumDialInsAreOnlyAvailableWhenEnabledByTheMeeting {
            get {
                return ResourceManager.GetString("PremiumDialInsAreOnlyAvailableWhenEnabledByTheMeeting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Provide all dial-in numbers.
        /// </summary>
        public static string ProvideDialInNumbers {
            get {
                return ResourceManager.GetString("ProvideDialInNumbers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The proxy server requires a username and password..
        /// </summary>
        public static string ProxyAuthMessage {
            get {
                return ResourceManager.GetString("ProxyAuthMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Icon similar to (Icon).
        /// </summary>
        public static System.Drawing.Icon QuitEvmevoAlertIcon {
            get {
                // GetObject returns null when the key is missing, and casting null gives a null
                // Icon, so callers must null-check before drawing it. If the stored object is not
                // an Icon, the cast throws InvalidCastException here, not at the caller.
                object obj = ResourceManager.GetObject("QuitEvmevoAlertIcon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Administrator only.
        /// </summary>
        public static string RadioButtonAdministratorOnly {
            get {
                // The underscore marks the access-key letter when the text is shown in a WPF
                // content control such as a RadioButton. Translations should keep exactly one
                // underscore, or the shortcut is lost.
                return ResourceManager.GetString("RadioButtonAdministratorOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _All members.
        /// </summary>
        public static string RadioButtonAllMembers {
            get {
                // The underscore marks this option's access key, which should differ from the
                // other radio buttons shown in the same group.
                return ResourceManager.GetString("RadioButtonAllMembers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Meeting ID.
        /// </summary>
        public static string RadioButtonMeetingWithTheID {
            get {
                return ResourceManager.GetString("RadioButtonMeetingWithTheID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On_e time Meeting ID.
        /// </summary>
        public static string RadiobuttonOneTimeMeetingID {
            get {
                // The underscore sits inside the word, before "e", so the access key is that
                // letter rather than the first one.
                return ResourceManager.GetString("RadiobuttonOneTimeMeetingID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Available.
        /// </summary>
        public static string RandomHelper_aa_Available {
            get {
                // These three presence labels share one key prefix. Only the key strings link them
                // to their callers.
                return ResourceManager.GetString("RandomHelper_aa_Available", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Away.
        /// </summary>
        public static string RandomHelper_aa_Away {
            get {
                return ResourceManager.GetString("RandomHelper_aa_Away", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Busy.
        /// </summary>
        public static string RandomHelper_aa_Busy {
            get {
                return ResourceManager.GetString("RandomHelper_aa_Busy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Audio server unreachable..
        /// </summary>
        public static string ReachabilityErrAudioCause {
            get {
                return ResourceManager.GetString("ReachabilityErrAudioCause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You will not be able to authenticate for screen sharing or sound test..
        /// </summary>
        public static string ReachabilityErrAudioEffect {
            get {
                return ResourceManager.GetString("ReachabilityErrAudioEffect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bithub server unreachable..
        /// </summary>
        public static string ReachabilityErrBithubCause {
            get {
                return ResourceManager.GetString("ReachabilityErrBithubCause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You may be unable to send screen content..
        /// </summary>
        public static string ReachabilityErrBithubEffect {
            get {
                return ResourceManager.GetString("ReachabilityErrBithubEffect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This computer appears to be disconnected from the network. Please reconnect to use Evmevo..
        /// </summary>
        public static string ReachabilityErrConnectivityMsg {
            get {
                return ResourceManager.GetString("ReachabilityErrConnectivityMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection Lost.
        /// </summary>
        public static string ReachabilityErrConnectivityTitle {
            get {
                return ResourceManager.GetString("ReachabilityErrConnectivityTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If the problem persists, please contact Evmevo Support..
        /// </summary>
        public static string ReachabilityErrContactSupport {
            get {
                return ResourceManager.GetString("ReachabilityErrContactSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connectivity details.
        /// </summary>
        public static string ReachabilityErrDetailTitle {
            get {
                return ResourceManager.GetString("ReachabilityErrDetailTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The server is not contactable..
        /// </summary>
        public static string ReachabilityErrHostNotReachableMsg {
            get {
                return ResourceManager.GetString("ReachabilityErrHostNotReachableMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Evmevo Messaging server unreachable..
        /// </summary>
        public static string ReachabilityErrJuggCause {
            get {
                return ResourceManager.GetString("ReachabilityErrJuggCause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You will not be able to send or receive messages..
        /// </summary>
        public static string ReachabilityErrJuggEffect {
            get {
                return ResourceManager.GetString("ReachabilityErrJuggEffect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Multiple Service Unreachable.
        /// </summary>
        public static string ReachabilityErrMultServiceTitle {
            get {
                return ResourceManager.GetString("ReachabilityErrMultServiceTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The network is unreachable..
        /// </summary>
        public static string ReachabilityErrNetworkUnreachableMsg {
            get {
                return ResourceManager.GetString("ReachabilityErrNetworkUnreachableMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This computer appears to be disconnected from any network. Please check your connections..
        /// </summary>
        public static string ReachabilityErrNoNetworkMsg {
            get {
                return ResourceManager.GetString("ReachabilityErrNoNetworkMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Poor connection..
        /// </summary>
        public static string ReachabilityErrRelayEffect {
            get {
                return ResourceManager.GetString("ReachabilityErrRelayEffect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please contact Evmevo support if this message appears after your refresh..
        /// </summary>
        public static string ReachabilityErrServiceHelpMsg {
            get {
                return ResourceManager.GetString("ReachabilityErrServiceHelpMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Service Unreachable.
        /// </summary>
        public static string ReachabilityErrSingleServiceTitle {
            get {
                return ResourceManager.GetString("ReachabilityErrSingleServiceTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timed out while waiting for a response from the server. The server could be busy at this time..
        /// </summary>
        public static string ReachabilityErrTimedOutMsg {
            get {
                return ResourceManager.GetString("ReachabilityErrTimedOutMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connectivity NOK. Evmevo features may not function as expected..
        /// </summary>
        public static string ReachabilityResConnectivityNok {
            get {
                // Shown when the overall connectivity check fails. The per-service results use
                // ReachabilityResNok and ReachabilityResOk.
                return ResourceManager.GetString("ReachabilityResConnectivityNok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connectivity Ok..
        /// </summary>
        public static string ReachabilityResConnectivityOk {
            get {
                return ResourceManager.GetString("ReachabilityResConnectivityOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0}: {1}.
        /// </summary>
        public static string ReachabilityResNok {
            get {
                // A format string with two placeholders, so callers must pass two arguments to
                // string.Format. With fewer, string.Format throws FormatException. For example,
                // "Audio" and "timed out" give "Audio: timed out".
                return ResourceManager.GetString("ReachabilityResNok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} Ok.
        /// </summary>
        public static string ReachabilityResOk {
            get {
                // A format string with one placeholder. For example, "Audio" gives "Audio Ok".
                return ResourceManager.GetString("ReachabilityResOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connecting to Application Host {0}.
        /// </summary>
        public static string RelayResult_DisplayService_Connecting_to_application_host__0_ {
            get {
                // Expects one format argument. The key keeps its generated "__0_" suffix.
                return ResourceManager.GetString("RelayResult_DisplayService_Connecting_to_application_host__0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove from Favorites.
        /// </summary>
        public static string RemoveFromFavorites {
            get {
                return ResourceManager.GetString("RemoveFromFavorites", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restarting Evmevo.
        /// </summary>
        public static string RestartingEvmevo {
            get {
                return ResourceManager.GetString("RestartingEvmevo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feature Disabled.
        /// </summary>
        public static string RolePermissionHelper_ShowRolePermissionDisabledDialog_Feature_Disabled {
            get {
                return ResourceManager.GetString("RolePermissionHelper_ShowRolePermissionDisabledDialog_Feature_Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string RolePermissionHelper_ShowRolePermissionDisabledDialog_OK {
            get {
                return ResourceManager.GetString("RolePermissionHelper_ShowRolePermissionDisabledDialog_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  ({0} of {1})..
        /// </summary>
        public static string RoomMessageTextInputBehavior_OnChatInputChanged_all_ {
            get {
                // The stored text begins with a space so it can be appended directly after the
                // typed input. It takes two arguments: {0} is the part and {1} the whole. For
                // example, 3 and 10 give " (3 of 10).".
                return ResourceManager.GetString("RoomMessageTextInputBehavior_OnChatInputChanged_all_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  ({0} of {1} chat members)..
        /// </summary>
        public static string RoomMessageTextInputBehavior_OnChatInputChanged_present_ {
            get {
                // The same two-argument shape as the "all" variant, with "chat members" added. For
                // example, 4 and 12 give " (4 of 12 chat members).".
                return ResourceManager.GetString("RoomMessageTextInputBehavior_OnChatInputChanged_present_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  ({0} of {1})..
        /// </summary>
        public static string RoomMessageTextInputBehavior_OnChatInputKeyUp__all_ {
            get {
                // This duplicates the OnChatInputChanged text under a separate key, so both must
                // be translated alike to stay consistent.
                return ResourceManager.GetString("RoomMessageTextInputBehavior_OnChatInputKeyUp__all_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  ({0} of {1} chat members)..
        /// </summary>
        public static string RoomMessageTextInputBehavior_OnChatInputKeyUp__present_ {
            get {
                return ResourceManager.GetString("RoomMessageTextInputBehavior_OnChatInputKeyUp__present_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Some users could not be added to this room because they have messaging disabled..
        /// </summary>
        public static string RoomViewModel_AddMembersToRoom_Some_users_could_not_be_added_to_this_room_because_they_have_messaging_disabled_ {
            get {
                // The key is split across two literals that join at compile time into a single
                // key. Any edit must keep the joined key identical to the resource name.
                return ResourceManager.GetString("RoomViewModel_AddMembersToRoom_Some_users_could_not_be_added_to_this_room_because_they_have_me" +
                        "ssaging_disabled_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to @all.
        /// </summary>
        public static string RoomViewModel_All_Disabled {
            get {
                // Despite the key name, the text is the "@all" token itself, not a message.
                return ResourceManager.GetString("RoomViewModel_All_Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to permanently delete the chat room &apos;{0}&apos;?.
        /// </summary>
        public static string RoomViewModel_DeleteRoomCommand_Are_you_sure_you_want_to_permanently_delete_the_chat_room___0___ {
            get {
                // The room name fills {0} inside quotes. The key is split into two literals that
                // must join exactly.
                return ResourceManager.GetString("RoomViewModel_DeleteRoomCommand_Are_you_sure_you_want_to_permanently_delete_the_chat_room___0" +
                        "___", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete.
        /// </summary>
        public static string RoomViewModel_DeleteRoomCommand_Delete {
            get {
                return ResourceManager.GetString("RoomViewModel_DeleteRoomCommand_Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete Chat Room &apos;{0}&apos;.
        /// </summary>
        public static string RoomViewModel_DeleteRoomCommand_Delete_Chat_Room____0_ {
            get {
                return ResourceManager.GetString("RoomViewModel_DeleteRoomCommand_Delete_Chat_Room____0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To send an attachment less than {0}MB {1} drag the file to the message window. Or, click Add a File {2} at the bottom of the message window..
        /// </summary>
        public static string RoomViewModel_DoSend___Attachment_ {
            get {
                // Takes three arguments. {0} is a size in megabytes, and {1} and {2} are inserted
                // mid-sentence, so all three must be supplied or string.Format throws.
                return ResourceManager.GetString("RoomViewModel_DoSend___Attachment_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to @all cannot be used in chat rooms containing more than {0} members..
        /// </summary>
        public static string RoomViewModel_DoSend__All_cannot_be_used_in_chat_rooms_containing_more_than__0__members_ {
            get {
                // {0} is the member limit. For example, 50 gives "@all cannot be used in chat
                // rooms containing more than 50 members.".
                return ResourceManager.GetString("RoomViewModel_DoSend__All_cannot_be_used_in_chat_rooms_containing_more_than__0__members_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to @All Limitation.
        /// </summary>
        public static string RoomViewModel_DoSend__All_Limitation {
            get {
                return ResourceManager.GetString("RoomViewModel_DoSend__All_Limitation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to @here cannot be used in chat rooms containing more than {0} members..
        /// </summary>
        public static string RoomViewModel_DoSend__Present_cannot_be_used_in_chat_rooms_containing_more_than__0__members_ {
            get {
                // The key says "Present" but the text names "@here". Callers find it by the key,
                // so the key must not be changed to match the text.
                return ResourceManager.GetString("RoomViewModel_DoSend__Present_cannot_be_used_in_chat_rooms_containing_more_than__0__members_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to @Present Limitation.
        /// </summary>
        public static string RoomViewModel_DoSend__Present_Limitation {
            get {
                return ResourceManager.GetString("RoomViewModel_DoSend__Present_Limitation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message could not be sent..
        /// </summary>
        public static string RoomViewModel_DoSend_Message_could_not_be_sent {
            get {
                return ResourceManager.GetString("RoomViewModel_DoSend_Message_could_not_be_sent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string RoomViewModel_DoSend_OK {
            get {
                return ResourceManager.GetString("RoomViewModel_DoSend_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retry Send.
        /// </summary>
        public static string RoomViewModel_DoSend_Retry_Send {
            get {
                return ResourceManager.GetString("RoomViewModel_DoSend_Retry_Send", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to Send Message.
        /// </summary>
        public static string RoomViewModel_DoSend_Unable_to_Send_Message {
            get {
                return ResourceManager.GetString("RoomViewModel_DoSend_Unable_to_Send_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your message cannot be sent. Messaging has been disabled for one or more of the selected recipients..
        /// </summary>
        public static string RoomViewModel_DoSend_Your_message_cannot_be_sent__Messaging_has_been_disabled_for_one_or_more_of_the_selected_recipients_ {
            get {
                // The key is split across two literals that must join into the exact resource
                // name.
                return ResourceManager.GetString("RoomViewModel_DoSend_Your_message_cannot_be_sent__Messaging_has_been_disabled_for_one_or_more" +
                        "_of_the_selected_recipients_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        public static string RoomViewModel_ErrorHandled_Error {
            get {
                return ResourceManager.GetString("RoomViewModel_ErrorHandled_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This room has been closed..
        /// </summary>
        public static string RoomViewModel_ErrorHandled_This_room_has_been_closed_ {
            get {
                return ResourceManager.GetString("RoomViewModel_ErrorHandled_This_room_has_been_closed_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You have been removed from this room..
        /// </summary>
        public static string RoomViewModel_ErrorHandled_You_have_been_removed_from_this_room_ {
            get {
                return ResourceManager.GetString("RoomViewModel_ErrorHandled_You_have_been_removed_from_this_room_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to permanently leave the chat room &apos;{0}&apos;?.
        /// </summary>
        public static string RoomViewModel_OnLeaveRoom_Are_you_sure_you_want_to_permanently_leave_the_chat_room___0____ {
            get {
                // The second literal is empty, so the key is just the first literal. {0} takes the
                // room name.
                return ResourceManager.GetString("RoomViewModel_OnLeaveRoom_Are_you_sure_you_want_to_permanently_leave_the_chat_room___0____" +
                        "", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to By leaving this chat room, you will no longer have access to it..
        /// </summary>
        public static string RoomViewModel_OnLeaveRoom_By_leaving_this_chat_room__you_will_no_longer_have_access_to_it_ {
            get {
                return ResourceManager.GetString("RoomViewModel_OnLeaveRoom_By_leaving_this_chat_room__you_will_no_longer_have_access_to_it_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot Leave Room.
        /// </summary>
        public static string RoomViewModel_OnLeaveRoom_Cannot_Leave_Room {
            get {
                return ResourceManager.GetString("RoomViewModel_OnLeaveRoom_Cannot_Leave_Room", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Leave.
        /// </summary>
        public static string RoomViewModel_OnLeaveRoom_Leave {
            get {
                return ResourceManager.GetString("RoomViewModel_OnLeaveRoom_Leave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Leave Chat Room &apos;{0}&apos;.
        /// </summary>
        public static string RoomViewModel_OnLeaveRoom_Leave_Chat_Room____0_ {
            get {
                return ResourceManager.GetString("RoomViewModel_OnLeaveRoom_Leave_Chat_Room____0_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rooms must have at least one administrator..
        /// </summary>
        public static string RoomViewModel_OnLeaveRoom_Rooms_must_have_at_least_one_administrator_ {
            get {
                return ResourceManager.GetString("RoomViewModel_OnLeaveRoom_Rooms_must_have_at_least_one_administrator_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This room includes everyone in the &apos;{0}&apos; domain. You cannot leave the room..
        /// </summary>
        public static string RoomViewModel_OnLeaveRoom_This_room_includes_everyone_in_the__0__domain__You_cannot_leave_the_room_ {
            get {
                // {0} takes a domain name. The key is split across two literals that join at
                // compile time.
                return ResourceManager.GetString("RoomViewModel_OnLeaveRoom_This_room_includes_everyone_in_the__0__domain__You_cannot_leave_th" +
                        "e_room_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to after.
        /// </summary>
        public static string RoomViewModel_OnLoadRoomMessageHistory_after {
            get {
                // These single words ("after", "before", "page") are separate keys, so
                // translations may not combine well when joined into one sentence.
                return ResourceManager.GetString("RoomViewModel_OnLoadRoomMessageHistory_after", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to before.
        /// </summary>
        public static string RoomViewModel_OnLoadRoomMessageHistory_before {
            get {
                return ResourceManager.GetString("RoomViewModel_OnLoadRoomMessageHistory_before", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string RoomViewModel_OnLoadRoomMessageHistory_Cancel {
            get {
                return ResourceManager.GetString("RoomViewModel_OnLoadRoomMessageHistory_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Communication with the Evmevo server took too long..
        /// </summary>
        public static string RoomViewModel_OnLoadRoomMessageHistory_Communication_with_the_Evmevo_server_took_too_long_ {
            get {
                return ResourceManager.GetString("RoomViewModel_OnLoadRoomMessageHistory_Communication_with_the_Evmevo_server_took_too_long_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to page.
        /// </summary>
        public static string RoomViewModel_OnLoadRoomMessageHistory_page {
            get {
                return ResourceManager.GetString("RoomViewModel_OnLoadRoomMessageHistory_page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retry.
        /// </summary>
        public static string RoomViewModel_OnLoadRoomMessageHistory_Retry {
            get {
                return ResourceManager.GetString("RoomViewModel_OnLoadRoomMessageHistory_Retry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to Retrieve Messages.
        /// </summary>
        public static string RoomViewModel_OnLoadRoomMessageHistory_Unable_to_Retrieve_Messages {
            get {
                return ResourceManager.GetString("RoomViewModel_OnLoadRoomMessageHistory_Unable_to_Retrieve_Messages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your administrator has disabled sending messages that include attachments..
        /// </summary>
        public static string RoomViewModel_OnSend_You_administrator_has_disabled_sending_messages_that_include_attachments_ {
            get {
                // The key reads "You_administrator" while the text says "Your". The lookup uses
                // the key as written, so it must stay as it is.
                return ResourceManager.GetString("RoomViewModel_OnSend_You_administrator_has_disabled_sending_messages_that_include_attachments" +
                        "_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your administrator has disabled sending and receiving messages..
        /// </summary>
        public static string RoomViewModel_OnSend_Your_administrator_has_disabled_sending_and_receiving_messages_ {
            get {
                return ResourceManager.GetString("RoomViewModel_OnSend_Your_administrator_has_disabled_sending_and_receiving_messages_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to @here.
        /// </summary>
        public static string RoomViewModel_Present_Disabled {
            get {
                // The text is the "@here" token, under a key named "Present".
                return ResourceManager.GetString("RoomViewModel_Present_Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Call.
        /// </summary>
        public static string RoomViewModel_StartGroupCall_Call {
            get {
                return ResourceManager.GetString("RoomViewModel_StartGroupCall_Call", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group Call.
        /// </summary>
        public static string RoomViewModel_StartGroupCall_Group_Call {
            get {
                return ResourceManager.GetString("RoomViewModel_StartGroupCall_Group_Call", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Whom do you want to call?.
        /// </summary>
        public static string RoomViewModel_StartGroupCall_Whom_do_you_want_to_call_ {
            get {
                return ResourceManager.GetString("RoomViewModel_StartGroupCall_Whom_do_you_want_to_call_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your administrator has disabled starting a meeting..
        /// </summary>
        public static string RoomViewModel_StartGroupCall_Your_administrator_has_disabled_starting_a_meeting_ {
            get {
                return ResourceManager.GetString("RoomViewModel_StartGroupCall_Your_administrator_has_disabled_starting_a_meeting_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chat Room Deleted.
        /// </summary>
        public static string RoomViewModel_Subscribe_Chat_Room_Deleted {
            get {
                return ResourceManager.GetString("RoomViewModel_Subscribe_Chat_Room_Deleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Information.
        /// </summary>
        public static string RoomViewModel_Subscribe_Information {
            get {
                return ResourceManager.GetString("RoomViewModel_Subscribe_Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The chat room &apos;{0}&apos; has been deleted..
        /// </summary>
        public static string RoomViewModel_Subscribe_The_chat_room___0___has_been_deleted_ {
            get {
                return ResourceManager.GetString("RoomViewModel_Subscribe_The_chat_room___0___has_been_deleted_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} {1} with others.
        /// </summary>
        public static string RoomWithOthers {
            get {
                // Takes two arguments, {0} and {1}, which come before the words "with others".
                return ResourceManager.GetString("RoomWithOthers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Muted.
        /// </summary>
        public static string RosterViewModel_ApplicationDeactivated_Muted {
            get {
                return ResourceManager.GetString("RosterViewModel_ApplicationDeactivated_Muted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;{0}&apos; is sharing their screen..
        /// </summary>
        public static string RosterViewModel_AssignCall____Sharing_Screen {
            get {
                // {0} takes a participant's name, placed inside quotes.
                return ResourceManager.GetString("RosterViewModel_AssignCall____Sharing_Screen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;{0}&apos; is running {1} minutes late..
        /// </summary>
        public static string RosterViewModel_AssignCall__0____Running_Late__1_ {
            get {
                // Takes two arguments. {0} is a name and {1} a number of minutes. For example,
                // "Sam" and 5 give "'Sam' is running 5 minutes late.".
                return ResourceManager.GetString("RosterViewModel_AssignCall__0____Running_Late__1_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;{0}&apos; has started their video..
        /// </summary>
        public static string RosterViewModel_AssignCall__has_started_a_video_connection_ {
            get {
                return ResourceManager.GetString("RosterViewModel_AssignCall__has_started_a_video_connection_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Added.
        /// </summary>
        public static string RosterViewModel_AssignCall_Added {
            get {
                return ResourceManager.GetString("RosterViewModel_AssignCall_Added", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Declined.
        /// </summary>
        public static string RosterViewModel_AssignCall_Declined {
            get {
                return ResourceManager.GetString("RosterViewModel_AssignCall_Declined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dropped.
        /// </summary>
        public static string RosterViewModel_AssignCall_Dropped {
            get {
                return ResourceManager.GetString("RosterViewModel_AssignCall_Dropped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Joined.
        /// </summary>
        public static string RosterViewModel_AssignCall_Joined {
            get {
                return ResourceManager.GetString("RosterViewModel_AssignCall_Joined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Left.
        /// </summary>
        public static string RosterViewModel_AssignCall_Left {
            get {
                return ResourceManager.GetString("RosterViewModel_AssignCall_Left", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Audio Device Selection.
        /// </summary>
        public static string RosterViewModel_AudioDevicesInitialize_Audio_Device_Selection {
            get {
                return ResourceManager.GetString("RosterViewModel_AudioDevicesInitialize_Audio_Device_Selection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string RosterViewModel_AudioDevicesInitialize_Cancel {
            get {
                return ResourceManager.GetString("RosterViewModel_AudioDevicesInitialize_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Device.
        /// </summary>
        public static string RosterViewModel_AudioDevicesInitialize_Use_Device {
            get {
                return ResourceManager.GetString("RosterViewModel_AudioDevicesInitialize_Use_Device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You have a &apos;{0}&apos; attached to your computer. Would you like to use it for Evmevo calls?.
        /// </summary>
        public static string RosterViewModel_AudioDevicesInitialize_You_have_a___0___attached_to_your_computer__Would_you_like_to_use_it_for_Evmevo_calls_ {
            get {
                // {0} takes a device name. The key is split across two literals that join into
                // one.
                return ResourceManager.GetString("RosterViewModel_AudioDevicesInitialize_You_have_a___0___attached_to_your_computer__Would_you" +
                        "_like_to_use_it_for_Evmevo_calls_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Muting Disabled.
        /// </summary>
        public static string RosterViewModel_CanExecuteRemoteMute_Muting_Disabled {
            get {
                return ResourceManager.GetString("RosterViewModel_CanExecuteRemoteMute_Muting_Disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Muting others has been disabled by the host..
        /// </summary>
        public static string RosterViewModel_CanExecuteRemoteMute_Muting_others_has_been_disabled_by_the_host_ {
            get {
                return ResourceManager.GetString("RosterViewModel_CanExecuteRemoteMute_Muting_others_has_been_disabled_by_the_host_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attendee unmute cannot be enabled.  Attendee unmute is disabled for Evmevo webinars..
        /// </summary>
        public static string RosterViewModel_ChangeAttendeeUnmuteCommand_Attendee_unmute_cannot_be_enabled__Attendee_unmute_is_disabled_for_Evmevo_webinars_ {
            get {
                // The stored text has two spaces after the first sentence.
                return ResourceManager.GetString("RosterViewModel_ChangeAttendeeUnmuteCommand_Attendee_unmute_cannot_be_enabled__Attendee_unmute" +
                        "_is_disabled_for_Evmevo_webinars_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable Attendee Unmute.
        /// </summary>
        public static string RosterViewModel_ChangeAttendeeUnmuteCommand_Disable_Attendee_Unmute {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeAttendeeUnmuteCommand_Disable_Attendee_Unmute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable Unmute.
        /// </summary>
        public static string RosterViewModel_ChangeAttendeeUnmuteCommand_Disable_Unmute {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeAttendeeUnmuteCommand_Disable_Unmute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable Attendee Unmute.
        /// </summary>
        public static string RosterViewModel_ChangeAttendeeUnmuteCommand_Enable_Attendee_Unmute {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeAttendeeUnmuteCommand_Enable_Attendee_Unmute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable Unmute.
        /// </summary>
        public static string RosterViewModel_ChangeAttendeeUnmuteCommand_Enable_Unmute {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeAttendeeUnmuteCommand_Enable_Unmute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Meeting attendees will be able to unmute themselves.
        /// </summary>
        public static string RosterViewModel_ChangeAttendeeUnmuteCommand_Meeting_attendees_will_be_able_to_unmute_themselves_ {
            get {
                // The key is split into two literals ending in "themselve" and "s_", which must
                // join into one word of the key.
                return ResourceManager.GetString("RosterViewModel_ChangeAttendeeUnmuteCommand_Meeting_attendees_will_be_able_to_unmute_themselve" +
                        "s_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Webinar.
        /// </summary>
        public static string RosterViewModel_ChangeAttendeeUnmuteCommand_Webinar {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeAttendeeUnmuteCommand_Webinar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to With this restriction in place, meeting attendees will be unable to unmute themselves..
        /// </summary>
        public static string RosterViewModel_ChangeAttendeeUnmuteCommand_With_this_restriction_in_place__meeting_attendees_will_be_unable_to_unmute_themselves_ {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeAttendeeUnmuteCommand_With_this_restriction_in_place__meeting_attendees" +
                        "_will_be_unable_to_unmute_themselves_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Host.
        /// </summary>
        public static string RosterViewModel_ChangeEventModeCommand_ {
            get {
                // Event-mode labels are told apart by their numeric suffixes only: none, then 1 to
                // 5. A caller picks one by property name, so reordering or renumbering these
                // changes which label is shown.
                return ResourceManager.GetString("RosterViewModel_ChangeEventModeCommand_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Publish.
        /// </summary>
        public static string RosterViewModel_ChangeEventModeCommand_1 {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeEventModeCommand_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Present.
        /// </summary>
        public static string RosterViewModel_ChangeEventModeCommand_2 {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeEventModeCommand_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Raise.
        /// </summary>
        public static string RosterViewModel_ChangeEventModeCommand_3 {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeEventModeCommand_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Q&amp;A.
        /// </summary>
        public static string RosterViewModel_ChangeEventModeCommand_4 {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeEventModeCommand_4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Talk.
        /// </summary>
        public static string RosterViewModel_ChangeEventModeCommand_5 {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeEventModeCommand_5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to disable Event Mode?.
        /// </summary>
        public static string RosterViewModel_ChangeEventModeCommand_Are_you_sure_you_want_to_disable_Event_Mode_ {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeEventModeCommand_Are_you_sure_you_want_to_disable_Event_Mode_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disable Event Mode.
        /// </summary>
        public static string RosterViewModel_ChangeEventModeCommand_Disable_Event_Mode {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeEventModeCommand_Disable_Event_Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enable Event Mode.
        /// </summary>
        public static string RosterViewModel_ChangeEventModeCommand_Enable_Event_Mode {
            get {
                return ResourceManager.GetString("RosterViewModel_ChangeEventModeCommand_Enable_Event_Mode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event Mode cannot be disabled. Event Mode is required for Evmevo webinars..
        /// </summary>
        public static string RosterViewModel_ChangeEventModeCommand_Event_Mode_cannot_be_disabled__Event_Mode_is_required_for_Evmevo_webinars_ {
            get {
                // The key is split mid-word into "f" and "or", which join at compile time.
                return ResourceManager.GetString("RosterViewModel_ChangeEventModeCommand_Event_Mode_cannot_be_disabled__Event_Mode_is_required_f" +
                        "or_Evmevo_webinars_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The host has requested that callers be muted when they join the call..
        /// </summary>
        public static string RosterViewModel_CheckIsCurrentUserMutedOnJoin_The_host_has_requested_that_callers_be_muted_when_they_join_the_call_ {
            get {
                // The key is split mid-word into "whe" and "n", which join at compile time.
                return ResourceManager.GetString("RosterViewModel_CheckIsCurrentUserMutedOnJoin_The_host_has_requested_that_callers_be_muted_whe" +
                        "n_they_join_the_call_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This call has reached the maximum number of video senders..
        /// </summary>
        public static string RosterViewModel_Display9thCaller_This_call_has_reached_the_maximum_number_of_video_senders_ {
            get {
                // The key names a "9th caller", but the text does not state the video-sender
                // limit.
                return ResourceManager.GetString("RosterViewModel_Display9thCaller_This_call_has_reached_the_maximum_number_of_video_senders_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Video Limit Reached.
        /// </summary>
        public static string RosterViewModel_Display9thCaller_Video_Limit_Reached {
            get {
                return ResourceManager.GetString("RosterViewModel_Display9thCaller_Video_Limit_Reached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your video is not being shared.
        /// </summary>
        public static string RosterViewModel_Display9thCaller_Your_video_is_not_being_shared {
            get {
                return ResourceManager.GetString("RosterViewModel_Display9thCaller_Your_video_is_not_being_shared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to end this meeting for everyone?.
        /// </summary>
        public static string RosterViewModel_EndMeeting_Are_you_sure_you_want_to_end_this_meeting_for_everyone_ {
            get {
                return ResourceManager.GetString("RosterViewModel_EndMeeting_Are_you_sure_you_want_to_end_this_meeting_for_everyone_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to End Meeting.
        /// </summary>
        public static string RosterViewModel_EndMeeting_End_Meeting {
            get {
                return ResourceManager.GetString("RosterViewModel_EndMeeting_End_Meeting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to End Meeting for All.
        /// </summary>
        public static string RosterViewModel_EndMeeting_End_Meeting_for_All {
            get {
                return ResourceManager.GetString("RosterViewModel_EndMeeting_End_Meeting_for_All", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Leave Meeting.
        /// </summary>
        public static string RosterViewModel_EndMeeting_Leave_Meeting {
            get {
                return ResourceManager.GetString("RosterViewModel_EndMeeting_Leave_Meeting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string holding a dial-in phone number.
        /// </summary>
        public static string RosterViewModel_GetDialIn_ {
            get {
                // Returns a dial-in number as plain text for the current culture. The sibling key
                // with suffix 1 is looked up separately.
                return ResourceManager.GetString("RosterViewModel_GetDialIn_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string holding a dial-in phone number.
        /// </summary>
        public static string RosterViewModel_GetDialIn_1 {
            get {
                return ResourceManager.GetString("RosterViewModel_GetDialIn_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Email Meeting Info.
        /// </summary>
        public static string RosterViewModel_GetDialIn_Email_Meeting_Info {
            get {
                return ResourceManager.GetString("RosterViewModel_GetDialIn_Email_Meeting_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send.
        /// </summary>
        public static string RosterViewModel_GetDialIn_Send {
            get {
                return ResourceManager.GetString("RosterViewModel_GetDialIn_Send", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send email with this info?.
        /// </summary>
        public static string RosterViewModel_GetDialIn_Send_email_with_this_info_ {
            get {
                return ResourceManager.GetString("RosterViewModel_GetDialIn_Send_email_with_this_info_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dial In.
        /// </summary>
        public static string RosterViewModel_HandleAudioDownIsPoorEvent_Dial_In {
            get {
                return ResourceManager.GetString("RosterViewModel_HandleAudioDownIsPoorEvent_Dial_In", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ignore.
        /// </summary>
        public static string RosterViewModel_HandleAudioDownIsPoorEvent_Ignore {
            get {
                // One of the choices shown for the poor-audio event, next to "Dial In" and "Turn
                // Off Video".
                return ResourceManager.GetString("RosterViewModel_HandleAudioDownIsPoorEvent_Ignore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Poor Internet Connection.
        /// </summary>
        public static string RosterViewModel_HandleAudioDownIsPoorEvent_Poor_Internet_Connection {
            get {
                return ResourceManager.GetString("RosterViewModel_HandleAudioDownIsPoorEvent_Poor_Internet_Connection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Turn Off Video.
        /// </summary>
        public static string RosterViewModel_HandleAudioDownIsPoorEvent_Turn_Off_Video {
            get {
                return ResourceManager.GetString("RosterViewModel_HandleAudioDownIsPoorEvent_Turn_Off_Video", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
