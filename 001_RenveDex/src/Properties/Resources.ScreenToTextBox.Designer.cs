namespace RenveDex.Properties {
    public partial class Resources {
        
        public static string ScreenResult_DisplayService_Connecting_to_bithub_host__0_ {
            get {
                return ResourceManager.GetString("ScreenResult_DisplayService_Connecting_to_bithub_host__0_", resourceCulture);
            }
        }
        
        public static string ScreensAndNoOneIsAutomaticallyMuted {
            get {
                return ResourceManager.GetString("ScreensAndNoOneIsAutomaticallyMuted", resourceCulture);
            }
        }
        
        public static string ScreenShareIsDisconnected {
            get {
                return ResourceManager.GetString("ScreenShareIsDisconnected", resourceCulture);
            }
        }
        
        public static string ScreenSharePaused {
            get {
                return ResourceManager.GetString("ScreenSharePaused", resourceCulture);
            }
        }
        
        public static string SearchAllAttendees {
            get {
                return ResourceManager.GetString("SearchAllAttendees", resourceCulture);
            }
        }
        
        public static string SearchAllContacts {
            get {
                return ResourceManager.GetString("SearchAllContacts", resourceCulture);
            }
        }
        
        public static string SearchByDisplayName {
            get {
                return ResourceManager.GetString("SearchByDisplayName", resourceCulture);
            }
        }
        
        public static string SelectTheCalendarApplicationYouUse {
            get {
                return ResourceManager.GetString("SelectTheCalendarApplicationYouUse", resourceCulture);
            }
        }
        
        public static string SelectTheMeetingIDToUse {
            get {
                return ResourceManager.GetString("SelectTheMeetingIDToUse", resourceCulture);
            }
        }
        
        public static string SendCallTonesInstructions1 {
            get {
                return ResourceManager.GetString("SendCallTonesInstructions1", resourceCulture);
            }
        }
        
        public static string SendCallTonesInstructions2 {
            get {
                return ResourceManager.GetString("SendCallTonesInstructions2", resourceCulture);
            }
        }
        
        public static string SendLogs {
            get {
                return ResourceManager.GetString("SendLogs", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_InstallPluginCommand_Evmevo_Pro_is_required_to_use_this_feature__Contact_sales_to_upgrade_or_start_a_free_trial_ {
            get {
                return ResourceManager.GetString("SettingsViewModel_InstallPluginCommand_Evmevo_Pro_is_required_to_use_this_feature__Contact_sales_to_upgrade_or_start_a_free_trial_", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_InstallPluginCommand_Your_administrator_has_disabled_scheduling_a_meeting_ {
            get {
                return ResourceManager.GetString("SettingsViewModel_InstallPluginCommand_Your_administrator_has_disabled_scheduling_a_meeting_", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_IsConferenceRoomComputer_ {
            get {
                return ResourceManager.GetString("SettingsViewModel_IsConferenceRoomComputer_", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_IsConferenceRoomComputer_Cancel {
            get {
                return ResourceManager.GetString("SettingsViewModel_IsConferenceRoomComputer_Cancel", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_IsConferenceRoomComputer_Enable_Conference_Room_Mode {
            get {
                return ResourceManager.GetString("SettingsViewModel_IsConferenceRoomComputer_Enable_Conference_Room_Mode", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_IsConferenceRoomComputer_Run_Evmevo_in_Conference_Room_Mode {
            get {
                return ResourceManager.GetString("SettingsViewModel_IsConferenceRoomComputer_Run_Evmevo_in_Conference_Room_Mode", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_OnAddMember_ {
            get {
                return ResourceManager.GetString("SettingsViewModel_OnAddMember_", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_OnAddMember_An_email_has_been_sent_to__0__to_verify_you_own_the_email_address_ {
            get {
                return ResourceManager.GetString("SettingsViewModel_OnAddMember_An_email_has_been_sent_to__0__to_verify_you_own_the_email_address_", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_OnAddMember_Email_Already_Registered {
            get {
                return ResourceManager.GetString("SettingsViewModel_OnAddMember_Email_Already_Registered", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_OnAddMember_Enter_a_valid_email_address_ {
            get {
                return ResourceManager.GetString("SettingsViewModel_OnAddMember_Enter_a_valid_email_address_", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_OnAddMember_Invalid_Email_Address {
            get {
                return ResourceManager.GetString("SettingsViewModel_OnAddMember_Invalid_Email_Address", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_OnAddMember_OK {
            get {
                return ResourceManager.GetString("SettingsViewModel_OnAddMember_OK", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_OnAddMember_Verify_Your_Email_Address {
            get {
                return ResourceManager.GetString("SettingsViewModel_OnAddMember_Verify_Your_Email_Address", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_OnResendEmail_Resend_Email_Successful {
            get {
                return ResourceManager.GetString("SettingsViewModel_OnResendEmail_Resend_Email_Successful", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_OnResendEmail_We_have_resent_your_verification_email_to__0_ {
            get {
                return ResourceManager.GetString("SettingsViewModel_OnResendEmail_We_have_resent_your_verification_email_to__0_", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_ShowUpdateProfileSettingsErrorDialog_Error {
            get {
                return ResourceManager.GetString("SettingsViewModel_ShowUpdateProfileSettingsErrorDialog_Error", resourceCulture);
            }
        }
        
        public static string SettingsViewModel_ShowUpdateProfileSettingsErrorDialog_Save_profile_settings_failed_ {
            get {
                return ResourceManager.GetString("SettingsViewModel_ShowUpdateProfileSettingsErrorDialog_Save_profile_settings_failed_", resourceCulture);
            }
        }
        
        public static string ShareTheirScreenAndAllOtherAttendeesAreMuted {
            get {
                return ResourceManager.GetString("ShareTheirScreenAndAllOtherAttendeesAreMuted", resourceCulture);
            }
        }
        
        public static string ShowListOfAttendees {
            get {
                return ResourceManager.GetString("ShowListOfAttendees", resourceCulture);
            }
        }
        
        public static string ShowListOfAttendeesAndChat {
            get {
                return ResourceManager.GetString("ShowListOfAttendeesAndChat", resourceCulture);
            }
        }
        
        public static string ShowVtcInfo {
            get {
                return ResourceManager.GetString("ShowVtcInfo", resourceCulture);
            }
        }
        
        public static string SignInWithPingIdentityViewModel_SignInWithPingIdentity_Error {
            get {
                return ResourceManager.GetString("SignInWithPingIdentityViewModel_SignInWithPingIdentity_Error", resourceCulture);
            }
        }
        
        public static string SignInWithPingIdentityViewModel_SignInWithPingIdentity_No_domain_name_entered_ {
            get {
                return ResourceManager.GetString("SignInWithPingIdentityViewModel_SignInWithPingIdentity_No_domain_name_entered_", resourceCulture);
            }
        }
        
        public static string SignInWithPingIdentityViewModel_SignInWithPingIdentity_OK {
            get {
                return ResourceManager.GetString("SignInWithPingIdentityViewModel_SignInWithPingIdentity_OK", resourceCulture);
            }
        }
        
        public static string SingleInstanceBehavior_WndProc_Join_Meeting {
            get {
                return ResourceManager.GetString("SingleInstanceBehavior_WndProc_Join_Meeting", resourceCulture);
            }
        }
        
        public static string SomeoneDoesnTHaveTheEvmevoAppIncludeYour {
            get {
                return ResourceManager.GetString("SomeoneDoesnTHaveTheEvmevoAppIncludeYour", resourceCulture);
            }
        }
        
        public static string SpacesInvitation {
            get {
                return ResourceManager.GetString("SpacesInvitation", resourceCulture);
            }
        }
        
        public static string SpamFolderAndClick {
            get {
                return ResourceManager.GetString("SpamFolderAndClick", resourceCulture);
            }
        }
        
        public static string Speakers {
            get {
                return ResourceManager.GetString("Speakers", resourceCulture);
            }
        }
        
        public static string SpeakersColon {
            get {
                return ResourceManager.GetString("SpeakersColon", resourceCulture);
            }
        }
        
        public static string SpecifyAllOfTheEmailAddressesThatAreAssociatedWithThis {
            get {
                return ResourceManager.GetString("SpecifyAllOfTheEmailAddressesThatAreAssociatedWithThis", resourceCulture);
            }
        }
        
        public static string SpecifyTheAudioAndVideoSettingsYouWishToUse {
            get {
                return ResourceManager.GetString("SpecifyTheAudioAndVideoSettingsYouWishToUse", resourceCulture);
            }
        }
        
        public static string StartANewUnscheduledMeeting {
            get {
                return ResourceManager.GetString("StartANewUnscheduledMeeting", resourceCulture);
            }
        }
        
        public static string StartANewUnscheduledMeetingPeriod {
            get {
                return ResourceManager.GetString("StartANewUnscheduledMeetingPeriod", resourceCulture);
            }
        }
        
        public static string StartAtLoginHelper_HandleSetRegistryKeyException_Evmevo_has_been_blocked_from_modifying_the_registry__Contact_your_system_administrator_ {
            get {
                return ResourceManager.GetString("StartAtLoginHelper_HandleSetRegistryKeyException_Evmevo_has_been_blocked_from_modifying_the_registry__Contact_your_system_administrator_", resourceCulture);
            }
        }
        
        public static string StartAtLoginHelper_HandleSetRegistryKeyException_OK {
            get {
                return ResourceManager.GetString("StartAtLoginHelper_HandleSetRegistryKeyException_OK", resourceCulture);
            }
        }
        
        public static string StartAtLoginHelper_HandleSetRegistryKeyException_Unable_to_Modify_Registry {
            get {
                return ResourceManager.GetString("StartAtLoginHelper_HandleSetRegistryKeyException_Unable_to_Modify_Registry", resourceCulture);
            }
        }
        
        public static string StartAtStringFormat {
            get {
                return ResourceManager.GetString("StartAtStringFormat", resourceCulture);
            }
        }
        
        public static string StepsToScheduleAMeeting {
            get {
                return ResourceManager.GetString("StepsToScheduleAMeeting", resourceCulture);
            }
        }
        
        public static string StringFormatAttendees {
            get {
                return ResourceManager.GetString("StringFormatAttendees", resourceCulture);
            }
        }
        
        public static string StringFormatDialIn {
            get {
                return ResourceManager.GetString("StringFormatDialIn", resourceCulture);
            }
        }
        
        public static string StringFormatDisplayNameStatus {
            get {
                return ResourceManager.GetString("StringFormatDisplayNameStatus", resourceCulture);
            }
        }
        
        public static string StringFormatHideSomeonesVideo {
            get {
                return ResourceManager.GetString("StringFormatHideSomeonesVideo", resourceCulture);
            }
        }
        
        public static string StringFormatMuteEcho {
            get {
                return ResourceManager.GetString("StringFormatMuteEcho", resourceCulture);
            }
        }
        
        public static string StringFormatMuteMic {
            get {
                return ResourceManager.GetString("StringFormatMuteMic", resourceCulture);
            }
        }
        
        public static string StringFormatMutePhone {
            get {
                return ResourceManager.GetString("StringFormatMutePhone", resourceCulture);
            }
        }
        
        public static string StringFormatMuteSomeonesMic {
            get {
                return ResourceManager.GetString("StringFormatMuteSomeonesMic", resourceCulture);
            }
        }
        
        public static string StringFormatPin {
            get {
                return ResourceManager.GetString("StringFormatPin", resourceCulture);
            }
        }
        
        public static string StringFormatSelected {
            get {
                return ResourceManager.GetString("StringFormatSelected", resourceCulture);
            }
        }
        
        public static string StringFormatSendAMmessageTo {
            get {
                return ResourceManager.GetString("StringFormatSendAMmessageTo", resourceCulture);
            }
        }
        
        public static string StringFormatShowSomeonesVideo {
            get {
                return ResourceManager.GetString("StringFormatShowSomeonesVideo", resourceCulture);
            }
        }
        
        public static string StringFormatSomeoneIsNowPresentingAScreenShare {
            get {
                return ResourceManager.GetString("StringFormatSomeoneIsNowPresentingAScreenShare", resourceCulture);
            }
        }
        
        public static string StringFormatSomeoneMicIsMuted {
            get {
                return ResourceManager.GetString("StringFormatSomeoneMicIsMuted", resourceCulture);
            }
        }
        
        public static string StringFormatSomeonesScreenIsBeingShared {
            get {
                return ResourceManager.GetString("StringFormatSomeonesScreenIsBeingShared", resourceCulture);
            }
        }
        
        public static string StringFormatToolTipEchoStatusEventMode {
            get {
                return ResourceManager.GetString("StringFormatToolTipEchoStatusEventMode", resourceCulture);
            }
        }
        
        public static string StringFormatToolTipEchoStatusForAnonymous {
            get {
                return ResourceManager.GetString("StringFormatToolTipEchoStatusForAnonymous", resourceCulture);
            }
        }
        
        public static string StringFormatToolTipEchoStatusUnmuteDisabled {
            get {
                return ResourceManager.GetString("StringFormatToolTipEchoStatusUnmuteDisabled", resourceCulture);
            }
        }
        
        public static string StringFormatToolTipMicStatusEventMode {
            get {
                return ResourceManager.GetString("StringFormatToolTipMicStatusEventMode", resourceCulture);
            }
        }
        
        public static string StringFormatToolTipMicStatusForAnonymous {
            get {
                return ResourceManager.GetString("StringFormatToolTipMicStatusForAnonymous", resourceCulture);
            }
        }
        
        public static string StringFormatToolTipMicStatusUnmuteDisabled {
            get {
                return ResourceManager.GetString("StringFormatToolTipMicStatusUnmuteDisabled", resourceCulture);
            }
        }
        
        public static string StringFormatToolTipPhoneStatusEventMode {
            get {
                return ResourceManager.GetString("StringFormatToolTipPhoneStatusEventMode", resourceCulture);
            }
        }
        
        public static string StringFormatToolTipPhoneStatusForAnonymous {
            get {
                return ResourceManager.GetString("StringFormatToolTipPhoneStatusForAnonymous", resourceCulture);
            }
        }
        
        public static string StringFormatToolTipPhoneStatusUnmuteDisabled {
            get {
                return ResourceManager.GetString("StringFormatToolTipPhoneStatusUnmuteDisabled", resourceCulture);
            }
        }
        
        public static string StringFormatUnmuteEcho {
            get {
                return ResourceManager.GetString("StringFormatUnmuteEcho", resourceCulture);
            }
        }
        
        public static string StringFormatUnmuteMic {
            get {
                return ResourceManager.GetString("StringFormatUnmuteMic", resourceCulture);
            }
        }
        
        public static string StringFormatUnmutePhone {
            get {
                return ResourceManager.GetString("StringFormatUnmutePhone", resourceCulture);
            }
        }
        
        public static string StringFormatViewSomeonesSharedScreen {
            get {
                return ResourceManager.GetString("StringFormatViewSomeonesSharedScreen", resourceCulture);
            }
        }
        
        public static string StringFormatYourMicIsMuted {
            get {
                return ResourceManager.GetString("StringFormatYourMicIsMuted", resourceCulture);
            }
        }
        
        public static string SuggestedContactsTask_Show_Invite_the__0__friends_and_colleagues_you_may_know_to_join_Evmevo_ {
            get {
                return ResourceManager.GetString("SuggestedContactsTask_Show_Invite_the__0__friends_and_colleagues_you_may_know_to_join_Evmevo_", resourceCulture);
            }
        }
        
        public static string SuggestedContactsTask_Show_People_You_May_Know {
            get {
                return ResourceManager.GetString("SuggestedContactsTask_Show_People_You_May_Know", resourceCulture);
            }
        }
        
        public static string SuppressAllNotificationsWhileScreenSharing {
            get {
                return ResourceManager.GetString("SuppressAllNotificationsWhileScreenSharing", resourceCulture);
            }
        }
        
        public static string SystemDateConverter_Convert_Today {
            get {
                return ResourceManager.GetString("SystemDateConverter_Convert_Today", resourceCulture);
            }
        }
        
        public static string SystemDateConverter_Convert_Yesterday {
            get {
                return ResourceManager.GetString("SystemDateConverter_Convert_Yesterday", resourceCulture);
            }
        }
        
        public static string SystemHelper_Cancel {
            get {
                return ResourceManager.GetString("SystemHelper_Cancel", resourceCulture);
            }
        }
        
        public static string SystemHelper_Continue {
            get {
                return ResourceManager.GetString("SystemHelper_Continue", resourceCulture);
            }
        }
        
        public static string SystemHelper_ExitOutlook {
            get {
                return ResourceManager.GetString("SystemHelper_ExitOutlook", resourceCulture);
            }
        }
        
        public static string SystemHelper_ExitOutlookBeforeInstall {
            get {
                return ResourceManager.GetString("SystemHelper_ExitOutlookBeforeInstall", resourceCulture);
            }
        }
        
        public static string SystemHelperCancel {
            get {
                return ResourceManager.GetString("SystemHelperCancel", resourceCulture);
            }
        }
        
        public static string SystemHelperOutdatedAddin {
            get {
                return ResourceManager.GetString("SystemHelperOutdatedAddin", resourceCulture);
            }
        }
        
        public static string SystemHelperScheduleAMeeting {
            get {
                return ResourceManager.GetString("SystemHelperScheduleAMeeting", resourceCulture);
            }
        }
        
        public static string SystemHelperUpdate {
            get {
                return ResourceManager.GetString("SystemHelperUpdate", resourceCulture);
            }
        }
        
        public static string SystemHelperUpdateOutlook {
            get {
                return ResourceManager.GetString("SystemHelperUpdateOutlook", resourceCulture);
            }
        }
        
        public static string SystemMenuBehavior_AssociatedObject_Loaded_Network_Diagnostics {
            get {
                return ResourceManager.GetString("SystemMenuBehavior_AssociatedObject_Loaded_Network_Diagnostics", resourceCulture);
            }
        }
        
        public static string TabAccount {
            get {
                return ResourceManager.GetString("TabAccount", resourceCulture);
            }
        }
        
        public static string TabAudio {
            get {
                return ResourceManager.GetString("TabAudio", resourceCulture);
            }
        }
        
        public static string TabDevSettings {
            get {
                return ResourceManager.GetString("TabDevSettings", resourceCulture);
            }
        }
        
        public static string TabGeneral {
            get {
                return ResourceManager.GetString("TabGeneral", resourceCulture);
            }
        }
        
        public static string TabMeetings {
            get {
                return ResourceManager.GetString("TabMeetings", resourceCulture);
            }
        }
        
        public static string TabMore {
            get {
                return ResourceManager.GetString("TabMore", resourceCulture);
            }
        }
        
        public static string TabNotifications {
            get {
                return ResourceManager.GetString("TabNotifications", resourceCulture);
            }
        }
        
        public static string TabVideo {
            get {
                return ResourceManager.GetString("TabVideo", resourceCulture);
            }
        }
        
        public static string TextBlockAddContact {
            get {
                return ResourceManager.GetString("TextBlockAddContact", resourceCulture);
            }
        }
        
        public static string TextBlockAdministrator {
            get {
                return ResourceManager.GetString("TextBlockAdministrator", resourceCulture);
            }
        }
        
        public static string TextBlockAlreadyHaveAnAccount {
            get {
                return ResourceManager.GetString("TextBlockAlreadyHaveAnAccount", resourceCulture);
            }
        }
        
        public static string TextBlockAttendees {
            get {
                return ResourceManager.GetString("TextBlockAttendees", resourceCulture);
            }
        }
        
        public static string TextBlockAudioSettings {
            get {
                return ResourceManager.GetString("TextBlockAudioSettings", resourceCulture);
            }
        }
        
        public static string TextBlockCall {
            get {
                return ResourceManager.GetString("TextBlockCall", resourceCulture);
            }
        }
        
        public static string TextBlockCallsAndMeetings {
            get {
                return ResourceManager.GetString("TextBlockCallsAndMeetings", resourceCulture);
            }
        }
        
        public static string TextBlockCapitalsCHATROOMS {
            get {
                return ResourceManager.GetString("TextBlockCapitalsCHATROOMS", resourceCulture);
            }
        }
        
        public static string TextBlockChatRooms {
            get {
                return ResourceManager.GetString("TextBlockChatRooms", resourceCulture);
            }
        }
        
        public static string TextBlockCollaborateWithThem {
            get {
                return ResourceManager.GetString("TextBlockCollaborateWithThem", resourceCulture);
            }
        }
        
        public static string TextBlockCommonTasks {
            get {
                return ResourceManager.GetString("TextBlockCommonTasks", resourceCulture);
            }
        }
        
        public static string TextBlockContactCustomerCare {
            get {
                return ResourceManager.GetString("TextBlockContactCustomerCare", resourceCulture);
            }
        }
        
        public static string TextBlockContacts {
            get {
                return ResourceManager.GetString("TextBlockContacts", resourceCulture);
            }
        }
        
        public static string TextBlockCreateAccount {
            get {
                return ResourceManager.GetString("TextBlockCreateAccount", resourceCulture);
            }
        }
        
        public static string TextBlockDeclined {
            get {
                return ResourceManager.GetString("TextBlockDeclined", resourceCulture);
            }
        }
        
        public static string TextBlockEmailAddress {
            get {
                return ResourceManager.GetString("TextBlockEmailAddress", resourceCulture);
            }
        }
        
        public static string TextBlockEmailAddressColon {
            get {
                return ResourceManager.GetString("TextBlockEmailAddressColon", resourceCulture);
            }
        }
        
        public static string TextBlockEnterTheMeetingID {
            get {
                return ResourceManager.GetString("TextBlockEnterTheMeetingID", resourceCulture);
            }
        }
        
        public static string TextBlockFavorites {
            get {
                return ResourceManager.GetString("TextBlockFavorites", resourceCulture);
            }
        }
        
        public static string TextBlockFeedbackSuggestions {
            get {
                return ResourceManager.GetString("TextBlockFeedbackSuggestions", resourceCulture);
            }
        }
        
        public static string TextBlockFeedbackSuggestionsColon {
            get {
                return ResourceManager.GetString("TextBlockFeedbackSuggestionsColon", resourceCulture);
            }
        }
        
        public static string TextBlockForgotYourPassword {
            get {
                return ResourceManager.GetString("TextBlockForgotYourPassword", resourceCulture);
            }
        }
        
        public static string TextBlockHaveAMeetingID {
            get {
                return ResourceManager.GetString("TextBlockHaveAMeetingID", resourceCulture);
            }
        }
        
        public static string TextBlockHome {
            get {
                return ResourceManager.GetString("TextBlockHome", resourceCulture);
            }
        }
        
        public static string TextBlockHowWouldYouRateTheCall {
            get {
                return ResourceManager.GetString("TextBlockHowWouldYouRateTheCall", resourceCulture);
            }
        }
        
        public static string TextBlockInactive {
            get {
                return ResourceManager.GetString("TextBlockInactive", resourceCulture);
            }
        }
        
        public static string TextBlockInstantMeeting {
            get {
                return ResourceManager.GetString("TextBlockInstantMeeting", resourceCulture);
            }
        }
        
        public static string TextBlockInternationalColon {
            get {
                return ResourceManager.GetString("TextBlockInternationalColon", resourceCulture);
            }
        }
        
        public static string TextBlockInvited {
            get {
                return ResourceManager.GetString("TextBlockInvited", resourceCulture);
            }
        }
        
        public static string TextBlockInviteOthers {
            get {
                return ResourceManager.GetString("TextBlockInviteOthers", resourceCulture);
            }
        }
        
        public static string TextBlockInviteOthersToEvmevoSoYouCan {
            get {
                return ResourceManager.GetString("TextBlockInviteOthersToEvmevoSoYouCan", resourceCulture);
            }
        }
        
        public static string TextBlockJoinMeeting {
            get {
                return ResourceManager.GetString("TextBlockJoinMeeting", resourceCulture);
            }
        }
        
        public static string TextBlockLeft {
            get {
                return ResourceManager.GetString("TextBlockLeft", resourceCulture);
            }
        }
        
        public static string TextBlockMe {
            get {
                return ResourceManager.GetString("TextBlockMe", resourceCulture);
            }
        }
        
        public static string TextBlockMeetingEventMode {
            get {
                return ResourceManager.GetString("TextBlockMeetingEventMode", resourceCulture);
            }
        }
        
        public static string TextBlockMeetingIDColon {
            get {
                return ResourceManager.GetString("TextBlockMeetingIDColon", resourceCulture);
            }
        }
        
        public static string TextBlockMeetingIDColonSpace {
            get {
                return ResourceManager.GetString("TextBlockMeetingIDColonSpace", resourceCulture);
            }
        }
        
        public static string TextBlockMeetingIDSpace {
            get {
                return ResourceManager.GetString("TextBlockMeetingIDSpace", resourceCulture);
            }
        }
        
        public static string TextBlockMeetingLinkColon {
            get {
                return ResourceManager.GetString("TextBlockMeetingLinkColon", resourceCulture);
            }
        }
        
        public static string TextBlockMeetingLocked {
            get {
                return ResourceManager.GetString("TextBlockMeetingLocked", resourceCulture);
            }
        }
        
        public static string TextBlockMeetingPINColon {
            get {
                return ResourceManager.GetString("TextBlockMeetingPINColon", resourceCulture);
            }
        }
        
        public static string TextBlockMeetingRecordedMode {
            get {
                return ResourceManager.GetString("TextBlockMeetingRecordedMode", resourceCulture);
            }
        }
        
        public static string TextBlockMeetingSettings {
            get {
                return ResourceManager.GetString("TextBlockMeetingSettings", resourceCulture);
            }
        }
        
        public static string TextBlockMessage {
            get {
                return ResourceManager.GetString("TextBlockMessage", resourceCulture);
            }
        }
        
        public static string TextBlockMic {
            get {
                return ResourceManager.GetString("TextBlockMic", resourceCulture);
            }
        }
        
        public static string TextBlockMODIFIERS {
            get {
                return ResourceManager.GetString("TextBlockMODIFIERS", resourceCulture);
            }
        }
        
        public static string TextBlockName {
            get {
                return ResourceManager.GetString("TextBlockName", resourceCulture);
            }
        }
        
        public static string TextBlockNeedAnAccount {
            get {
                return ResourceManager.GetString("TextBlockNeedAnAccount", resourceCulture);
            }
        }
        
        public static string TextBlockPasswordColon {
            get {
                return ResourceManager.GetString("TextBlockPasswordColon", resourceCulture);
            }
        }
        
        public static string TextBlockPasswordRequired {
            get {
                return ResourceManager.GetString("TextBlockPasswordRequired", resourceCulture);
            }
        }
        
        public static string TextBlockPersonalMeetingID {
            get {
                return ResourceManager.GetString("TextBlockPersonalMeetingID", resourceCulture);
            }
        }
        
        public static string TextBlockPresent {
            get {
                return ResourceManager.GetString("TextBlockPresent", resourceCulture);
            }
        }
        
        public static string TextBlockPrimary {
            get {
                return ResourceManager.GetString("TextBlockPrimary", resourceCulture);
            }
        }
        
        public static string TextBlockRecentMessages {
            get {
                return ResourceManager.GetString("TextBlockRecentMessages", resourceCulture);
            }
        }
        
        public static string TextBlockReconnecting {
            get {
                return ResourceManager.GetString("TextBlockReconnecting", resourceCulture);
            }
        }
        
        public static string TextBlockResendEmail {
            get {
                return ResourceManager.GetString("TextBlockResendEmail", resourceCulture);
            }
        }
        
        public static string TextBlockReturnToMeeting {
            get {
                return ResourceManager.GetString("TextBlockReturnToMeeting", resourceCulture);
            }
        }
        
        public static string TextBlockRooms {
            get {
                return ResourceManager.GetString("TextBlockRooms", resourceCulture);
            }
        }
        
        public static string TextBlockRunningLate {
            get {
                return ResourceManager.GetString("TextBlockRunningLate", resourceCulture);
            }
        }
        
        public static string TextBlockSaving {
            get {
                return ResourceManager.GetString("TextBlockSaving", resourceCulture);
            }
        }
        
        public static string TextBlockScheduleMeetingInstructions {
            get {
                return ResourceManager.GetString("TextBlockScheduleMeetingInstructions", resourceCulture);
            }
        }
        
        public static string TextBlockSchedulingWithAutoCall {
            get {
                return ResourceManager.GetString("TextBlockSchedulingWithAutoCall", resourceCulture);
            }
        }
        
        public static string TextBlockSearchResults {
            get {
                return ResourceManager.GetString("TextBlockSearchResults", resourceCulture);
            }
        }
        
        public static string TextBlockShareScreen {
            get {
                return ResourceManager.GetString("TextBlockShareScreen", resourceCulture);
            }
        }
        
        public static string TextBlockSharingScreenControl {
            get {
                return ResourceManager.GetString("TextBlockSharingScreenControl", resourceCulture);
            }
        }
        
        public static string TextBlockSharingYourScreen {
            get {
                return ResourceManager.GetString("TextBlockSharingYourScreen", resourceCulture);
            }
        }
        
        public static string TextBlockSpeakers {
            get {
                return ResourceManager.GetString("TextBlockSpeakers", resourceCulture);
            }
        }
        
        public static string TextBlockStandardMeeting {
            get {
                return ResourceManager.GetString("TextBlockStandardMeeting", resourceCulture);
            }
        }
        
        public static string TextBlockStartWebcam {
            get {
                return ResourceManager.GetString("TextBlockStartWebcam", resourceCulture);
            }
        }
        
        public static string TextBlockStopWebcam {
            get {
                return ResourceManager.GetString("TextBlockStopWebcam", resourceCulture);
            }
        }
        
        public static string TextBlockTermsOfUse {
            get {
                return ResourceManager.GetString("TextBlockTermsOfUse", resourceCulture);
            }
        }
        
        public static string TextBlockTitleColon {
            get {
                return ResourceManager.GetString("TextBlockTitleColon", resourceCulture);
            }
        }
        
        public static string TextBlockUnableToConnectToScreenShareServer {
            get {
                return ResourceManager.GetString("TextBlockUnableToConnectToScreenShareServer", resourceCulture);
            }
        }
        
        public static string TextBlockUSTolColonl {
            get {
                return ResourceManager.GetString("TextBlockUSTolColonl", resourceCulture);
            }
        }
        
        public static string TextBlockUSTollFreeColon {
            get {
                return ResourceManager.GetString("TextBlockUSTollFreeColon", resourceCulture);
            }
        }
        
        public static string TextBlockValue {
            get {
                return ResourceManager.GetString("TextBlockValue", resourceCulture);
            }
        }
        
        public static string TextBlockVideo {
            get {
                return ResourceManager.GetString("TextBlockVideo", resourceCulture);
            }
        }
        
        public static string TextBlockVideoSettings {
            get {
                return ResourceManager.GetString("TextBlockVideoSettings", resourceCulture);
            }
        }
        
        public static string TextBlockViewSharedScreen {
            get {
                return ResourceManager.GetString("TextBlockViewSharedScreen", resourceCulture);
            }
        }
        
        public static string TextBlockWebcam {
            get {
                return ResourceManager.GetString("TextBlockWebcam", resourceCulture);
            }
        }
        
        public static string TextBlockWhichMeetingDoYouWishToJoin {
            get {
                return ResourceManager.GetString("TextBlockWhichMeetingDoYouWishToJoin", resourceCulture);
            }
        }
        
        public static string TextBlockYourMeetingHasStarted {
            get {
                return ResourceManager.GetString("TextBlockYourMeetingHasStarted", resourceCulture);
            }
        }
        
        public static string TextBloxkIN {
            get {
                return ResourceManager.GetString("TextBloxkIN", resourceCulture);
            }
        }
        
        public static string TextBoxAttachDiagnosticLogs {
            get {
                return ResourceManager.GetString("TextBoxAttachDiagnosticLogs", resourceCulture);
            }
        }
        
        public static string TextBoxChat {
            get {
                return ResourceManager.GetString("TextBoxChat", resourceCulture);
            }
        }
        
        public static string TextBoxCopy {
            get {
                return ResourceManager.GetString("TextBoxCopy", resourceCulture);
            }
        }
    }
}
