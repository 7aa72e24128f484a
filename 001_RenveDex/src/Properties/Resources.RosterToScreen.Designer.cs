#pragma warning disable 1591

namespace RenveDex.Properties {
    public partial class Resources {
        
        public static string RosterViewModel_HandleAudioDownIsPoorEvent_Your_Internet_connection_does_not_appear_to_be_strong_enough_for_both_audio_and_video_at_this_time__Turn_off_video_to_ensure_the_best_audio_quality_ {
            get {
                return ResourceManager.GetString("RosterViewModel_HandleAudioDownIsPoorEvent_Your_Internet_connection_does_not" +
                        "_appear_to_be_strong_enough_for_both_audio_and_video_at_this_time__Turn_off_vid" +
                        "eo_to_ensure_the_best_audio_quality_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_HandleAudioDownIsPoorEvent_Your_Internet_connection_does_not_appear_to_be_strong_enough_for_Internet_audio_at_this_time__Would_you_like_to_dial_in_from_your_phone_instead_ {
            get {
                return ResourceManager.GetString("RosterViewModel_HandleAudioDownIsPoorEvent_Your_Internet_connection_does_not" +
                        "_appear_to_be_strong_enough_for_Internet_audio_at_this_time__Would_you_like_to" +
                        "_dial_in_from_your_phone_instead_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_HandleIsCurrentUserSpeaker_You_are_no_longer_a_presenter {
            get {
                return ResourceManager.GetString("RosterViewModel_HandleIsCurrentUserSpeaker_You_are_no_longer_a_presenter", resourceCulture);
            }
        }
        
        public static string RosterViewModel_HandleIsCurrentUserSpeaker_You_are_now_a_presenter {
            get {
                return ResourceManager.GetString("RosterViewModel_HandleIsCurrentUserSpeaker_You_are_now_a_presenter", resourceCulture);
            }
        }
        
        public static string RosterViewModel_HostedIn_Region {
            get {
                return ResourceManager.GetString("RosterViewModel_HostedIn_Region", resourceCulture);
            }
        }
        
        public static string RosterViewModel_Init_This_meeting_is_now_being_recorded_ {
            get {
                return ResourceManager.GetString("RosterViewModel_Init_This_meeting_is_now_being_recorded_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_InitializeJuggHandles__has_ended_this_call_ {
            get {
                return ResourceManager.GetString("RosterViewModel_InitializeJuggHandles__has_ended_this_call_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_InitializeJuggHandles_Call_Ended {
            get {
                return ResourceManager.GetString("RosterViewModel_InitializeJuggHandles_Call_Ended", resourceCulture);
            }
        }
        
        public static string RosterViewModel_InitializeJuggHandles_Leave_Feedback {
            get {
                return ResourceManager.GetString("RosterViewModel_InitializeJuggHandles_Leave_Feedback", resourceCulture);
            }
        }
        
        public static string RosterViewModel_InitializeJuggHandles_This_call_has_been_ended_ {
            get {
                return ResourceManager.GetString("RosterViewModel_InitializeJuggHandles_This_call_has_been_ended_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_IsCurrentParticipantRemoved_OK {
            get {
                return ResourceManager.GetString("RosterViewModel_IsCurrentParticipantRemoved_OK", resourceCulture);
            }
        }
        
        public static string RosterViewModel_IsCurrentUserMuted_OK {
            get {
                return ResourceManager.GetString("RosterViewModel_IsCurrentUserMuted_OK", resourceCulture);
            }
        }
        
        public static string RosterViewModel_IsCurrentUserMuted_The_unmute_feature_has_been_disabled_by_the_host__If_you_need_to_unmute__ask_the_host_to_enable_Attendee_Unmute_ {
            get {
                return ResourceManager.GetString("RosterViewModel_IsCurrentUserMuted_The_unmute_feature_has_been_disabled_by_th" +
                        "e_host__If_you_need_to_unmute__ask_the_host_to_enable_Attendee_Unmute_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_IsCurrentUserMuted_Unmute_Disabled {
            get {
                return ResourceManager.GetString("RosterViewModel_IsCurrentUserMuted_Unmute_Disabled", resourceCulture);
            }
        }
        
        public static string RosterViewModel_IsViewingVideo_Starting_your_webcam_has_been_disabled_by_the_host_ {
            get {
                return ResourceManager.GetString("RosterViewModel_IsViewingVideo_Starting_your_webcam_has_been_disabled_by_the_" +
                        "host_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_IsViewingVideo_Video_Disabled {
            get {
                return ResourceManager.GetString("RosterViewModel_IsViewingVideo_Video_Disabled", resourceCulture);
            }
        }
        
        public static string RosterViewModel_IsViewingVideo_Video_is_not_available_for_this_meeting_ {
            get {
                return ResourceManager.GetString("RosterViewModel_IsViewingVideo_Video_is_not_available_for_this_meeting_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_IsViewingVideo_Video_Not_Available {
            get {
                return ResourceManager.GetString("RosterViewModel_IsViewingVideo_Video_Not_Available", resourceCulture);
            }
        }
        
        public static string RosterViewModel_IsViewingVideo_Your_administrator_has_disabled_sharing_video_ {
            get {
                return ResourceManager.GetString("RosterViewModel_IsViewingVideo_Your_administrator_has_disabled_sharing_video_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_LockMeetingCommand_Are_you_sure_you_want_to_lock_this_meeting_ {
            get {
                return ResourceManager.GetString("RosterViewModel_LockMeetingCommand_Are_you_sure_you_want_to_lock_this_meeting_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_LockMeetingCommand_Are_you_sure_you_want_to_unlock_this_meeting_ {
            get {
                return ResourceManager.GetString("RosterViewModel_LockMeetingCommand_Are_you_sure_you_want_to_unlock_this_meeti" +
                        "ng_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_LockMeetingCommand_Lock {
            get {
                return ResourceManager.GetString("RosterViewModel_LockMeetingCommand_Lock", resourceCulture);
            }
        }
        
        public static string RosterViewModel_LockMeetingCommand_Lock_Meeting {
            get {
                return ResourceManager.GetString("RosterViewModel_LockMeetingCommand_Lock_Meeting", resourceCulture);
            }
        }
        
        public static string RosterViewModel_LockMeetingCommand_Locking_the_meeting_will_not_allow_any_more_attendees_to_join_it_ {
            get {
                return ResourceManager.GetString("RosterViewModel_LockMeetingCommand_Locking_the_meeting_will_not_allow_any_mor" +
                        "e_attendees_to_join_it_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_LockMeetingCommand_Unlock {
            get {
                return ResourceManager.GetString("RosterViewModel_LockMeetingCommand_Unlock", resourceCulture);
            }
        }
        
        public static string RosterViewModel_LockMeetingCommand_Unlock_Meeting {
            get {
                return ResourceManager.GetString("RosterViewModel_LockMeetingCommand_Unlock_Meeting", resourceCulture);
            }
        }
        
        public static string RosterViewModel_LockMeetingCommand_Unlocking_the_meeting_allows_anyone_to_join_ {
            get {
                return ResourceManager.GetString("RosterViewModel_LockMeetingCommand_Unlocking_the_meeting_allows_anyone_to_jo" +
                        "in_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_NoLongerRecorded {
            get {
                return ResourceManager.GetString("RosterViewModel_NoLongerRecorded", resourceCulture);
            }
        }
        
        public static string RosterViewModel_NoLongerSharingVideo {
            get {
                return ResourceManager.GetString("RosterViewModel_NoLongerSharingVideo", resourceCulture);
            }
        }
        
        public static string RosterViewModel_NowSharingVideo {
            get {
                return ResourceManager.GetString("RosterViewModel_NowSharingVideo", resourceCulture);
            }
        }
        
        public static string RosterViewModel_OnAddCaller_The_host_must_upgrade_to_Evmevo_Pro_to_allow_use_of_this_feature__Contact_sales_to_upgrade_or_start_a_free_trial_ {
            get {
                return ResourceManager.GetString("RosterViewModel_OnAddCaller_The_host_must_upgrade_to_Evmevo_Pro_to_allow_use_o" +
                        "f_this_feature__Contact_sales_to_upgrade_or_start_a_free_trial_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_OnAddPresenters_Add {
            get {
                return ResourceManager.GetString("RosterViewModel_OnAddPresenters_Add", resourceCulture);
            }
        }
        
        public static string RosterViewModel_OnAddPresenters_Add_Presenters {
            get {
                return ResourceManager.GetString("RosterViewModel_OnAddPresenters_Add_Presenters", resourceCulture);
            }
        }
        
        public static string RosterViewModel_OnConnectionEvent_Call {
            get {
                return ResourceManager.GetString("RosterViewModel_OnConnectionEvent_Call", resourceCulture);
            }
        }
        
        public static string RosterViewModel_OnConnectionEvent_Could_Not_Start_Audio_Device {
            get {
                return ResourceManager.GetString("RosterViewModel_OnConnectionEvent_Could_Not_Start_Audio_Device", resourceCulture);
            }
        }
        
        public static string RosterViewModel_OnConnectionEvent_Start_Audio_Fail {
            get {
                return ResourceManager.GetString("RosterViewModel_OnConnectionEvent_Start_Audio_Fail", resourceCulture);
            }
        }
        
        public static string RosterViewModel_OnConnectionEvent_The_audio_server_has_disconnected_you___Please_check_your_meeting_and_try_again_ {
            get {
                return ResourceManager.GetString("RosterViewModel_OnConnectionEvent_The_audio_server_has_disconnected_you___Pleas" +
                        "e_check_your_meeting_and_try_again_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_OnConnectionEvent_This_meeting_has_reached_the_maximum_number_of_attendees__You_will_not_be_able_to_join_the_meeting_ {
            get {
                return ResourceManager.GetString("RosterViewModel_OnConnectionEvent_This_meeting_has_reached_the_maximum_numbe" +
                        "r_of_attendees__You_will_not_be_able_to_join_the_meeting_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_OnConnectionEvent_Unable_to_Join_Meeting {
            get {
                return ResourceManager.GetString("RosterViewModel_OnConnectionEvent_Unable_to_Join_Meeting", resourceCulture);
            }
        }
        
        public static string RosterViewModel_OnConnectionEvent_You_have_joined_this_call_from_another_device_ {
            get {
                return ResourceManager.GetString("RosterViewModel_OnConnectionEvent_You_have_joined_this_call_from_another_dev" +
                        "ice_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_OnStartRecording_Record_Meeting_Disabled {
            get {
                return ResourceManager.GetString("RosterViewModel_OnStartRecording_Record_Meeting_Disabled", resourceCulture);
            }
        }
        
        public static string RosterViewModel_OnStartRecording_The_record_meeting_feature_has_been_disabled_by_the_host__Ask_the_host_to_start_recording_or_disable_Event_Mode_ {
            get {
                return ResourceManager.GetString("RosterViewModel_OnStartRecording_The_record_meeting_feature_has_been_disable" +
                        "d_by_the_host__Ask_the_host_to_start_recording_or_disable_Event_Mode_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_Refresh_Audio_Error {
            get {
                return ResourceManager.GetString("RosterViewModel_Refresh_Audio_Error", resourceCulture);
            }
        }
        
        public static string RosterViewModel_Refresh_Failed_to_initialize_Audio__Audio_library_or_one_of_its_dependencies_is_missing__Please_install_Windows_Media_feature_pack_or_contact_Evmevo_support_ {
            get {
                return ResourceManager.GetString("RosterViewModel_Refresh_Failed_to_initialize_Audio__Audio_library_or_one_of_" +
                        "its_dependencies_is_missing__Please_install_Windows_Media_feature_pack_or_conta" +
                        "ct_Evmevo_support_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_RemoteControlDisplayDialog__0__is_requesting_control_of_your_shared_screen_ {
            get {
                return ResourceManager.GetString("RosterViewModel_RemoteControlDisplayDialog__0__is_requesting_control_of_your" +
                        "_shared_screen_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_RemoteControlDisplayDialog__0__is_requesting_mouse_control_of_your_computer___To_share_mouse_control__share_your_entire_Desktop_first_ {
            get {
                return ResourceManager.GetString("RosterViewModel_RemoteControlDisplayDialog__0__is_requesting_mouse_control_of" +
                        "_your_computer___To_share_mouse_control__share_your_entire_Desktop_first_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_RemoteControlDisplayDialog_Allow {
            get {
                return ResourceManager.GetString("RosterViewModel_RemoteControlDisplayDialog_Allow", resourceCulture);
            }
        }
        
        public static string RosterViewModel_RemoteControlDisplayDialog_Deny {
            get {
                return ResourceManager.GetString("RosterViewModel_RemoteControlDisplayDialog_Deny", resourceCulture);
            }
        }
        
        public static string RosterViewModel_RemoteControlDisplayDialog_Dismiss {
            get {
                return ResourceManager.GetString("RosterViewModel_RemoteControlDisplayDialog_Dismiss", resourceCulture);
            }
        }
        
        public static string RosterViewModel_RemoteControlDisplayDialog_Remote_Control_Request {
            get {
                return ResourceManager.GetString("RosterViewModel_RemoteControlDisplayDialog_Remote_Control_Request", resourceCulture);
            }
        }
        
        public static string RosterViewModel_RemoteControlJoinCallback_Request_Denied {
            get {
                return ResourceManager.GetString("RosterViewModel_RemoteControlJoinCallback_Request_Denied", resourceCulture);
            }
        }
        
        public static string RosterViewModel_RemoteControlJoinCallback_Your_request_for_control_was_denied_ {
            get {
                return ResourceManager.GetString("RosterViewModel_RemoteControlJoinCallback_Your_request_for_control_was_denie" +
                        "d_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_Share__0__is_now_sharing_a_screen_ {
            get {
                return ResourceManager.GetString("RosterViewModel_Share__0__is_now_sharing_a_screen_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_Share_Presentation_In_Progress {
            get {
                return ResourceManager.GetString("RosterViewModel_Share_Presentation_In_Progress", resourceCulture);
            }
        }
        
        public static string RosterViewModel_Share_Screen_Share_Disabled {
            get {
                return ResourceManager.GetString("RosterViewModel_Share_Screen_Share_Disabled", resourceCulture);
            }
        }
        
        public static string RosterViewModel_Share_Sharing_your_screen_has_been_disabled_by_the_host_ {
            get {
                return ResourceManager.GetString("RosterViewModel_Share_Sharing_your_screen_has_been_disabled_by_the_host_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_Share_Take_Over {
            get {
                return ResourceManager.GetString("RosterViewModel_Share_Take_Over", resourceCulture);
            }
        }
        
        public static string RosterViewModel_Share_Your_administrator_has_disabled_screen_sharing_ {
            get {
                return ResourceManager.GetString("RosterViewModel_Share_Your_administrator_has_disabled_screen_sharing_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowAudioClientConnectIssueDialog_Evmevo_was_not_able_to_connect_to_the_Audio_Server__A_firewall_may_be_preventing_you_from_connecting__Would_you_like_to_switch_to_dial_in_ {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowAudioClientConnectIssueDialog_Evmevo_was_not_able_to_conne" +
                        "ct_to_the_Audio_Server__A_firewall_may_be_preventing_you_from_connecting__Woul" +
                        "d_you_like_to_switch_to_dial_in_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowAudioClientConnectIssueDialog_Exit_Meeting {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowAudioClientConnectIssueDialog_Exit_Meeting", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowAudioClientConnectIssueDialog_Unable_to_Connect_to_Audio_Server {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowAudioClientConnectIssueDialog_Unable_to_Connect_to_Audio" +
                        "_Server", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowAudioInitFailedDialog_Audio_Failed {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowAudioInitFailedDialog_Audio_Failed", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowAudioInitFailedDialog_Unable_to_initialize_audio {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowAudioInitFailedDialog_Unable_to_initialize_audio", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowErrorMessage_Video_Client_Interface_Error {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowErrorMessage_Video_Client_Interface_Error", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowJoinByDialin_ {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowJoinByDialin_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowJoinByDialin_Close {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowJoinByDialin_Close", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowNoMicrophoneSpeakerDialog_A_microphone_or_speakers_could_not_be_found__Attach_a_microphone_and_speakers_before_enabling_audio_ {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowNoMicrophoneSpeakerDialog_A_microphone_or_speakers_could" +
                        "_not_be_found__Attach_a_microphone_and_speakers_before_enabling_audio_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowNoMicrophoneSpeakerDialog_Microphone_or_Speakers_not_Found {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowNoMicrophoneSpeakerDialog_Microphone_or_Speakers_not_Fou" +
                        "nd", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowNoVideoDevicesInitFailedDialog_There_is_no_webcam_attached_to_this_computer_ {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowNoVideoDevicesInitFailedDialog_There_is_no_webcam_attach" +
                        "ed_to_this_computer_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowNoVideoDevicesInitFailedDialog_Unable_to_Start_Video {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowNoVideoDevicesInitFailedDialog_Unable_to_Start_Video", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowReconnectDialog_Leave {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowReconnectDialog_Leave", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowReconnectDialog_Network_Connection_Failed {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowReconnectDialog_Network_Connection_Failed", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowReconnectDialog_Reconnect {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowReconnectDialog_Reconnect", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowRecordingDialog_Meeting_Recording_Started {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowRecordingDialog_Meeting_Recording_Started", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowScreenClientConnectIssueDialog_Evmevo_was_not_able_to_connect_to_the_Screen_Share_Server__A_firewall_may_be_preventing_you_from_connecting__Would_you_like_to_use_your_Web_browser_to_view_the_shared_screen_ {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowScreenClientConnectIssueDialog_Evmevo_was_not_able_to_conne" +
                        "ct_to_the_Screen_Share_Server__A_firewall_may_be_preventing_you_from_connectin" +
                        "g__Would_you_like_to_use_your_Web_browser_to_view_the_shared_screen_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowScreenClientConnectIssueDialog_Evmevo_was_not_able_to_connect_to_the_Screen_Share_Server__A_firewall_may_be_preventing_you_from_connecting__You_will_not_be_able_to_share_your_screen_in_this_meeting_ {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowScreenClientConnectIssueDialog_Evmevo_was_not_able_to_conne" +
                        "ct_to_the_Screen_Share_Server__A_firewall_may_be_preventing_you_from_connectin" +
                        "g__You_will_not_be_able_to_share_your_screen_in_this_meeting_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowScreenClientConnectIssueDialog_Unable_to_Connect {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowScreenClientConnectIssueDialog_Unable_to_Connect", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowScreenClientConnectIssueDialog_Unable_to_Connect_to_Screen_Share_Server {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowScreenClientConnectIssueDialog_Unable_to_Connect_to_Scree" +
                        "n_Share_Server", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowScreenClientConnectIssueDialog_Web_Browser {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowScreenClientConnectIssueDialog_Web_Browser", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowScreenInitFailedDialog_Screen_Share_Init_Failed {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowScreenInitFailedDialog_Screen_Share_Init_Failed", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowScreenInitFailedDialog_Unable_to_initialize_screen_sharing {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowScreenInitFailedDialog_Unable_to_initialize_screen_shari" +
                        "ng", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowVideoClientConnectIssueDialog_Evmevo_was_not_able_to_connect_to_the_Video_Server__A_firewall_may_be_preventing_you_from_connecting__You_will_not_be_able_to_display_your_video_in_this_meeting_ {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowVideoClientConnectIssueDialog_Evmevo_was_not_able_to_conne" +
                        "ct_to_the_Video_Server__A_firewall_may_be_preventing_you_from_connecting__You_" +
                        "will_not_be_able_to_display_your_video_in_this_meeting_", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowVideoClientConnectIssueDialog_Unable_to_Connect_to_Video_Server {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowVideoClientConnectIssueDialog_Unable_to_Connect_to_Video" +
                        "_Server", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowVideoInitFailedDialog_Unable_to_initialize_video_sharing {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowVideoInitFailedDialog_Unable_to_initialize_video_sharing", resourceCulture);
            }
        }
        
        public static string RosterViewModel_ShowVideoInitFailedDialog_Video_Viewer_Init_Failed {
            get {
                return ResourceManager.GetString("RosterViewModel_ShowVideoInitFailedDialog_Video_Viewer_Init_Failed", resourceCulture);
            }
        }
        
        public static string RosterViewModel_SwitchToDialInCommand_Answer_ {
            get {
                return ResourceManager.GetString("RosterViewModel_SwitchToDialInCommand_Answer_", resourceCulture);
            }
        }
        
        public static string RunAUniqueOnlineMeetingRoom {
            get {
                return ResourceManager.GetString("RunAUniqueOnlineMeetingRoom", resourceCulture);
            }
        }
        
        public static string RunInWhichYouAreTheHostIsStartingAt {
            get {
                return ResourceManager.GetString("RunInWhichYouAreTheHostIsStartingAt", resourceCulture);
            }
        }
        
        public static string RunJoinTheMeeting {
            get {
                return ResourceManager.GetString("RunJoinTheMeeting", resourceCulture);
            }
        }
        
        public static string RunningLate {
            get {
                return ResourceManager.GetString("RunningLate", resourceCulture);
            }
        }
        
        public static string RunOneTimeMeetingID {
            get {
                return ResourceManager.GetString("RunOneTimeMeetingID", resourceCulture);
            }
        }
        
        public static string RunPersonalMeetingID {
            get {
                return ResourceManager.GetString("RunPersonalMeetingID", resourceCulture);
            }
        }
        
        public static string RunTheMeeting {
            get {
                return ResourceManager.GetString("RunTheMeeting", resourceCulture);
            }
        }
        
        public static string RunTheMeetingWillTakePlaceIn {
            get {
                return ResourceManager.GetString("RunTheMeetingWillTakePlaceIn", resourceCulture);
            }
        }
        
        public static string RunYourPersonalOnlineMeetingRoom {
            get {
                return ResourceManager.GetString("RunYourPersonalOnlineMeetingRoom", resourceCulture);
            }
        }
        
        public static string SaveAttachmentViewModel_OnOpenFile_File_Error {
            get {
                return ResourceManager.GetString("SaveAttachmentViewModel_OnOpenFile_File_Error", resourceCulture);
            }
        }
        
        public static string SaveAttachmentViewModel_OnOpenFile_Unable_to_open_the_file__ {
            get {
                return ResourceManager.GetString("SaveAttachmentViewModel_OnOpenFile_Unable_to_open_the_file__", resourceCulture);
            }
        }
        
        public static string SaveAttachmentViewModel_SaveAttachmentViewModel__0__of__1____About__2__seconds {
            get {
                return ResourceManager.GetString("SaveAttachmentViewModel_SaveAttachmentViewModel__0__of__1____About__2__seco" +
                        "nds", resourceCulture);
            }
        }
        
        public static string SaveAttachmentViewModel_SaveAttachmentViewModel__0__of__1____Starting {
            get {
                return ResourceManager.GetString("SaveAttachmentViewModel_SaveAttachmentViewModel__0__of__1____Starting", resourceCulture);
            }
        }
        
        public static string SaveAttachmentViewModel_SaveAttachmentViewModel_Attachment_Download_Failed {
            get {
                return ResourceManager.GetString("SaveAttachmentViewModel_SaveAttachmentViewModel_Attachment_Download_Failed", resourceCulture);
            }
        }
        
        public static string SaveAttachmentViewModel_SaveAttachmentViewModel_OK {
            get {
                return ResourceManager.GetString("SaveAttachmentViewModel_SaveAttachmentViewModel_OK", resourceCulture);
            }
        }
        
        public static string SaveAttachmentViewModel_SaveAttachmentViewModel_There_was_an_error_downloading_the_file_attachment_ {
            get {
                return ResourceManager.GetString("SaveAttachmentViewModel_SaveAttachmentViewModel_There_was_an_error_downloadin" +
                        "g_the_file_attachment_", resourceCulture);
            }
        }
        
        public static string ScheduleDialogView_ScheduleWithGoogle {
            get {
                return ResourceManager.GetString("ScheduleDialogView_ScheduleWithGoogle", resourceCulture);
            }
        }
        
        public static string ScheduleDialogView_ScheduleWithOutlook {
            get {
                return ResourceManager.GetString("ScheduleDialogView_ScheduleWithOutlook", resourceCulture);
            }
        }
        
        public static string ScheduleDialogView_SelectID {
            get {
                return ResourceManager.GetString("ScheduleDialogView_SelectID", resourceCulture);
            }
        }
        
        public static string ScheduleDialogView_Title {
            get {
                return ResourceManager.GetString("ScheduleDialogView_Title", resourceCulture);
            }
        }
        
        public static string ScheduleDialogViewModel_CreateOutlookMeetingRequest_Failed_to_connect_to_Outlook_to_schedule_meeting {
            get {
                return ResourceManager.GetString("ScheduleDialogViewModel_CreateOutlookMeetingRequest_Failed_to_connect_to_Outl" +
                        "ook_to_schedule_meeting", resourceCulture);
            }
        }
        
        public static string ScheduleDialogViewModel_CreateOutlookMeetingRequest_OK {
            get {
                return ResourceManager.GetString("ScheduleDialogViewModel_CreateOutlookMeetingRequest_OK", resourceCulture);
            }
        }
        
        public static string ScheduleDialogViewModel_CreateOutlookMeetingRequest_Outlook_Evmevo_Diff_Users {
            get {
                return ResourceManager.GetString("ScheduleDialogViewModel_CreateOutlookMeetingRequest_Outlook_Evmevo_Diff_Users", resourceCulture);
            }
        }
        
        public static string ScheduleDialogViewModel_CreateOutlookMeetingRequest_Outlook_plugin {
            get {
                return ResourceManager.GetString("ScheduleDialogViewModel_CreateOutlookMeetingRequest_Outlook_plugin", resourceCulture);
            }
        }
        
        public static string ScheduleDialogViewModel_CreateOutlookMeetingRequest_The_CalnoVel_cannot_be_loaded_and_has_been_disabled_by_Outlook_ {
            get {
                return ResourceManager.GetString("ScheduleDialogViewModel_CreateOutlookMeetingRequest_The_CalnoVel_c" +
                        "annot_be_loaded_and_has_been_disabled_by_Outlook_", resourceCulture);
            }
        }
        
        public static string ScheduleDialogViewModel_Outlook_In_Bad_State {
            get {
                return ResourceManager.GetString("ScheduleDialogViewModel_Outlook_In_Bad_State", resourceCulture);
            }
        }
        
        public static string ScheduleDialogViewModel_ScheduleDialogViewModel_Other {
            get {
                return ResourceManager.GetString("ScheduleDialogViewModel_ScheduleDialogViewModel_Other", resourceCulture);
            }
        }
        
        public static string ScheduleDialogViewModel_ScheduleDialogViewModel_Outlook_Calendar {
            get {
                return ResourceManager.GetString("ScheduleDialogViewModel_ScheduleDialogViewModel_Outlook_Calendar", resourceCulture);
            }
        }
        
        public static string ScheduleDialogViewModel_SelectDialIn_Select_at_least_1_dial_in {
            get {
                return ResourceManager.GetString("ScheduleDialogViewModel_SelectDialIn_Select_at_least_1_dial_in", resourceCulture);
            }
        }
        
        public static string ScheduleDialogViewModel_SelectDialIn_Select_International_Dial_ins {
            get {
                return ResourceManager.GetString("ScheduleDialogViewModel_SelectDialIn_Select_International_Dial_ins", resourceCulture);
            }
        }
        
        public static string ScheduleDialogViewModel_Unable_To_Reach_Outlook {
            get {
                return ResourceManager.GetString("ScheduleDialogViewModel_Unable_To_Reach_Outlook", resourceCulture);
            }
        }
        
        public static string ScheduleTheMeetingWithYourCalendarApplication {
            get {
                return ResourceManager.GetString("ScheduleTheMeetingWithYourCalendarApplication", resourceCulture);
            }
        }
        
        public static string ScheduleWithYourCalendarApplication {
            get {
                return ResourceManager.GetString("ScheduleWithYourCalendarApplication", resourceCulture);
            }
        }
        
        public static string SchedulingWithAutoCall {
            get {
                return ResourceManager.GetString("SchedulingWithAutoCall", resourceCulture);
            }
        }
        
        public static string ScreenNotificationViewModel_Title__0__is_now_sharing_a_screen_ {
            get {
                return ResourceManager.GetString("ScreenNotificationViewModel_Title__0__is_now_sharing_a_screen_", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
