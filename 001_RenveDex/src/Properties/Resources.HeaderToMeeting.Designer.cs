namespace RenveDex.Properties {
    
    public partial class Resources {
        
        public static string AppWindowViewModel_StartNewMeetingWithAddCaller_Are_you_sure_you_want_to_leave__Would_you_like_to_leave_this_meeting_and_start_a_new_one_ {
            get {
                return ResourceManager.GetString("AppWindowViewModel_StartNewMeetingWithAddCaller_Are_you_sure_you_want_to_leave__Would_you_like_to_leave_this_meeting_and_start_a_new_one_", resourceCulture);
            }
        }
        
        public static string GroupMessageNameHelper_GetGroupMessageName_New_Message {
            get {
                return ResourceManager.GetString("GroupMessageNameHelper_GetGroupMessageName_New_Message", resourceCulture);
            }
        }
        
        public static string HeaderConfirmDeleteContact {
            get {
                return ResourceManager.GetString("HeaderConfirmDeleteContact", resourceCulture);
            }
        }
        
        public static string IENavigationError {
            get {
                return ResourceManager.GetString("IENavigationError", resourceCulture);
            }
        }
        
        public static string IENavigationErrorMsg {
            get {
                return ResourceManager.GetString("IENavigationErrorMsg", resourceCulture);
            }
        }
        
        public static string IENavigationInvalidCertMsg {
            get {
                return ResourceManager.GetString("IENavigationInvalidCertMsg", resourceCulture);
            }
        }
        
        public static string IncomingCallViewModel_Meeting_Invited_by_ {
            get {
                return ResourceManager.GetString("IncomingCallViewModel_Meeting_Invited_by_", resourceCulture);
            }
        }
        
        public static string IncomingCall_CallFrom {
            get {
                return ResourceManager.GetString("IncomingCall_CallFrom", resourceCulture);
            }
        }
        
        public static string InviteContactAddError {
            get {
                return ResourceManager.GetString("InviteContactAddError", resourceCulture);
            }
        }
        
        public static string InviteContactAddSelfErrorMessage {
            get {
                return ResourceManager.GetString("InviteContactAddSelfErrorMessage", resourceCulture);
            }
        }
        
        public static string InviteContactAddedMessage {
            get {
                return ResourceManager.GetString("InviteContactAddedMessage", resourceCulture);
            }
        }
        
        public static string InviteContactRequestSentMessage {
            get {
                return ResourceManager.GetString("InviteContactRequestSentMessage", resourceCulture);
            }
        }
        
        public static string InviteContactSuccessful {
            get {
                return ResourceManager.GetString("InviteContactSuccessful", resourceCulture);
            }
        }
        
        public static string InviteContactsViewModel_OnInviteContacts_ {
            get {
                return ResourceManager.GetString("InviteContactsViewModel_OnInviteContacts_", resourceCulture);
            }
        }
        
        public static string InviteContactsViewModel_OnInviteContacts_Enter_a_valid_email_address_ {
            get {
                return ResourceManager.GetString("InviteContactsViewModel_OnInviteContacts_Enter_a_valid_email_address_", resourceCulture);
            }
        }
        
        public static string InviteContactsViewModel_OnInviteContacts_Invalid_Email_Address {
            get {
                return ResourceManager.GetString("InviteContactsViewModel_OnInviteContacts_Invalid_Email_Address", resourceCulture);
            }
        }
        
        public static string InviteContactsViewModel_OnInviteContacts_Invitations_Sent {
            get {
                return ResourceManager.GetString("InviteContactsViewModel_OnInviteContacts_Invitations_Sent", resourceCulture);
            }
        }
        
        public static string InviteContactsViewModel_OnInviteContacts_OK {
            get {
                return ResourceManager.GetString("InviteContactsViewModel_OnInviteContacts_OK", resourceCulture);
            }
        }
        
        public static string InviteContactsViewModel_OnInviteContacts_s {
            get {
                return ResourceManager.GetString("InviteContactsViewModel_OnInviteContacts_s", resourceCulture);
            }
        }
        
        public static string JuggernautResult_DisplayService_Connecting_to_push_host__0_ {
            get {
                return ResourceManager.GetString("JuggernautResult_DisplayService_Connecting_to_push_host__0_", resourceCulture);
            }
        }
        
        public static string Label_Jump_to_this_message {
            get {
                return ResourceManager.GetString("Label_Jump_to_this_message", resourceCulture);
            }
        }
        
        public static string LimitedLoginDevicesHelper_ShowLimitedLoginDevicesDialog_ {
            get {
                return ResourceManager.GetString("LimitedLoginDevicesHelper_ShowLimitedLoginDevicesDialog_", resourceCulture);
            }
        }
        
        public static string LimitedLoginDevicesHelper_ShowLimitedLoginDevicesDialog_Cancel {
            get {
                return ResourceManager.GetString("LimitedLoginDevicesHelper_ShowLimitedLoginDevicesDialog_Cancel", resourceCulture);
            }
        }
        
        public static string LimitedLoginDevicesHelper_ShowLimitedLoginDevicesDialog_Copy_ID {
            get {
                return ResourceManager.GetString("LimitedLoginDevicesHelper_ShowLimitedLoginDevicesDialog_Copy_ID", resourceCulture);
            }
        }
        
        public static string LimitedLoginDevicesHelper_ShowLimitedLoginDevicesDialog_Restricted_Device {
            get {
                return ResourceManager.GetString("LimitedLoginDevicesHelper_ShowLimitedLoginDevicesDialog_Restricted_Device", resourceCulture);
            }
        }
        
        public static string LoginHelper_HandleAnonymousLoginError_Check_the_Meeting_ID_and_try_again_ {
            get {
                return ResourceManager.GetString("LoginHelper_HandleAnonymousLoginError_Check_the_Meeting_ID_and_try_again_", resourceCulture);
            }
        }
        
        public static string LoginHelper_HandleAnonymousLoginError_Invalid_Meeting_ID {
            get {
                return ResourceManager.GetString("LoginHelper_HandleAnonymousLoginError_Invalid_Meeting_ID", resourceCulture);
            }
        }
        
        public static string LoginHelper_HandleAnonymousLoginError_Meeting_Ended {
            get {
                return ResourceManager.GetString("LoginHelper_HandleAnonymousLoginError_Meeting_Ended", resourceCulture);
            }
        }
        
        public static string LoginHelper_HandleAnonymousLoginError_Meeting_Has_Not_Started {
            get {
                return ResourceManager.GetString("LoginHelper_HandleAnonymousLoginError_Meeting_Has_Not_Started", resourceCulture);
            }
        }
        
        public static string LoginHelper_HandleAnonymousLoginError_Meeting_ID_in_Use {
            get {
                return ResourceManager.GetString("LoginHelper_HandleAnonymousLoginError_Meeting_ID_in_Use", resourceCulture);
            }
        }
        
        public static string LoginHelper_HandleAnonymousLoginError_Meeting_Locked {
            get {
                return ResourceManager.GetString("LoginHelper_HandleAnonymousLoginError_Meeting_Locked", resourceCulture);
            }
        }
        
        public static string LoginHelper_HandleAnonymousLoginError_No_network_connection_found {
            get {
                return ResourceManager.GetString("LoginHelper_HandleAnonymousLoginError_No_network_connection_found", resourceCulture);
            }
        }
        
        public static string LoginHelper_HandleAnonymousLoginError_OK {
            get {
                return ResourceManager.GetString("LoginHelper_HandleAnonymousLoginError_OK", resourceCulture);
            }
        }
        
        public static string LoginHelper_HandleAnonymousLoginError_The_host_has_locked_this_meeting__Try_again_after_it_has_been_unlocked_ {
            get {
                return ResourceManager.GetString("LoginHelper_HandleAnonymousLoginError_The_host_has_locked_this_meeting__Try_again_after_it_has_been_unlocked_", resourceCulture);
            }
        }
        
        public static string LoginHelper_HandleAnonymousLoginError_This_Meeting_ID_is_already_in_use__Please_contact_the_meeting_organizer_ {
            get {
                return ResourceManager.GetString("LoginHelper_HandleAnonymousLoginError_This_Meeting_ID_is_already_in_use__Please_contact_the_meeting_organizer_", resourceCulture);
            }
        }
        
        public static string LoginHelper_HandleAnonymousLoginError_This_meeting_has_already_been_ended_ {
            get {
                return ResourceManager.GetString("LoginHelper_HandleAnonymousLoginError_This_meeting_has_already_been_ended_", resourceCulture);
            }
        }
        
        public static string LoginHelper_HandleAnonymousLoginError_Unable_to_connect_to_the_internet {
            get {
                return ResourceManager.GetString("LoginHelper_HandleAnonymousLoginError_Unable_to_connect_to_the_internet", resourceCulture);
            }
        }
        
        public static string LoginHelper_HandleAnonymousLoginError_Your_meeting_will_begin_soon__Please_try_to_join_again_in_a_few_minutes_ {
            get {
                return ResourceManager.GetString("LoginHelper_HandleAnonymousLoginError_Your_meeting_will_begin_soon__Please_try_to_join_again_in_a_few_minutes_", resourceCulture);
            }
        }
        
        public static string LoginHelper_ShowUnableConnectEvmevoServerDialog_Evmevo_was_not_able_to_connect_to_the_Evmevo_Server__A_firewall_may_be_preventing_you_from_connecting__Would_you_like_to_try_connecting_again_or_join_the_meeting_using_your_Web_browser_ {
            get {
                return ResourceManager.GetString("LoginHelper_ShowUnableConnectEvmevoServerDialog_Evmevo_was_not_able_to_connect_to_the_Evmevo_Server__A_firewall_may_be_preventing_you_from_connecting__Would_you_like_to_try_connecting_again_or_join_the_meeting_using_your_Web_browser_", resourceCulture);
            }
        }
        
        public static string LoginHelper_ShowUnableConnectEvmevoServerDialog_Retry {
            get {
                return ResourceManager.GetString("LoginHelper_ShowUnableConnectEvmevoServerDialog_Retry", resourceCulture);
            }
        }
        
        public static string LoginHelper_ShowUnableConnectEvmevoServerDialog_Unable_to_Connect {
            get {
                return ResourceManager.GetString("LoginHelper_ShowUnableConnectEvmevoServerDialog_Unable_to_Connect", resourceCulture);
            }
        }
        
        public static string LoginHelper_ShowUnableConnectEvmevoServerDialog_Unable_to_Connect_to_Evmevo_Server {
            get {
                return ResourceManager.GetString("LoginHelper_ShowUnableConnectEvmevoServerDialog_Unable_to_Connect_to_Evmevo_Server", resourceCulture);
            }
        }
        
        public static string LoginHelper_ShowUnableConnectEvmevoServerDialog_Use_Browser {
            get {
                return ResourceManager.GetString("LoginHelper_ShowUnableConnectEvmevoServerDialog_Use_Browser", resourceCulture);
            }
        }
        
        public static string LoginWindowViewModel_JoinUsingPINCommand_Join_Meeting {
            get {
                return ResourceManager.GetString("LoginWindowViewModel_JoinUsingPINCommand_Join_Meeting", resourceCulture);
            }
        }
        
        public static string LoginWindowViewModel_LoginWindowViewModel_Invite_Others {
            get {
                return ResourceManager.GetString("LoginWindowViewModel_LoginWindowViewModel_Invite_Others", resourceCulture);
            }
        }
        
        public static string LoginWindowViewModel_LoginWindowViewModel_Sign_In_to_Evmevo {
            get {
                return ResourceManager.GetString("LoginWindowViewModel_LoginWindowViewModel_Sign_In_to_Evmevo", resourceCulture);
            }
        }
        
        public static string LoginWindowViewModel_LoginWindowViewModel_Verify_Your_Email_Address {
            get {
                return ResourceManager.GetString("LoginWindowViewModel_LoginWindowViewModel_Verify_Your_Email_Address", resourceCulture);
            }
        }
        
        public static string LoginWindowViewModel_LoginWindowViewModel_Welcome_to_Evmevo {
            get {
                return ResourceManager.GetString("LoginWindowViewModel_LoginWindowViewModel_Welcome_to_Evmevo", resourceCulture);
            }
        }
        
        public static string LoginWindowViewModel_OnLogin_Close {
            get {
                return ResourceManager.GetString("LoginWindowViewModel_OnLogin_Close", resourceCulture);
            }
        }
        
        public static string LoginWindowViewModel_ShowSignInFailedDialog_Check_the_email_address_and_password_combination_and_try_again_ {
            get {
                return ResourceManager.GetString("LoginWindowViewModel_ShowSignInFailedDialog_Check_the_email_address_and_password_combination_and_try_again_", resourceCulture);
            }
        }
        
        public static string LoginWindowViewModel_ShowSignInFailedDialog_OK {
            get {
                return ResourceManager.GetString("LoginWindowViewModel_ShowSignInFailedDialog_OK", resourceCulture);
            }
        }
        
        public static string LoginWindowViewModel_ShowSignInFailedDialog_Sign_In_Failed {
            get {
                return ResourceManager.GetString("LoginWindowViewModel_ShowSignInFailedDialog_Sign_In_Failed", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_CopyMeetingInfo_ {
            get {
                return ResourceManager.GetString("MeetingPinHelper_CopyMeetingInfo_", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_CopyMeetingInfo_1 {
            get {
                return ResourceManager.GetString("MeetingPinHelper_CopyMeetingInfo_1", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_CopyMeetingInfo_2 {
            get {
                return ResourceManager.GetString("MeetingPinHelper_CopyMeetingInfo_2", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_GetMeetingInformation_11 {
            get {
                return ResourceManager.GetString("MeetingPinHelper_GetMeetingInformation_11", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_GetMeetingInformation_13 {
            get {
                return ResourceManager.GetString("MeetingPinHelper_GetMeetingInformation_13", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_GetMeetingInformation_14 {
            get {
                return ResourceManager.GetString("MeetingPinHelper_GetMeetingInformation_14", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_GetMeetingInformation_15 {
            get {
                return ResourceManager.GetString("MeetingPinHelper_GetMeetingInformation_15", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_GetMeetingInformation_8 {
            get {
                return ResourceManager.GetString("MeetingPinHelper_GetMeetingInformation_8", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_Check_the_Meeting_ID_and_try_again_ {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_Check_the_Meeting_ID_and_try_again_", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_Group_Call {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_Group_Call", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_Invalid_Meeting_ID {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_Invalid_Meeting_ID", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_Meeting {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_Meeting", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_Meeting_Ended {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_Meeting_Ended", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_Meeting_Has_Not_Started {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_Meeting_Has_Not_Started", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_Meeting_Locked {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_Meeting_Locked", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_No_network_connection_found {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_No_network_connection_found", resourceCulture);
            }
        }
        
        public static string MeetingPinHelper_JoinMeetingUsingPin_OK {
            get {
                return ResourceManager.GetString("MeetingPinHelper_JoinMeetingUsingPin_OK", resourceCulture);
            }
        }
        
        public static string Meeting_at_capacity_message_invite {
            get {
                return ResourceManager.GetString("Meeting_at_capacity_message_invite", resourceCulture);
            }
        }
        
        public static string Meeting_at_capacity_message_join {
            get {
                return ResourceManager.GetString("Meeting_at_capacity_message_join", resourceCulture);
            }
        }
        
        public static string Meeting_at_capacity_ok {
            get {
                return ResourceManager.GetString("Meeting_at_capacity_ok", resourceCulture);
            }
        }
        
        public static string Meeting_at_capacity_title {
            get {
                return ResourceManager.GetString("Meeting_at_capacity_title", resourceCulture);
            }
        }
        
        public static string Meeting_ok {
            get {
                return ResourceManager.GetString("Meeting_ok", resourceCulture);
            }
        }
        
        public static string Meeting_unable_to_use_the_same_open_pin {
            get {
                return ResourceManager.GetString("Meeting_unable_to_use_the_same_open_pin", resourceCulture);
            }
        }
    }
}
