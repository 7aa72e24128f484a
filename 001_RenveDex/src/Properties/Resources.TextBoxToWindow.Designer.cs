namespace RenveDex.Properties {
    using System;
    
    
    public partial class Resources {
        
        public static string TextBoxCreateAccount {
            get {
                return ResourceManager.GetString("TextBoxCreateAccount", resourceCulture);
            }
        }
        
        public static string TextBoxDevSettings {
            get {
                return ResourceManager.GetString("TextBoxDevSettings", resourceCulture);
            }
        }
        
        public static string TextBoxDropped {
            get {
                return ResourceManager.GetString("TextBoxDropped", resourceCulture);
            }
        }
        
        public static string TextBoxFROM {
            get {
                return ResourceManager.GetString("TextBoxFROM", resourceCulture);
            }
        }
        
        public static string TextBoxInternationalDialIns {
            get {
                return ResourceManager.GetString("TextBoxInternationalDialIns", resourceCulture);
            }
        }
        
        public static string TextBoxInviteOthers {
            get {
                return ResourceManager.GetString("TextBoxInviteOthers", resourceCulture);
            }
        }
        
        public static string TextBoxMessage {
            get {
                return ResourceManager.GetString("TextBoxMessage", resourceCulture);
            }
        }
        
        public static string TextBoxNotPresent {
            get {
                return ResourceManager.GetString("TextBoxNotPresent", resourceCulture);
            }
        }
        
        public static string TextBoxPresent {
            get {
                return ResourceManager.GetString("TextBoxPresent", resourceCulture);
            }
        }
        
        public static string TextBoxSearch {
            get {
                return ResourceManager.GetString("TextBoxSearch", resourceCulture);
            }
        }
        
        public static string TextBoxSelectTheMeetingType {
            get {
                return ResourceManager.GetString("TextBoxSelectTheMeetingType", resourceCulture);
            }
        }
        
        public static string TextBoxUnableToConnectToVideoServer {
            get {
                return ResourceManager.GetString("TextBoxUnableToConnectToVideoServer", resourceCulture);
            }
        }
        
        public static string TextBoxWebcamColon {
            get {
                return ResourceManager.GetString("TextBoxWebcamColon", resourceCulture);
            }
        }
        
        public static string TextMessage_Delivered {
            get {
                return ResourceManager.GetString("TextMessage_Delivered", resourceCulture);
            }
        }
        
        public static string TextMessage_Read {
            get {
                return ResourceManager.GetString("TextMessage_Read", resourceCulture);
            }
        }
        
        public static string TextMessage_Sending {
            get {
                return ResourceManager.GetString("TextMessage_Sending", resourceCulture);
            }
        }
        
        public static string TextMessage_Sent {
            get {
                return ResourceManager.GetString("TextMessage_Sent", resourceCulture);
            }
        }
        
        public static string TheEvmevoAddInForMicrosoftOutlookMakesSchedulingMeetings {
            get {
                return ResourceManager.GetString("TheEvmevoAddInForMicrosoftOutlookMakesSchedulingMeetings", resourceCulture);
            }
        }
        
        public static string TheMeetingWillTakePlaceIn {
            get {
                return ResourceManager.GetString("TheMeetingWillTakePlaceIn", resourceCulture);
            }
        }
        
        public static string TheMeetingWillTakePlaceInRun {
            get {
                return ResourceManager.GetString("TheMeetingWillTakePlaceInRun", resourceCulture);
            }
        }
        
        public static string ThirdPartyLicenses {
            get {
                return ResourceManager.GetString("ThirdPartyLicenses", resourceCulture);
            }
        }
        
        public static string ThisIsAConferenceRoomComputer {
            get {
                return ResourceManager.GetString("ThisIsAConferenceRoomComputer", resourceCulture);
            }
        }
        
        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        public static string TitleAddContact {
            get {
                return ResourceManager.GetString("TitleAddContact", resourceCulture);
            }
        }
        
        public static string TitleAudioAndVideoSettings {
            get {
                return ResourceManager.GetString("TitleAudioAndVideoSettings", resourceCulture);
            }
        }
        
        public static string TitleCallFeedback {
            get {
                return ResourceManager.GetString("TitleCallFeedback", resourceCulture);
            }
        }
        
        public static string TitleContactCustomerCare {
            get {
                return ResourceManager.GetString("TitleContactCustomerCare", resourceCulture);
            }
        }
        
        public static string TitleCreateNewChatRoom {
            get {
                return ResourceManager.GetString("TitleCreateNewChatRoom", resourceCulture);
            }
        }
        
        public static string TitleDeleteContact {
            get {
                return ResourceManager.GetString("TitleDeleteContact", resourceCulture);
            }
        }
        
        public static string TitleEnterEmail {
            get {
                return ResourceManager.GetString("TitleEnterEmail", resourceCulture);
            }
        }
        
        public static string TitleGetEvmevoMobile {
            get {
                return ResourceManager.GetString("TitleGetEvmevoMobile", resourceCulture);
            }
        }
        
        public static string TitleJoinMeeting {
            get {
                return ResourceManager.GetString("TitleJoinMeeting", resourceCulture);
            }
        }
        
        public static string TitleJoinYourMeeting {
            get {
                return ResourceManager.GetString("TitleJoinYourMeeting", resourceCulture);
            }
        }
        
        public static string TitleMeetingInfo {
            get {
                return ResourceManager.GetString("TitleMeetingInfo", resourceCulture);
            }
        }
        
        public static string TitleNetworkDiagnostics {
            get {
                return ResourceManager.GetString("TitleNetworkDiagnostics", resourceCulture);
            }
        }
        
        public static string TitleOpenChatRoom {
            get {
                return ResourceManager.GetString("TitleOpenChatRoom", resourceCulture);
            }
        }
        
        public static string TitlePasswordRequired {
            get {
                return ResourceManager.GetString("TitlePasswordRequired", resourceCulture);
            }
        }
        
        public static string TitlePeopleYouMayKnow {
            get {
                return ResourceManager.GetString("TitlePeopleYouMayKnow", resourceCulture);
            }
        }
        
        public static string TitleReconnecting {
            get {
                return ResourceManager.GetString("TitleReconnecting", resourceCulture);
            }
        }
        
        public static string TitleSavingAttachment {
            get {
                return ResourceManager.GetString("TitleSavingAttachment", resourceCulture);
            }
        }
        
        public static string TitleScheduleMeeting {
            get {
                return ResourceManager.GetString("TitleScheduleMeeting", resourceCulture);
            }
        }
        
        public static string TitleSchedulingMeeting {
            get {
                return ResourceManager.GetString("TitleSchedulingMeeting", resourceCulture);
            }
        }
        
        public static string TitleScreenShareAvailable {
            get {
                return ResourceManager.GetString("TitleScreenShareAvailable", resourceCulture);
            }
        }
        
        public static string TitleSendCallTones {
            get {
                return ResourceManager.GetString("TitleSendCallTones", resourceCulture);
            }
        }
        
        public static string TitleSendFeedback {
            get {
                return ResourceManager.GetString("TitleSendFeedback", resourceCulture);
            }
        }
        
        public static string TitleSettings {
            get {
                return ResourceManager.GetString("TitleSettings", resourceCulture);
            }
        }
        
        public static string TitleSignIn {
            get {
                return ResourceManager.GetString("TitleSignIn", resourceCulture);
            }
        }
        
        public static string TitleVideo {
            get {
                return ResourceManager.GetString("TitleVideo", resourceCulture);
            }
        }
        
        public static string ToColon {
            get {
                return ResourceManager.GetString("ToColon", resourceCulture);
            }
        }
        
        public static string ToDownloads {
            get {
                return ResourceManager.GetString("ToDownloads", resourceCulture);
            }
        }
        
        public static string ToFinishCreatingYourAccount {
            get {
                return ResourceManager.GetString("ToFinishCreatingYourAccount", resourceCulture);
            }
        }
        
        public static string ToJoinTheCallFromYourPhone {
            get {
                return ResourceManager.GetString("ToJoinTheCallFromYourPhone", resourceCulture);
            }
        }
        
        public static string TollFree {
            get {
                return ResourceManager.GetString("TollFree", resourceCulture);
            }
        }
        
        public static string TonesSent {
            get {
                return ResourceManager.GetString("TonesSent", resourceCulture);
            }
        }
        
        public static string TonesSentFailed {
            get {
                return ResourceManager.GetString("TonesSentFailed", resourceCulture);
            }
        }
        
        public static string ToolTip_AddANewContact {
            get {
                return ResourceManager.GetString("ToolTip_AddANewContact", resourceCulture);
            }
        }
        
        public static string ToolTip_ConversationSettings {
            get {
                return ResourceManager.GetString("ToolTip_ConversationSettings", resourceCulture);
            }
        }
        
        public static string ToolTipAdditionalActions {
            get {
                return ResourceManager.GetString("ToolTipAdditionalActions", resourceCulture);
            }
        }
        
        public static string ToolTipAttachAFile {
            get {
                return ResourceManager.GetString("ToolTipAttachAFile", resourceCulture);
            }
        }
        
        public static string ToolTipCallAContact {
            get {
                return ResourceManager.GetString("ToolTipCallAContact", resourceCulture);
            }
        }
        
        public static string ToolTipChangeAudioVideoOrMeetingSettings {
            get {
                return ResourceManager.GetString("ToolTipChangeAudioVideoOrMeetingSettings", resourceCulture);
            }
        }
        
        public static string ToolTipChatRoomAdministrator {
            get {
                return ResourceManager.GetString("ToolTipChatRoomAdministrator", resourceCulture);
            }
        }
        
        public static string ToolTipClickToViewChatMessages {
            get {
                return ResourceManager.GetString("ToolTipClickToViewChatMessages", resourceCulture);
            }
        }
        
        public static string ToolTipClose {
            get {
                return ResourceManager.GetString("ToolTipClose", resourceCulture);
            }
        }
        
        public static string ToolTipCopyToClipboard {
            get {
                return ResourceManager.GetString("ToolTipCopyToClipboard", resourceCulture);
            }
        }
        
        public static string ToolTipCopyYourPersonalizedLinkToTheClipboard {
            get {
                return ResourceManager.GetString("ToolTipCopyYourPersonalizedLinkToTheClipboard", resourceCulture);
            }
        }
        
        public static string ToolTipDeleteYourPersonalizedLink {
            get {
                return ResourceManager.GetString("ToolTipDeleteYourPersonalizedLink", resourceCulture);
            }
        }
        
        public static string ToolTipDisableEventMode {
            get {
                return ResourceManager.GetString("ToolTipDisableEventMode", resourceCulture);
            }
        }
        
        public static string ToolTipEditYourPersonalizedLink {
            get {
                return ResourceManager.GetString("ToolTipEditYourPersonalizedLink", resourceCulture);
            }
        }
        
        public static string ToolTipEnableEventMode {
            get {
                return ResourceManager.GetString("ToolTipEnableEventMode", resourceCulture);
            }
        }
        
        public static string ToolTipEnableMicAndSpeakers {
            get {
                return ResourceManager.GetString("ToolTipEnableMicAndSpeakers", resourceCulture);
            }
        }
        
        public static string ToolTipEndThisCall {
            get {
                return ResourceManager.GetString("ToolTipEndThisCall", resourceCulture);
            }
        }
        
        public static string ToolTipEndThisMeeting {
            get {
                return ResourceManager.GetString("ToolTipEndThisMeeting", resourceCulture);
            }
        }
        
        public static string ToolTipEnterFullScreenMode {
            get {
                return ResourceManager.GetString("ToolTipEnterFullScreenMode", resourceCulture);
            }
        }
        
        public static string ToolTipExitFullScreenMode {
            get {
                return ResourceManager.GetString("ToolTipExitFullScreenMode", resourceCulture);
            }
        }
        
        public static string ToolTipHidden {
            get {
                return ResourceManager.GetString("ToolTipHidden", resourceCulture);
            }
        }
        
        public static string ToolTipInviteOthersToTheMeeting {
            get {
                return ResourceManager.GetString("ToolTipInviteOthersToTheMeeting", resourceCulture);
            }
        }
        
        public static string ToolTipJoinAnExistingOrUpcomingMeeting {
            get {
                return ResourceManager.GetString("ToolTipJoinAnExistingOrUpcomingMeeting", resourceCulture);
            }
        }
        
        public static string ToolTipJoinTheMeeting {
            get {
                return ResourceManager.GetString("ToolTipJoinTheMeeting", resourceCulture);
            }
        }
        
        public static string ToolTipKeypad {
            get {
                return ResourceManager.GetString("ToolTipKeypad", resourceCulture);
            }
        }
        
        public static string ToolTipLockTheMeeting {
            get {
                return ResourceManager.GetString("ToolTipLockTheMeeting", resourceCulture);
            }
        }
        
        public static string ToolTipMeetingID {
            get {
                return ResourceManager.GetString("ToolTipMeetingID", resourceCulture);
            }
        }
        
        public static string ToolTipMeetingInfo {
            get {
                return ResourceManager.GetString("ToolTipMeetingInfo", resourceCulture);
            }
        }
        
        public static string ToolTipMeetingIsBeingRecorded {
            get {
                return ResourceManager.GetString("ToolTipMeetingIsBeingRecorded", resourceCulture);
            }
        }
        
        public static string ToolTipMeetingIsLocked {
            get {
                return ResourceManager.GetString("ToolTipMeetingIsLocked", resourceCulture);
            }
        }
        
        public static string ToolTipMentionSomeoneInMyMessage {
            get {
                return ResourceManager.GetString("ToolTipMentionSomeoneInMyMessage", resourceCulture);
            }
        }
        
        public static string ToolTipMessageAContact {
            get {
                return ResourceManager.GetString("ToolTipMessageAContact", resourceCulture);
            }
        }
        
        public static string ToolTipMuteMyMicrophone {
            get {
                return ResourceManager.GetString("ToolTipMuteMyMicrophone", resourceCulture);
            }
        }
        
        public static string ToolTipMuteMyMicrophoneRNYouAreExperiencingPoorInternetConnectivity {
            get {
                return ResourceManager.GetString("ToolTipMuteMyMicrophoneRNYouAreExperiencingPoorInternetConnectivity", resourceCulture);
            }
        }
        
        public static string ToolTipMuteMyPhone {
            get {
                return ResourceManager.GetString("ToolTipMuteMyPhone", resourceCulture);
            }
        }
        
        public static string ToolTipMuteOrUnmuteAttendees {
            get {
                return ResourceManager.GetString("ToolTipMuteOrUnmuteAttendees", resourceCulture);
            }
        }
        
        public static string ToolTipMyMicStatusUnmuteDisabled {
            get {
                return ResourceManager.GetString("ToolTipMyMicStatusUnmuteDisabled", resourceCulture);
            }
        }
        
        public static string ToolTipMyScreenIsBeingShared {
            get {
                return ResourceManager.GetString("ToolTipMyScreenIsBeingShared", resourceCulture);
            }
        }
        
        public static string ToolTipOpenAChatRoom {
            get {
                return ResourceManager.GetString("ToolTipOpenAChatRoom", resourceCulture);
            }
        }
        
        public static string ToolTipPresenter {
            get {
                return ResourceManager.GetString("ToolTipPresenter", resourceCulture);
            }
        }
        
        public static string ToolTipRecordTheMeeting {
            get {
                return ResourceManager.GetString("ToolTipRecordTheMeeting", resourceCulture);
            }
        }
        
        public static string ToolTipRemoveSuggestedContact {
            get {
                return ResourceManager.GetString("ToolTipRemoveSuggestedContact", resourceCulture);
            }
        }
        
        public static string ToolTipRemoveTheFileAttachment {
            get {
                return ResourceManager.GetString("ToolTipRemoveTheFileAttachment", resourceCulture);
            }
        }
        
        public static string ToolTipReturnToMeeting {
            get {
                return ResourceManager.GetString("ToolTipReturnToMeeting", resourceCulture);
            }
        }
        
        public static string ToolTipReturnToThisMeeting {
            get {
                return ResourceManager.GetString("ToolTipReturnToThisMeeting", resourceCulture);
            }
        }
        
        public static string ToolTipRoomSettings {
            get {
                return ResourceManager.GetString("ToolTipRoomSettings", resourceCulture);
            }
        }
        
        public static string ToolTipSelectPeopleToCall {
            get {
                return ResourceManager.GetString("ToolTipSelectPeopleToCall", resourceCulture);
            }
        }
        
        public static string ToolTipShareMyScreen {
            get {
                return ResourceManager.GetString("ToolTipShareMyScreen", resourceCulture);
            }
        }
        
        public static string ToolTipSharingScreen {
            get {
                return ResourceManager.GetString("ToolTipSharingScreen", resourceCulture);
            }
        }
        
        public static string ToolTipSharingVideo {
            get {
                return ResourceManager.GetString("ToolTipSharingVideo", resourceCulture);
            }
        }
        
        public static string ToolTipStartANewUnscheduledMeetingNow {
            get {
                return ResourceManager.GetString("ToolTipStartANewUnscheduledMeetingNow", resourceCulture);
            }
        }
        
        public static string ToolTipStartMyWebcam {
            get {
                return ResourceManager.GetString("ToolTipStartMyWebcam", resourceCulture);
            }
        }
        
        public static string ToolTipStopMyWebcam {
            get {
                return ResourceManager.GetString("ToolTipStopMyWebcam", resourceCulture);
            }
        }
        
        public static string ToolTipStopRecordingTheMeeting {
            get {
                return ResourceManager.GetString("ToolTipStopRecordingTheMeeting", resourceCulture);
            }
        }
        
        public static string ToolTipStopSharingMyScreen {
            get {
                return ResourceManager.GetString("ToolTipStopSharingMyScreen", resourceCulture);
            }
        }
        
        public static string TooltipStopSharingScreenControl {
            get {
                return ResourceManager.GetString("TooltipStopSharingScreenControl", resourceCulture);
            }
        }
        
        public static string ToolTipUnlockTheMeeting {
            get {
                return ResourceManager.GetString("ToolTipUnlockTheMeeting", resourceCulture);
            }
        }
        
        public static string ToolTipUnmuteMyMicrophone {
            get {
                return ResourceManager.GetString("ToolTipUnmuteMyMicrophone", resourceCulture);
            }
        }
        
        public static string ToolTipUnmuteMyMicrophoneEventMode {
            get {
                return ResourceManager.GetString("ToolTipUnmuteMyMicrophoneEventMode", resourceCulture);
            }
        }
        
        public static string ToolTipUnmuteMyPhone {
            get {
                return ResourceManager.GetString("ToolTipUnmuteMyPhone", resourceCulture);
            }
        }
        
        public static string ToolTipUnmuteNotPossible {
            get {
                return ResourceManager.GetString("ToolTipUnmuteNotPossible", resourceCulture);
            }
        }
        
        public static string ToolTipViewCommonTasks {
            get {
                return ResourceManager.GetString("ToolTipViewCommonTasks", resourceCulture);
            }
        }
        
        public static string ToolTipViewingScreen {
            get {
                return ResourceManager.GetString("ToolTipViewingScreen", resourceCulture);
            }
        }
        
        public static string ToolTipYourPersonalizedLink {
            get {
                return ResourceManager.GetString("ToolTipYourPersonalizedLink", resourceCulture);
            }
        }
        
        public static string ToScheduleAMeetingAndHaveEvmevoCallAllThe {
            get {
                return ResourceManager.GetString("ToScheduleAMeetingAndHaveEvmevoCallAllThe", resourceCulture);
            }
        }
        
        public static string ToTheListOfMeetingAttendees {
            get {
                return ResourceManager.GetString("ToTheListOfMeetingAttendees", resourceCulture);
            }
        }
        
        public static string TryLater {
            get {
                return ResourceManager.GetString("TryLater", resourceCulture);
            }
        }
        
        public static string TwoPeriodAdd {
            get {
                return ResourceManager.GetString("TwoPeriodAdd", resourceCulture);
            }
        }
        
        public static string UnableToAuth {
            get {
                return ResourceManager.GetString("UnableToAuth", resourceCulture);
            }
        }
        
        public static string UnmuteMyMicrophone {
            get {
                return ResourceManager.GetString("UnmuteMyMicrophone", resourceCulture);
            }
        }
        
        public static string Upgrade_by_meeting {
            get {
                return ResourceManager.GetString("Upgrade_by_meeting", resourceCulture);
            }
        }
        
        public static string Upgrade_cancel {
            get {
                return ResourceManager.GetString("Upgrade_cancel", resourceCulture);
            }
        }
        
        public static string Upgrade_title {
            get {
                return ResourceManager.GetString("Upgrade_title", resourceCulture);
            }
        }
        
        public static string Upgrade_update_and_restart {
            get {
                return ResourceManager.GetString("Upgrade_update_and_restart", resourceCulture);
            }
        }
        
        public static string UseMicAndSpeakers {
            get {
                return ResourceManager.GetString("UseMicAndSpeakers", resourceCulture);
            }
        }
        
        public static string UserAvatar_AddToFavorites {
            get {
                return ResourceManager.GetString("UserAvatar_AddToFavorites", resourceCulture);
            }
        }
        
        public static string UserAvatar_RemoveFromFavorites {
            get {
                return ResourceManager.GetString("UserAvatar_RemoveFromFavorites", resourceCulture);
            }
        }
        
        public static string UserManager_AnonymousLogin_Anonymous_Session_Id_should_not_be_null_ {
            get {
                return ResourceManager.GetString("UserManager_AnonymousLogin_Anonymous_Session_Id_should_not_be_null_", resourceCulture);
            }
        }
        
        public static string UserManager_AnonymousLogin_Anonymous_Session_should_not_be_null_ {
            get {
                return ResourceManager.GetString("UserManager_AnonymousLogin_Anonymous_Session_should_not_be_null_", resourceCulture);
            }
        }
        
        public static string UserManager_AnonymousLogin_Meeting_does_not_have_a_Call_Property__The_meeting_might_not_have_started_yet {
            get {
                return ResourceManager.GetString("UserManager_AnonymousLogin_Meeting_does_not_have_a_Call_Property__The_meeting_might_not_have_started_yet", resourceCulture);
            }
        }
        
        public static string UserManager_AnonymousLogin_Meeting_has_been_ended {
            get {
                return ResourceManager.GetString("UserManager_AnonymousLogin_Meeting_has_been_ended", resourceCulture);
            }
        }
        
        public static string UserManager_AnonymousLogin_Pin_in_use__personalized_PIN_only_ {
            get {
                return ResourceManager.GetString("UserManager_AnonymousLogin_Pin_in_use__personalized_PIN_only_", resourceCulture);
            }
        }
        
        public static string VerifyYourEmailAddresses {
            get {
                return ResourceManager.GetString("VerifyYourEmailAddresses", resourceCulture);
            }
        }
        
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        public static string VideoCaptureDevice_DisplayName___Built_in_ {
            get {
                return ResourceManager.GetString("VideoCaptureDevice_DisplayName___Built_in_", resourceCulture);
            }
        }
        
        public static string VideoToolTipFeature {
            get {
                return ResourceManager.GetString("VideoToolTipFeature", resourceCulture);
            }
        }
        
        public static string VideoToolTipPause {
            get {
                return ResourceManager.GetString("VideoToolTipPause", resourceCulture);
            }
        }
        
        public static string VideoToolTipUnfeature {
            get {
                return ResourceManager.GetString("VideoToolTipUnfeature", resourceCulture);
            }
        }
        
        public static string WaterEnterTone {
            get {
                return ResourceManager.GetString("WaterEnterTone", resourceCulture);
            }
        }
        
        public static string WaterMarkEmailAddress {
            get {
                return ResourceManager.GetString("WaterMarkEmailAddress", resourceCulture);
            }
        }
        
        public static string WaterMarkerCompanyName {
            get {
                return ResourceManager.GetString("WaterMarkerCompanyName", resourceCulture);
            }
        }
        
        public static string WaterMarkerEnterANameForTheChatRoom {
            get {
                return ResourceManager.GetString("WaterMarkerEnterANameForTheChatRoom", resourceCulture);
            }
        }
        
        public static string WaterMarkerExampleJoesMeeting {
            get {
                return ResourceManager.GetString("WaterMarkerExampleJoesMeeting", resourceCulture);
            }
        }
        
        public static string WaterMarkerFirstName {
            get {
                return ResourceManager.GetString("WaterMarkerFirstName", resourceCulture);
            }
        }
        
        public static string WaterMarkerJohnWorkemailCom {
            get {
                return ResourceManager.GetString("WaterMarkerJohnWorkemailCom", resourceCulture);
            }
        }
        
        public static string WaterMarkerLastName {
            get {
                return ResourceManager.GetString("WaterMarkerLastName", resourceCulture);
            }
        }
        
        public static string WaterMarkerMeetingID {
            get {
                return ResourceManager.GetString("WaterMarkerMeetingID", resourceCulture);
            }
        }
        
        public static string WaterMarkerMobilePhoneNumber {
            get {
                return ResourceManager.GetString("WaterMarkerMobilePhoneNumber", resourceCulture);
            }
        }
        
        public static string WaterMarkerNewPassword {
            get {
                return ResourceManager.GetString("WaterMarkerNewPassword", resourceCulture);
            }
        }
        
        public static string WaterMarkerPassword {
            get {
                return ResourceManager.GetString("WaterMarkerPassword", resourceCulture);
            }
        }
        
        public static string WaterMarkerPhoneNumberOptional {
            get {
                return ResourceManager.GetString("WaterMarkerPhoneNumberOptional", resourceCulture);
            }
        }
        
        public static string WatermarkerSearchAllContacts {
            get {
                return ResourceManager.GetString("WatermarkerSearchAllContacts", resourceCulture);
            }
        }
        
        public static string WaterMarkerSendAMessage {
            get {
                return ResourceManager.GetString("WaterMarkerSendAMessage", resourceCulture);
            }
        }
        
        public static string WaterMarkerWorkEmailAddress {
            get {
                return ResourceManager.GetString("WaterMarkerWorkEmailAddress", resourceCulture);
            }
        }
        
        public static string WaterMarkerYourName {
            get {
                return ResourceManager.GetString("WaterMarkerYourName", resourceCulture);
            }
        }
        
        public static string WaterMarkMeetingID {
            get {
                return ResourceManager.GetString("WaterMarkMeetingID", resourceCulture);
            }
        }
        
        public static string WatermarkSearch {
            get {
                return ResourceManager.GetString("WatermarkSearch", resourceCulture);
            }
        }
        
        public static string WebhookButtonRegenerate {
            get {
                return ResourceManager.GetString("WebhookButtonRegenerate", resourceCulture);
            }
        }
        
        public static string WebhookButtonRegenerateURL {
            get {
                return ResourceManager.GetString("WebhookButtonRegenerateURL", resourceCulture);
            }
        }
        
        public static string WebhookCreateTitleFormat {
            get {
                return ResourceManager.GetString("WebhookCreateTitleFormat", resourceCulture);
            }
        }
        
        public static string WebhookDeleteConfirmTextFormat {
            get {
                return ResourceManager.GetString("WebhookDeleteConfirmTextFormat", resourceCulture);
            }
        }
        
        public static string WebhookDeleteTitleFormat {
            get {
                return ResourceManager.GetString("WebhookDeleteTitleFormat", resourceCulture);
            }
        }
        
        public static string WebhookLimitReachedTextFormat {
            get {
                return ResourceManager.GetString("WebhookLimitReachedTextFormat", resourceCulture);
            }
        }
        
        public static string WebhookLimitReachedTitle {
            get {
                return ResourceManager.GetString("WebhookLimitReachedTitle", resourceCulture);
            }
        }
        
        public static string WebhookManageTitle {
            get {
                return ResourceManager.GetString("WebhookManageTitle", resourceCulture);
            }
        }
        
        public static string WebhookNameInputWatermark {
            get {
                return ResourceManager.GetString("WebhookNameInputWatermark", resourceCulture);
            }
        }
        
        public static string WebhookRegenerateConfirmFormat {
            get {
                return ResourceManager.GetString("WebhookRegenerateConfirmFormat", resourceCulture);
            }
        }
        
        public static string WebhookRegenerateTitleFormat {
            get {
                return ResourceManager.GetString("WebhookRegenerateTitleFormat", resourceCulture);
            }
        }
        
        public static string WebhookRenameTitleFormat {
            get {
                return ResourceManager.GetString("WebhookRenameTitleFormat", resourceCulture);
            }
        }
        
        public static string WebhookRenameWarningText {
            get {
                return ResourceManager.GetString("WebhookRenameWarningText", resourceCulture);
            }
        }
        
        public static string WebhooksDescriptionText {
            get {
                return ResourceManager.GetString("WebhooksDescriptionText", resourceCulture);
            }
        }
        
        public static string Webinar {
            get {
                return ResourceManager.GetString("Webinar", resourceCulture);
            }
        }
        
        public static string WelcomeToAmazonChime {
            get {
                return ResourceManager.GetString("WelcomeToEvmevo", resourceCulture);
            }
        }
        
        public static string WhoCanInviteNewMembersToThisRoom {
            get {
                return ResourceManager.GetString("WhoCanInviteNewMembersToThisRoom", resourceCulture);
            }
        }
        
        public static string WindowManager_CreateAnswerCallPopup_Answer_ {
            get {
                return ResourceManager.GetString("WindowManager_CreateAnswerCallPopup_Answer_", resourceCulture);
            }
        }
        
        public static string WindowManager_CreateTaskBarIcon_Evmevo_ {
            get {
                return ResourceManager.GetString("WindowManager_CreateTaskBarIcon_Evmevo_", resourceCulture);
            }
        }
        
        public static string WindowManager_CreateTaskBarIcon_Evmevo_nospace {
            get {
                return ResourceManager.GetString("WindowManager_CreateTaskBarIcon_Evmevo_nospace", resourceCulture);
            }
        }
        
        public static string WindowManager_HandleAnonymousLogin_Evmevo_was_not_able_to_connect_to_the_Push_Server__A_firewall_may_be_preventing_you_from_connecting__Would_you_like_to_try_connecting_again_or_join_the_meeting_using_your_Web_browser_ {
            get {
                return ResourceManager.GetString("WindowManager_HandleAnonymousLogin_Evmevo_was_not_able_to_connect_to_the_Push_Server__A_firewall_may_be_preventing_you_from_connecting__Would_you_like_to_try_connecting_again_or_join_the_meeting_using_your_Web_browser_", resourceCulture);
            }
        }
        
        public static string WindowManager_HandleAnonymousLogin_Meeting {
            get {
                return ResourceManager.GetString("WindowManager_HandleAnonymousLogin_Meeting", resourceCulture);
            }
        }
        
        public static string WindowManager_HandleAnonymousLogin_Retry {
            get {
                return ResourceManager.GetString("WindowManager_HandleAnonymousLogin_Retry", resourceCulture);
            }
        }
        
        public static string WindowManager_HandleAnonymousLogin_Unable_to_Connect {
            get {
                return ResourceManager.GetString("WindowManager_HandleAnonymousLogin_Unable_to_Connect", resourceCulture);
            }
        }
        
        public static string WindowManager_HandleAnonymousLogin_Unable_to_Connect_to_Push_Server {
            get {
                return ResourceManager.GetString("WindowManager_HandleAnonymousLogin_Unable_to_Connect_to_Push_Server", resourceCulture);
            }
        }
        
        public static string WindowManager_HandleAnonymousLogin_Use_Browser {
            get {
                return ResourceManager.GetString("WindowManager_HandleAnonymousLogin_Use_Browser", resourceCulture);
            }
        }
        
        public static string WindowManager_HandleLoginCompletedEvent__people_have_been_added_to_your_Evmevo_contacts_ {
            get {
                return ResourceManager.GetString("WindowManager_HandleLoginCompletedEvent__people_have_been_added_to_your_Evmevo_contacts_", resourceCulture);
            }
        }
        
        public static string WindowManager_HandleLoginCompletedEvent_Contacts_Added {
            get {
                return ResourceManager.GetString("WindowManager_HandleLoginCompletedEvent_Contacts_Added", resourceCulture);
            }
        }
        
        public static string WindowManager_HandleLoginCompletedEvent_OK {
            get {
                return ResourceManager.GetString("WindowManager_HandleLoginCompletedEvent_OK", resourceCulture);
            }
        }
        
        public static string WindowManager_HandleOutgoingCallEvent_Group_Call {
            get {
                return ResourceManager.GetString("WindowManager_HandleOutgoingCallEvent_Group_Call", resourceCulture);
            }
        }
        
        public static string WindowManager_HandleReachabilityCompletedEvent_ {
            get {
                return ResourceManager.GetString("WindowManager_HandleReachabilityCompletedEvent_", resourceCulture);
            }
        }
        
        public static string WindowManager_HandleReachabilityCompletedEvent_Close {
            get {
                return ResourceManager.GetString("WindowManager_HandleReachabilityCompletedEvent_Close", resourceCulture);
            }
        }
    }
}
