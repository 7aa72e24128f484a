namespace RenveDex.Properties {
    
    public partial class Resources {
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_The_host_has_locked_this_meeting__Try_again_after_it_has_been_unlocked_ {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_The_host_has_locked_this_meeting__Try_again_after_it_has_been_unlocked_", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_The_meeting_could_not_be_joined_using_the_PIN_specified__since_the_PIN_belongs_to_another_attendee_ {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_The_meeting_could_not_be_joined_using_the_PIN_specified__since_the_PIN_belongs_to_another_attendee_", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_This_meeting_has_already_been_ended_ {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_This_meeting_has_already_been_ended_", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_Unable_to_connect_to_the_internet {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_Unable_to_connect_to_the_internet", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_Unable_to_Join_Meeting {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_Unable_to_Join_Meeting", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_Your_meeting_will_begin_soon__Please_try_to_join_again_in_a_few_minutes_ {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_Your_meeting_will_begin_soon__Please_try_to_join_again_in_a_few_minutes_", resourceCulture);
            }
        }
        
        public static string MeetingWindowView_StopSharing {
            get {
                return ResourceManager.GetString("MeetingWindowView_StopSharing", resourceCulture);
            }
        }
        
        public static string MenuAboutEvmevo {
            get {
                return ResourceManager.GetString("MenuAboutEvmevo", resourceCulture);
            }
        }
        
        public static string MenuAddContact {
            get {
                return ResourceManager.GetString("MenuAddContact", resourceCulture);
            }
        }
        
        public static string MenuAutomatic {
            get {
                return ResourceManager.GetString("MenuAutomatic", resourceCulture);
            }
        }
        
        public static string MenuAvailable {
            get {
                return ResourceManager.GetString("MenuAvailable", resourceCulture);
            }
        }
        
        public static string MenuEvmevoHelp {
            get {
                return ResourceManager.GetString("MenuEvmevoHelp", resourceCulture);
            }
        }
        
        public static string MenuBusy {
            get {
                return ResourceManager.GetString("MenuBusy", resourceCulture);
            }
        }
        
        public static string MenuCall {
            get {
                return ResourceManager.GetString("MenuCall", resourceCulture);
            }
        }
        
        public static string MenuCheckForUpdates {
            get {
                return ResourceManager.GetString("MenuCheckForUpdates", resourceCulture);
            }
        }
        
        public static string MenuClose {
            get {
                return ResourceManager.GetString("MenuClose", resourceCulture);
            }
        }
        
        public static string MenuCopy {
            get {
                return ResourceManager.GetString("MenuCopy", resourceCulture);
            }
        }
        
        public static string MenuCut {
            get {
                return ResourceManager.GetString("MenuCut", resourceCulture);
            }
        }
        
        public static string MenuDeleteContact {
            get {
                return ResourceManager.GetString("MenuDeleteContact", resourceCulture);
            }
        }
        
        public static string MenuHideFromSidebar {
            get {
                return ResourceManager.GetString("MenuHideFromSidebar", resourceCulture);
            }
        }
        
        public static string MenuItemAddMembers {
            get {
                return ResourceManager.GetString("MenuItemAddMembers", resourceCulture);
            }
        }
        
        public static string MenuItemAllScreens {
            get {
                return ResourceManager.GetString("MenuItemAllScreens", resourceCulture);
            }
        }
        
        public static string MenuItemChangeAudio {
            get {
                return ResourceManager.GetString("MenuItemChangeAudio", resourceCulture);
            }
        }
        
        public static string MenuItemChangeVideo {
            get {
                return ResourceManager.GetString("MenuItemChangeVideo", resourceCulture);
            }
        }
        
        public static string MenuItemCopyMeetingInfo {
            get {
                return ResourceManager.GetString("MenuItemCopyMeetingInfo", resourceCulture);
            }
        }
        
        public static string MenuItemCopyMeetingLink {
            get {
                return ResourceManager.GetString("MenuItemCopyMeetingLink", resourceCulture);
            }
        }
        
        public static string MenuItemDeleteChatRoom {
            get {
                return ResourceManager.GetString("MenuItemDeleteChatRoom", resourceCulture);
            }
        }
        
        public static string MenuItemDisableAttendeeUnmute {
            get {
                return ResourceManager.GetString("MenuItemDisableAttendeeUnmute", resourceCulture);
            }
        }
        
        public static string MenuItemDisableEventMode {
            get {
                return ResourceManager.GetString("MenuItemDisableEventMode", resourceCulture);
            }
        }
        
        public static string MenuItemDisableMicAndSpeakers {
            get {
                return ResourceManager.GetString("MenuItemDisableMicAndSpeakers", resourceCulture);
            }
        }
        
        public static string MenuItemEditChatRoom {
            get {
                return ResourceManager.GetString("MenuItemEditChatRoom", resourceCulture);
            }
        }
        
        public static string MenuItemEditMembers {
            get {
                return ResourceManager.GetString("MenuItemEditMembers", resourceCulture);
            }
        }
        
        public static string MenuItemEmailMeetingInfo {
            get {
                return ResourceManager.GetString("MenuItemEmailMeetingInfo", resourceCulture);
            }
        }
        
        public static string MenuItemEnableAttendeeUnmute {
            get {
                return ResourceManager.GetString("MenuItemEnableAttendeeUnmute", resourceCulture);
            }
        }
        
        public static string MenuItemEnableEventMode {
            get {
                return ResourceManager.GetString("MenuItemEnableEventMode", resourceCulture);
            }
        }
        
        public static string MenuItemEnableMicAndSpeakers {
            get {
                return ResourceManager.GetString("MenuItemEnableMicAndSpeakers", resourceCulture);
            }
        }
        
        public static string MenuItemExitFullScreen {
            get {
                return ResourceManager.GetString("MenuItemExitFullScreen", resourceCulture);
            }
        }
        
        public static string MenuItemInviteOthers {
            get {
                return ResourceManager.GetString("MenuItemInviteOthers", resourceCulture);
            }
        }
        
        public static string MenuItemLeaveChatRoom {
            get {
                return ResourceManager.GetString("MenuItemLeaveChatRoom", resourceCulture);
            }
        }
        
        public static string MenuItemLockMeeting {
            get {
                return ResourceManager.GetString("MenuItemLockMeeting", resourceCulture);
            }
        }
        
        public static string MenuItemManageWebhooks {
            get {
                return ResourceManager.GetString("MenuItemManageWebhooks", resourceCulture);
            }
        }
        
        public static string MenuItemMeetingInfo {
            get {
                return ResourceManager.GetString("MenuItemMeetingInfo", resourceCulture);
            }
        }
        
        public static string MenuItemMessage {
            get {
                return ResourceManager.GetString("MenuItemMessage", resourceCulture);
            }
        }
        
        public static string MenuItemMicrophone {
            get {
                return ResourceManager.GetString("MenuItemMicrophone", resourceCulture);
            }
        }
        
        public static string MenuItemMute {
            get {
                return ResourceManager.GetString("MenuItemMute", resourceCulture);
            }
        }
        
        public static string MenuItemMuteAllOthers {
            get {
                return ResourceManager.GetString("MenuItemMuteAllOthers", resourceCulture);
            }
        }
        
        public static string MenuItemNotifyForAllMeetingEvents {
            get {
                return ResourceManager.GetString("MenuItemNotifyForAllMeetingEvents", resourceCulture);
            }
        }
        
        public static string MenuItemNoWebcamFound {
            get {
                return ResourceManager.GetString("MenuItemNoWebcamFound", resourceCulture);
            }
        }
        
        public static string MenuItemOpenEvmevo {
            get {
                return ResourceManager.GetString("MenuItemOpenEvmevo", resourceCulture);
            }
        }
        
        public static string MenuItemQuitEvmevo {
            get {
                return ResourceManager.GetString("MenuItemQuitEvmevo", resourceCulture);
            }
        }
        
        public static string MenuItemRecordDebugAudio {
            get {
                return ResourceManager.GetString("MenuItemRecordDebugAudio", resourceCulture);
            }
        }
        
        public static string MenuItemRecordMeeting {
            get {
                return ResourceManager.GetString("MenuItemRecordMeeting", resourceCulture);
            }
        }
        
        public static string MenuItemRemoveFromMeeting {
            get {
                return ResourceManager.GetString("MenuItemRemoveFromMeeting", resourceCulture);
            }
        }
        
        public static string MenuItemRemoveFromPresenters {
            get {
                return ResourceManager.GetString("MenuItemRemoveFromPresenters", resourceCulture);
            }
        }
        
        public static string MenuItemRequestSharedControl {
            get {
                return ResourceManager.GetString("MenuItemRequestSharedControl", resourceCulture);
            }
        }
        
        public static string MenuItemSelectScreen {
            get {
                return ResourceManager.GetString("MenuItemSelectScreen", resourceCulture);
            }
        }
        
        public static string MenuItemSelectWindow {
            get {
                return ResourceManager.GetString("MenuItemSelectWindow", resourceCulture);
            }
        }
        
        public static string MenuItemSendCallTones {
            get {
                return ResourceManager.GetString("MenuItemSendCallTones", resourceCulture);
            }
        }
        
        public static string MenuItemShareScreen {
            get {
                return ResourceManager.GetString("MenuItemShareScreen", resourceCulture);
            }
        }
        
        public static string MenuItemShareWindow {
            get {
                return ResourceManager.GetString("MenuItemShareWindow", resourceCulture);
            }
        }
        
        public static string MenuItemShowPreviewForMyVideo {
            get {
                return ResourceManager.GetString("MenuItemShowPreviewForMyVideo", resourceCulture);
            }
        }
        
        public static string MenuItemStopRecording {
            get {
                return ResourceManager.GetString("MenuItemStopRecording", resourceCulture);
            }
        }
        
        public static string MenuItemStopSharedControl {
            get {
                return ResourceManager.GetString("MenuItemStopSharedControl", resourceCulture);
            }
        }
        
        public static string MenuItemStopSharingScreen {
            get {
                return ResourceManager.GetString("MenuItemStopSharingScreen", resourceCulture);
            }
        }
        
        public static string MenuItemSwitchToDialIn {
            get {
                return ResourceManager.GetString("MenuItemSwitchToDialIn", resourceCulture);
            }
        }
        
        public static string MenuItemUnlockMeeting {
            get {
                return ResourceManager.GetString("MenuItemUnlockMeeting", resourceCulture);
            }
        }
        
        public static string MenuItemUnmute {
            get {
                return ResourceManager.GetString("MenuItemUnmute", resourceCulture);
            }
        }
        
        public static string MenuJoinAMeeting {
            get {
                return ResourceManager.GetString("MenuJoinAMeeting", resourceCulture);
            }
        }
        
        public static string MenuJoinMeeting {
            get {
                return ResourceManager.GetString("MenuJoinMeeting", resourceCulture);
            }
        }
        
        public static string MenuJoinStartOrScheduleAMeeting {
            get {
                return ResourceManager.GetString("MenuJoinStartOrScheduleAMeeting", resourceCulture);
            }
        }
        
        public static string MenuMessage {
            get {
                return ResourceManager.GetString("MenuMessage", resourceCulture);
            }
        }
        
        public static string MenuNetworkDiagnostics {
            get {
                return ResourceManager.GetString("MenuNetworkDiagnostics", resourceCulture);
            }
        }
        
        public static string MenuNewChatRoom {
            get {
                return ResourceManager.GetString("MenuNewChatRoom", resourceCulture);
            }
        }
        
        public static string MenuNewContact {
            get {
                return ResourceManager.GetString("MenuNewContact", resourceCulture);
            }
        }
        
        public static string MenuNewGroupMessage {
            get {
                return ResourceManager.GetString("MenuNewGroupMessage", resourceCulture);
            }
        }
        
        public static string MenuOpenChatRoom {
            get {
                return ResourceManager.GetString("MenuOpenChatRoom", resourceCulture);
            }
        }
        
        public static string MenuPaste {
            get {
                return ResourceManager.GetString("MenuPaste", resourceCulture);
            }
        }
        
        public static string MenuReleaseNote {
            get {
                return ResourceManager.GetString("MenuReleaseNote", resourceCulture);
            }
        }
        
        public static string MenuScheduleAMeeting {
            get {
                return ResourceManager.GetString("MenuScheduleAMeeting", resourceCulture);
            }
        }
        
        public static string MenuScheduleMeeting {
            get {
                return ResourceManager.GetString("MenuScheduleMeeting", resourceCulture);
            }
        }
        
        public static string MenuSendFeedback {
            get {
                return ResourceManager.GetString("MenuSendFeedback", resourceCulture);
            }
        }
        
        public static string MenuSettings {
            get {
                return ResourceManager.GetString("MenuSettings", resourceCulture);
            }
        }
        
        public static string MenuSignOut {
            get {
                return ResourceManager.GetString("MenuSignOut", resourceCulture);
            }
        }
        
        public static string MenuStartAnInstantMeeting {
            get {
                return ResourceManager.GetString("MenuStartAnInstantMeeting", resourceCulture);
            }
        }
        
        public static string MenuStartInstantMeeting {
            get {
                return ResourceManager.GetString("MenuStartInstantMeeting", resourceCulture);
            }
        }
        
        public static string MessageAllDisabledBody {
            get {
                return ResourceManager.GetString("MessageAllDisabledBody", resourceCulture);
            }
        }
        
        public static string MessageAllDisabledTitle {
            get {
                return ResourceManager.GetString("MessageAllDisabledTitle", resourceCulture);
            }
        }
        
        public static string MessageNotificationDisplayBehavior_OnMessageChanged__0__mentioned_you_in__1_ {
            get {
                return ResourceManager.GetString("MessageNotificationDisplayBehavior_OnMessageChanged__0__mentioned_you_in__1_", resourceCulture);
            }
        }
        
        public static string MessageNotificationDisplayBehavior_OnMessageChanged__0__mentioned_you_in__1_2 {
            get {
                return ResourceManager.GetString("MessageNotificationDisplayBehavior_OnMessageChanged__0__mentioned_you_in__1_2", resourceCulture);
            }
        }
        
        public static string MessageResultConverter_Convert__0___Messages_Found {
            get {
                return ResourceManager.GetString("MessageResultConverter_Convert__0___Messages_Found", resourceCulture);
            }
        }
        
        public static string MessageResultConverter_Convert__1_Message_Found {
            get {
                return ResourceManager.GetString("MessageResultConverter_Convert__1_Message_Found", resourceCulture);
            }
        }
        
        public static string MessageResultConverter_Convert__Messages_Found {
            get {
                return ResourceManager.GetString("MessageResultConverter_Convert__Messages_Found", resourceCulture);
            }
        }
        
        public static string MessageSearchBox_ToolTip {
            get {
                return ResourceManager.GetString("MessageSearchBox_ToolTip", resourceCulture);
            }
        }
        
        public static string MessageSearchControl_CONTACT_MODIFIER {
            get {
                return ResourceManager.GetString("MessageSearchControl_CONTACT_MODIFIER", resourceCulture);
            }
        }
        
        public static string MessageSearchControl_ROOM_MODIFIER {
            get {
                return ResourceManager.GetString("MessageSearchControl_ROOM_MODIFIER", resourceCulture);
            }
        }
        
        public static string MessageSearchControl_Search {
            get {
                return ResourceManager.GetString("MessageSearchControl_Search", resourceCulture);
            }
        }
        
        public static string MessageSizeTooLargeHeader {
            get {
                return ResourceManager.GetString("MessageSizeTooLargeHeader", resourceCulture);
            }
        }
        
        public static string MessageSizeTooLargeTitle {
            get {
                return ResourceManager.GetString("MessageSizeTooLargeTitle", resourceCulture);
            }
        }
        
        public static string MessedUpConfigGoToCUsersUserAppdataLocalEvmevoStage {
            get {
                return ResourceManager.GetString("MessedUpConfigGoToCUsersUserAppdataLocalEvmevoStage", resourceCulture);
            }
        }
        
        public static string MetricsFiveSecLoss {
            get {
                return ResourceManager.GetString("MetricsFiveSecLoss", resourceCulture);
            }
        }
        
        public static string MetricsOneSecLoss {
            get {
                return ResourceManager.GetString("MetricsOneSecLoss", resourceCulture);
            }
        }
        
        public static string MetricsRatingBad {
            get {
                return ResourceManager.GetString("MetricsRatingBad", resourceCulture);
            }
        }
        
        public static string MetricsRatingGood {
            get {
                return ResourceManager.GetString("MetricsRatingGood", resourceCulture);
            }
        }
        
        public static string MetricsRatingOK {
            get {
                return ResourceManager.GetString("MetricsRatingOK", resourceCulture);
            }
        }
        
        public static string MetricsRatingPoor {
            get {
                return ResourceManager.GetString("MetricsRatingPoor", resourceCulture);
            }
        }
        
        public static string MetricsTooltipHeader_Audio {
            get {
                return ResourceManager.GetString("MetricsTooltipHeader_Audio", resourceCulture);
            }
        }
        
        public static string MetricsTooltipHeader_Rating {
            get {
                return ResourceManager.GetString("MetricsTooltipHeader_Rating", resourceCulture);
            }
        }
        
        public static string MetricsTooltipHeader_UpDown {
            get {
                return ResourceManager.GetString("MetricsTooltipHeader_UpDown", resourceCulture);
            }
        }
        
        public static string MicAndSpeakers {
            get {
                return ResourceManager.GetString("MicAndSpeakers", resourceCulture);
            }
        }
        
        public static string MicColon {
            get {
                return ResourceManager.GetString("MicColon", resourceCulture);
            }
        }
        
        public static string MicOrSpeakers {
            get {
                return ResourceManager.GetString("MicOrSpeakers", resourceCulture);
            }
        }
        
        public static string ModeratedMeeting {
            get {
                return ResourceManager.GetString("ModeratedMeeting", resourceCulture);
            }
        }
        
        public static string ModeratedMeeting_PasscodeWarning {
            get {
                return ResourceManager.GetString("ModeratedMeeting_PasscodeWarning", resourceCulture);
            }
        }
        
        public static string ModeratedMeetingPasscode_Heading {
            get {
                return ResourceManager.GetString("ModeratedMeetingPasscode_Heading", resourceCulture);
            }
        }
        
        public static string ModeratedMeetingPasscode_Title {
            get {
                return ResourceManager.GetString("ModeratedMeetingPasscode_Title", resourceCulture);
            }
        }
        
        public static string Moderator {
            get {
                return ResourceManager.GetString("Moderator", resourceCulture);
            }
        }
        
        public static string ModeratorSucess {
            get {
                return ResourceManager.GetString("ModeratorSucess", resourceCulture);
            }
        }
        
        public static string MuteAllOthers {
            get {
                return ResourceManager.GetString("MuteAllOthers", resourceCulture);
            }
        }
        
        public static string MuteMyMicrophone {
            get {
                return ResourceManager.GetString("MuteMyMicrophone", resourceCulture);
            }
        }
        
        public static string MuteMyMicrophoneRNYouAreExperiencingPoorInternetConnectivity {
            get {
                return ResourceManager.GetString("MuteMyMicrophoneRNYouAreExperiencingPoorInternetConnectivity", resourceCulture);
            }
        }
        
        public static string MyContacts {
            get {
                return ResourceManager.GetString("MyContacts", resourceCulture);
            }
        }
        
        public static string NameColon {
            get {
                return ResourceManager.GetString("NameColon", resourceCulture);
            }
        }
        
        public static string NeedHelp {
            get {
                return ResourceManager.GetString("NeedHelp", resourceCulture);
            }
        }
        
        public static string NetworkDiagnosticViewModel_ContactSupport_Evmevo_Network_Diagnostics {
            get {
                return ResourceManager.GetString("NetworkDiagnosticViewModel_ContactSupport_Evmevo_Network_Diagnostics", resourceCulture);
            }
        }
        
        public static string NetworkDiagnosticViewModel_GenerateBody_ {
            get {
                return ResourceManager.GetString("NetworkDiagnosticViewModel_GenerateBody_", resourceCulture);
            }
        }
        
        public static string NetworkDiagnosticViewModel_SetProperties_Running_Diagnostics {
            get {
                return ResourceManager.GetString("NetworkDiagnosticViewModel_SetProperties_Running_Diagnostics", resourceCulture);
            }
        }
        
        public static string NetworkResult_DisplayService_Checking_network {
            get {
                return ResourceManager.GetString("NetworkResult_DisplayService_Checking_network", resourceCulture);
            }
        }
        
        public static string NewCallNotificationViewModel_ResolveClick_Decline {
            get {
                return ResourceManager.GetString("NewCallNotificationViewModel_ResolveClick_Decline", resourceCulture);
            }
        }
        
        public static string NewCallNotificationViewModel_ResolveClick_Join {
            get {
                return ResourceManager.GetString("NewCallNotificationViewModel_ResolveClick_Join", resourceCulture);
            }
        }
        
        public static string NewCallNotificationViewModel_ResolveClick_Late {
            get {
                return ResourceManager.GetString("NewCallNotificationViewModel_ResolveClick_Late", resourceCulture);
            }
        }
        
        public static string NewMentionNotificationViewModel_Content__0__mentioned_you_in__1____2_ {
            get {
                return ResourceManager.GetString("NewMentionNotificationViewModel_Content__0__mentioned_you_in__1____2_", resourceCulture);
            }
        }
        
        public static string NewModerator {
            get {
                return ResourceManager.GetString("NewModerator", resourceCulture);
            }
        }
        
        public static string NoAnswer {
            get {
                return ResourceManager.GetString("NoAnswer", resourceCulture);
            }
        }
        
        public static string Notification_mute_option_description_Full {
            get {
                return ResourceManager.GetString("Notification_mute_option_description_Full", resourceCulture);
            }
        }
        
        public static string Notification_mute_option_description_Mute {
            get {
                return ResourceManager.GetString("Notification_mute_option_description_Mute", resourceCulture);
            }
        }
        
        public static string Notification_mute_option_description_Normal {
            get {
                return ResourceManager.GetString("Notification_mute_option_description_Normal", resourceCulture);
            }
        }
        
        public static string Notification_mute_option_Full {
            get {
                return ResourceManager.GetString("Notification_mute_option_Full", resourceCulture);
            }
        }
        
        public static string Notification_mute_option_Mute {
            get {
                return ResourceManager.GetString("Notification_mute_option_Mute", resourceCulture);
            }
        }
        
        public static string Notification_mute_option_Normal {
            get {
                return ResourceManager.GetString("Notification_mute_option_Normal", resourceCulture);
            }
        }
        
        public static string Notification_settings {
            get {
                return ResourceManager.GetString("Notification_settings", resourceCulture);
            }
        }
        
        public static string Notification_settings_for_room {
            get {
                return ResourceManager.GetString("Notification_settings_for_room", resourceCulture);
            }
        }
        
        public static string Notification_settings_full {
            get {
                return ResourceManager.GetString("Notification_settings_full", resourceCulture);
            }
        }
        
        public static string Notification_settings_mute {
            get {
                return ResourceManager.GetString("Notification_settings_mute", resourceCulture);
            }
        }
        
        public static string Notification_settings_normal {
            get {
                return ResourceManager.GetString("Notification_settings_normal", resourceCulture);
            }
        }
        
        public static string Notifications_Mute {
            get {
                return ResourceManager.GetString("Notifications_Mute", resourceCulture);
            }
        }
        
        public static string Notifications_Unmute {
            get {
                return ResourceManager.GetString("Notifications_Unmute", resourceCulture);
            }
        }
        
        public static string OfflineReplay_content_and {
            get {
                return ResourceManager.GetString("OfflineReplay_content_and", resourceCulture);
            }
        }
        
        public static string OfflineReplay_content_messages {
            get {
                return ResourceManager.GetString("OfflineReplay_content_messages", resourceCulture);
            }
        }
        
        public static string OfflineReplay_content_room_mentions {
            get {
                return ResourceManager.GetString("OfflineReplay_content_room_mentions", resourceCulture);
            }
        }
        
        public static string OfflineReplay_content_room_messages {
            get {
                return ResourceManager.GetString("OfflineReplay_content_room_messages", resourceCulture);
            }
        }
        
        public static string OfflineReplay_content_you_have {
            get {
                return ResourceManager.GetString("OfflineReplay_content_you_have", resourceCulture);
            }
        }
        
        public static string OfflineReplay_unread_messages {
            get {
                return ResourceManager.GetString("OfflineReplay_unread_messages", resourceCulture);
            }
        }
        
        public static string OkButton {
            get {
                return ResourceManager.GetString("OkButton", resourceCulture);
            }
        }
        
        public static string OnePerson {
            get {
                return ResourceManager.GetString("OnePerson", resourceCulture);
            }
        }
        
        public static string OneTimeMeetingID {
            get {
                return ResourceManager.GetString("OneTimeMeetingID", resourceCulture);
            }
        }
        
        public static string OngoingCall {
            get {
                return ResourceManager.GetString("OngoingCall", resourceCulture);
            }
        }
        
        public static string OrganizerToStringConverter_Convert__s {
            get {
                return ResourceManager.GetString("OrganizerToStringConverter_Convert__s", resourceCulture);
            }
        }
        
        public static string OrganizerToStringConverter_Convert_My {
            get {
                return ResourceManager.GetString("OrganizerToStringConverter_Convert_My", resourceCulture);
            }
        }
        
        public static string OrSignInWith {
            get {
                return ResourceManager.GetString("OrSignInWith", resourceCulture);
            }
        }
        
        public static string Other {
            get {
                return ResourceManager.GetString("Other", resourceCulture);
            }
        }
        
        public static string OtherAttendees {
            get {
                return ResourceManager.GetString("OtherAttendees", resourceCulture);
            }
        }
        
        public static string OutgoingCall {
            get {
                return ResourceManager.GetString("OutgoingCall", resourceCulture);
            }
        }
        
        public static string OutgoingCallPopup_Call {
            get {
                return ResourceManager.GetString("OutgoingCallPopup_Call", resourceCulture);
            }
        }
        
        public static string OutgoingCallPopup_Calling {
            get {
                return ResourceManager.GetString("OutgoingCallPopup_Calling", resourceCulture);
            }
        }
        
        public static string OutgoingCallViewModel_Meeting____Declined {
            get {
                return ResourceManager.GetString("OutgoingCallViewModel_Meeting____Declined", resourceCulture);
            }
        }
        
        public static string OutlookCalendar {
            get {
                return ResourceManager.GetString("OutlookCalendar", resourceCulture);
            }
        }
        
        public static string ParticipantsWillSeeYourName {
            get {
                return ResourceManager.GetString("ParticipantsWillSeeYourName", resourceCulture);
            }
        }
        
        public static string Passcode {
            get {
                return ResourceManager.GetString("Passcode", resourceCulture);
            }
        }
        
        public static string PasswordNotSecureMessage {
            get {
                return ResourceManager.GetString("PasswordNotSecureMessage", resourceCulture);
            }
        }
        
        public static string PasswordNotSecureTitle {
            get {
                return ResourceManager.GetString("PasswordNotSecureTitle", resourceCulture);
            }
        }
        
        public static string PasswordRequiredViewModel_ShowVerifyFailedDialog_Check_the_email_address_and_password_combination_and_try_again {
            get {
                return ResourceManager.GetString("PasswordRequiredViewModel_ShowVerifyFailedDialog_Check_the_email_address_and_password_combination_and_try_again", resourceCulture);
            }
        }
        
        public static string PasswordRequiredViewModel_ShowVerifyFailedDialog_OK {
            get {
                return ResourceManager.GetString("PasswordRequiredViewModel_ShowVerifyFailedDialog_OK", resourceCulture);
            }
        }
        
        public static string PasswordRequiredViewModel_ShowVerifyFailedDialog_Sign_in_Failed {
            get {
                return ResourceManager.GetString("PasswordRequiredViewModel_ShowVerifyFailedDialog_Sign_in_Failed", resourceCulture);
            }
        }
        
        public static string PasswordSecureLength {
            get {
                return ResourceManager.GetString("PasswordSecureLength", resourceCulture);
            }
        }
        
        public static string PasswordSecureLowercase {
            get {
                return ResourceManager.GetString("PasswordSecureLowercase", resourceCulture);
            }
        }
        
        public static string PasswordSecureNumber {
            get {
                return ResourceManager.GetString("PasswordSecureNumber", resourceCulture);
            }
        }
        
        public static string PasswordSecureSpecialCharacter {
            get {
                return ResourceManager.GetString("PasswordSecureSpecialCharacter", resourceCulture);
            }
        }
        
        public static string PasswordSecureUppercase {
            get {
                return ResourceManager.GetString("PasswordSecureUppercase", resourceCulture);
            }
        }
        
        public static string PaywallSettingHelper_ShowPaywallSettingDisabledDialog_Evmevo_Pro_Required {
            get {
                return ResourceManager.GetString("PaywallSettingHelper_ShowPaywallSettingDisabledDialog_Evmevo_Pro_Required", resourceCulture);
            }
        }
        
        public static string PaywallSettingHelper_ShowPaywallSettingDisabledDialog_Cancel {
            get {
                return ResourceManager.GetString("PaywallSettingHelper_ShowPaywallSettingDisabledDialog_Cancel", resourceCulture);
            }
        }
        
        public static string PaywallSettingHelper_ShowPaywallSettingDisabledDialog_Contact_Sales {
            get {
                return ResourceManager.GetString("PaywallSettingHelper_ShowPaywallSettingDisabledDialog_Contact_Sales", resourceCulture);
            }
        }
        
        public static string PaywallSettingHelper_ShowPaywallSettingDisabledDialog_Ok {
            get {
                return ResourceManager.GetString("PaywallSettingHelper_ShowPaywallSettingDisabledDialog_Ok", resourceCulture);
            }
        }
        
        public static string PendingHyphen {
            get {
                return ResourceManager.GetString("PendingHyphen", resourceCulture);
            }
        }
        
        public static string PenView_EnterModeratorPasscode {
            get {
                return ResourceManager.GetString("PenView_EnterModeratorPasscode", resourceCulture);
            }
        }
        
        public static string PenView_MeetingTitle {
            get {
                return ResourceManager.GetString("PenView_MeetingTitle", resourceCulture);
            }
        }
        
        public static string PenView_Organizer {
            get {
                return ResourceManager.GetString("PenView_Organizer", resourceCulture);
            }
        }
        
        public static string PenView_Please_Wait {
            get {
                return ResourceManager.GetString("PenView_Please_Wait", resourceCulture);
            }
        }
        
        public static string PersonalizedLink_EvmevoProRequired {
            get {
                return ResourceManager.GetString("PersonalizedLink_EvmevoProRequired", resourceCulture);
            }
        }
        
        public static string PersonalizedLink_ChangedErr {
            get {
                return ResourceManager.GetString("PersonalizedLink_ChangedErr", resourceCulture);
            }
        }
        
        public static string PersonalizedLink_ChangeErrString {
            get {
                return ResourceManager.GetString("PersonalizedLink_ChangeErrString", resourceCulture);
            }
        }
        
        public static string PersonalizedLink_ErrConfBridge {
            get {
                return ResourceManager.GetString("PersonalizedLink_ErrConfBridge", resourceCulture);
            }
        }
        
        public static string PersonalizedLink_ErrNotAvailable {
            get {
                return ResourceManager.GetString("PersonalizedLink_ErrNotAvailable", resourceCulture);
            }
        }
        
        public static string PersonalizedLink_ErrNotAvailableString {
            get {
                return ResourceManager.GetString("PersonalizedLink_ErrNotAvailableString", resourceCulture);
            }
        }
        
        public static string PersonalizedLink_INVALID_LINK_MESSAGE {
            get {
                return ResourceManager.GetString("PersonalizedLink_INVALID_LINK_MESSAGE", resourceCulture);
            }
        }
        
        public static string PersonalizedLink_Invalid_Title {
            get {
                return ResourceManager.GetString("PersonalizedLink_Invalid_Title", resourceCulture);
            }
        }
    }
}
