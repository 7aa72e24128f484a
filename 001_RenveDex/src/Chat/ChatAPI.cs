/*
 * Declares the managed half of a bridge to a native chat library. IChatClient is the asynchronous
 * surface the rest of the program calls: most methods report through a success delegate and an
 * error delegate that takes a message and an integer code. Below it sit the pieces that must match
 * the native side exactly: integer enums, Cdecl delegate types for native entry points and
 * callbacks, and Pack=1 sequential structs that copy native records field by field.
 * messaging_client_t holds the native entry points as delegates, and event_callbacks_t holds the
 * handlers for pushed events along with a context pointer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RenveDex.Models;
using Newtonsoft.Json;
using RestSharp;

namespace RenveDex.Chat
{
	/// <summary>
	/// One page of results. Conversation messages, room messages and search results all share this
	/// shape.
	/// </summary>
	public struct MessageList<T>
	{
		/// <summary>
		/// Paging token returned with the page. Its type matches the next parameter of
		/// GetMessagesForConversation, GetRoomMessages and Search (there called next_token), so it
		/// can be handed back to ask for the following page.
		/// </summary>
		public string next;
		/// <summary>
		/// The items of this page. This can be null when the struct is only default-initialized,
		/// because a struct gets no constructor run.
		/// </summary>
		public List<T> messages;
	}

	/// <summary>
	/// Operations that return a value synchronously (GetMentions, GetChatSDKVersion,
	/// GetMaxMessageLength) and the typing, close and open-conversation calls take no callbacks.
	/// Every other operation reports through ok and err delegates instead of a return value.
	/// </summary>
	public interface IChatClient : IDisposable
	{
		/// <summary>
		/// Takes an array of profile ids, matching ChatClientStartConversation, which receives a
		/// count plus a pointer to the ids.
		/// </summary>
		void StartConversation(string[] profileIds, Action<TextConversation> ok, Action<string, int> err);
		void GetConversation(string conversationID, Action<TextConversation> ok, Action<string, int> err);
		void SendMessage(TextMessage message, Action<TextMessage> ok, Action<string, int> err);
		/// <summary>
		/// Both dates are optional. With no next token the first page is requested, and limit
		/// defaults to 50 items.
		/// </summary>
		void GetMessagesForConversation(string conversationId, Action<MessageList<TextMessage>> ok, Action<string, int> err, DateTime? beforeDate = null, DateTime? afterDate = null, string next = null, uint limit = 50);
		void GetRecentConversations(Action<List<TextConversation>> ok, Action<string, int> err);
		void MarkConversationFavorite(string conversationId, Action ok, Action<string, int> err);
		void RemoveConversationFromFavorites(string conversationId, Action ok, Action<string, int> err);
		void GetFavoriteConversations(Action<List<TextConversation>> ok, Action<string, int> err);
		/// <summary>
		/// Positions are unsigned. MESSAGING_RESULT includes a code for a position less than one,
		/// so zero is a possible error case rather than a valid first slot.
		/// </summary>
		void SetPositionInFavorites(string conversationId, uint position, Action ok, Action<string, int> err);
		void GetPositionInFavorites(string conversationId, Action<uint> ok, Action<string, int> err);
		void MarkMessageRead(string conversationId, string messageId, Action ok, Action<string, int> err);
		void CreateRoom(string roomName, room_privacy_t roomPrivacy, room_type_t type, Action<ChatRoom> ok, Action<string, int> err);
		void GetAllRooms(Action<List<ChatRoom>> ok, Action<string, int> err);
		void GetVisibleRooms(Action<List<ChatRoom>> ok, Action<string, int> err);
		void GetHiddenRooms(Action<List<ChatRoom>> ok, Action<string, int> err);
		void UpdateRoom(ChatRoom room, Action<ChatRoom> ok, Action<string, int> err);
		void SendRoomMessage(ChatRoomMessage roomMessage, Action<ChatRoomMessage> ok, Action<string, int> err);
		void GetRoomMessages(string roomId, Action<MessageList<ChatRoomMessage>> ok, Action<string, int> err, DateTime? beforeDate = null, DateTime? afterDate = null, string next = null, uint limit = 50);
		/// <summary>
		/// Typing indicators take no callback, so a caller learns nothing about whether the call
		/// succeeded.
		/// </summary>
		void SetTypingIndicatorOn(string conversationId);
		void SetTypingIndicatorOff(string conversationId);
		void SetConversationVisibility(string convId, visibility_t visibility, Action ok, Action<string, int> err);
		void ChangeRoomVisibility(string roomId, bool isVisible, Action<ChatRoom> ok, Action<string, int> err);
		/// <summary>
		/// OpenRoom reports back through ok and err, but CloseRoom takes no callback.
		/// MESSAGING_RESULT has a code for a room that has not been opened.
		/// </summary>
		void OpenRoom(string roomId, Action<ChatRoom> ok, Action<string, int> err);
		void CloseRoom(string roomId);
		void SetVisibleRoomPosition(string roomId, uint position, Action ok, Action<string, int> err);
		void OpenConversation(string conversationId);
		void CloseConversation(string conversationId);
		void AddMemberToRoom(string roomId, string profileId, Action ok, Action<string, int> err);
		void UpdateMembershipInRoom(string roomId, string profileId, room_membership_role_t role, Action ok, Action<string, int> err);
		void RemoveMembershipInRoom(string roomId, string profileId, Action ok, Action<string, int> err);
		void DeleteRoom(string roomId, Action ok, Action<string, int> err);
		void GetRoom(string roomID, Action<ChatRoom> ok, Action<string, int> err);
		void MarkRoomMessageRead(string roomId, string messageId, Action ok, Action<string, int> err);
		/// <summary>
		/// Returns the list directly instead of through a callback. filter is optional and defaults
		/// to null.
		/// </summary>
		List<ChatRoomMention> GetMentions(string roomId, string filter = null);
		/// <summary>
		/// progressUpdated receives an int and returns a bool to the downloader. completed takes no
		/// arguments, so it carries no file information beyond the filePath the caller already
		/// passed.
		/// </summary>
		void DownloadConversationAttachment(string conversationID, string messageID, string filePath, Func<int, bool> progressUpdated, Action completed, Action<string, int> failed);
		void DownloadRoomAttachment(string roomID, string messageID, string filePath, Func<int, bool> progressUpdated, Action completed, Action<string, int> failed);
		/// <summary>
		/// Unlike GetMessagesForConversation, this method lists afterDate before beforeDate. A
		/// positional call copied from the message methods would therefore swap the range, so named
		/// arguments are the safer choice here. max_results defaults to 50.
		/// </summary>
		void Search(string query, string profile_id, string next_token, string type_id, resource_type_t type, Action<MessageList<MessageSearchResult>> ok, Action<string, int> err, uint max_results = 50, DateTime? afterDate = null, DateTime? beforeDate = null);
		string GetChatSDKVersion();
		/// <summary>
		/// Synchronous. MESSAGING_RESULT has a code for a message that is too long, which pairs
		/// with this limit.
		/// </summary>
		int GetMaxMessageLength();
		/// <summary>
		/// audioQualityRating defaults to 0 when no rating is given, and ok receives a string.
		/// </summary>
		void SendCustomerFeedback(string comments, string filePath, Action<string> ok, Action<string, int> err, uint audioQualityRating = 0);
		void UpdateConversationMuteOption(string convID, ConversationMuteOption muteOption, Action succeeded, Action<string, int> error);
		void UpdateRoomMuteOption(string roomID, ConversationMuteOption muteOption, Action succeeded, Action<string, int> error);
		void BootStrap(visibility_t visibility, Action<Bootstrap> ok, Action<string, int> err);
	}

	/// <summary>
	/// These values cross the native boundary as plain ints, so every member's number is fixed by
	/// its position after the last explicit value. Inserting or reordering a member renumbers
	/// everything after it up to the next explicit assignment.
	/// </summary>
	public enum MESSAGING_RESULT : int
	{
		/// <summary>
		/// Numbered from 0: OK is 0, FAILED is 1, and so on up to CLIENT_UNINITIALIZED at 5.
		/// </summary>
		CHIME_MESSAGING_ERROR_OK,
		CHIME_MESSAGING_ERROR_FAILED,
		CHIME_MESSAGING_ERROR_NOT_IMPLEMENTED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT,
		CHIME_MESSAGING_ERROR_NULL_HANDLE,
		CHIME_MESSAGING_ERROR_CLIENT_UNINITIALIZED,
		/// <summary>
		/// Explicit values start new blocks here. 199 marks the end of the global block, and
		/// INVALID_SESSION_TOKEN is 300, so AUTHORIZATION becomes 301.
		/// </summary>
		CHIME_MESSAGING_ERROR_GLOBAL_ERRORS_END = 199,
		CHIME_MESSAGING_ERROR_INVALID_SESSION_TOKEN = 300,
		CHIME_MESSAGING_ERROR_AUTHORIZATION,
		/// <summary>
		/// Starts at 499, so counting on gives INTERNAL_FAILURE 500, RESOURCE_NOT_FOUND 515,
		/// NETWORK_CONNECTION 518 and SERVICE_UNAUTHORIZED 524.
		/// </summary>
		CHIME_MESSAGING_ERROR_CORE_INCOMPLETE_SIGNATURE = 499,
		CHIME_MESSAGING_ERROR_CORE_INTERNAL_FAILURE,
		CHIME_MESSAGING_ERROR_CORE_INVALID_ACTION,
		CHIME_MESSAGING_ERROR_CORE_INVALID_CLIENT_TOKEN_ID,
		CHIME_MESSAGING_ERROR_CORE_INVALID_PARAMETER_COMBINATION,
		CHIME_MESSAGING_ERROR_CORE_INVALID_QUERY_PARAMETER,
		CHIME_MESSAGING_ERROR_CORE_INVALID_PARAMETER_VALUE,
		CHIME_MESSAGING_ERROR_CORE_REQUIRED_ACTION,
		CHIME_MESSAGING_ERROR_CORE_REQUIRED_AUTHENTICATION_TOKEN,
		CHIME_MESSAGING_ERROR_CORE_REQUIRED_PARAMETER,
		CHIME_MESSAGING_ERROR_CORE_OPT_IN_REQUIRED,
		CHIME_MESSAGING_ERROR_CORE_REQUEST_EXPIRED,
		CHIME_MESSAGING_ERROR_CORE_SERVICE_UNAVAILABLE,
		CHIME_MESSAGING_ERROR_CORE_THROTTLING,
		CHIME_MESSAGING_ERROR_CORE_VALIDATION,
		CHIME_MESSAGING_ERROR_CORE_ACCESS_DENIED,
		CHIME_MESSAGING_ERROR_CORE_RESOURCE_NOT_FOUND,
		CHIME_MESSAGING_ERROR_CORE_UNRECOGNIZED_CLIENT,
		CHIME_MESSAGING_ERROR_CORE_MALFORMED_QUERY_STRING,
		CHIME_MESSAGING_ERROR_CORE_NETWORK_CONNECTION,
		CHIME_MESSAGING_ERROR_SERVICE_BAD_REQUEST,
		CHIME_MESSAGING_ERROR_SERVICE_FORBIDDEN,
		CHIME_MESSAGING_ERROR_SERVICE_NOT_FOUND,
		CHIME_MESSAGING_ERROR_SERVICE_PAY_LOAD_TOO_LARGE,
		CHIME_MESSAGING_ERROR_SERVICE_RESOURCE_ALREADY_EXISTS,
		CHIME_MESSAGING_ERROR_SERVICE_UNAUTHORIZED,
		/// <summary>
		/// A new block starts at 1000. For example, JUGGERNAUT_REQUIRED is 1001 and
		/// CLIENT_CONFIG_REQUIRED is 1002.
		/// </summary>
		CHIME_MESSAGING_ERROR_RESOURCE_ALREADY_EXIST_INVALID_RESPONSE = 1000,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_JUGGERNAUT_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_CLIENT_CONFIG_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_EVENT_CALLBACKS_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_DEVICE_CHANNEL_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_PROFILE_ID_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_MESSAGING_ENDPOINT_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_TOKEN_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_CONVERSATION_MESSAGE_HANDLER_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_CONVERSATION_MESSAGE_RECEIPT_HANDLER_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_CONVERSATION_UPDATE_HANDLER_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_CONVERSATION_ID_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_MESSAGE_ID_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_CONTENT_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_PROFILE_IDS_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_CALLBACK_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_DATE_FORMAT,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_DATE_RANGE,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_NULL_ROOM,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_ROOM_NAME_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_ROOM_PRIVACY_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_ROOM_TYPE_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_ROOM_ID_REQUIRED,
		CHIME_MESSAGING_ERROR_ROOM_NOT_OPENED,
		CHIME_MESSAGING_ERROR_SUBSCRIPTION_NOT_SUCCESSFUL,
		CHIME_MESSAGING_ERROR_UNSUBSCRIPTION_NOT_SUCCESSFUL,
		CHIME_MESSAGING_ERROR_CONVERSATION_NOT_FOUND,
		CHIME_MESSAGING_ERROR_ROOM_NOT_FOUND,
		CHIME_MESSAGING_ERROR_WRONG_ROOM_TYPE,
		CHIME_MESSAGING_ERROR_INVALID_ROOM_NAME,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_NO_PROPERTIES_TO_UPDATE,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_POSITION_LESS_THAN_ONE,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_INVALID_MEMBERSHIP_ROLE,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_CLIENT_CONFIG_HAS_INVALID_END_MARKER,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_JUGG_SESSION_ID_ERROR,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_MENTIONS_LIST_REQUIRED,
		CHIME_MESSAGING_ERROR_MENTION_ALL_LIMIT_EXCEEDED,
		CHIME_MESSAGING_ERROR_MENTION_PRESENT_LIMIT_EXCEEDED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_FILE_PATH_REQUIRED,
		CHIME_MESSAGING_ERROR_FILE_NOT_FOUND,
		CHIME_MESSAGING_ERROR_FILE_TOO_LARGE,
		CHIME_MESSAGING_ERROR_UPLOAD_FAILURE,
		CHIME_MESSAGING_ERROR_DOWNLOAD_FAILURE,
		CHIME_MESSAGING_ERROR_MESSAGE_HAS_NO_ATTACHMENT,
		CHIME_MESSAGING_ERROR_INVALID_ATTACHMENT_TYPE,
		CHIME_MESSAGING_ERROR_TRANSFER_ABORTED,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_SEARCH_QUERY_REQUIRED,
		CHIME_MESSAGING_ERROR_AT_LEAST_ONE_ADMIN_REQUIRED,
		CHIME_MESSAGING_ERROR_NULL_MOBILE_PUSH_PAYLOAD,
		CHIME_MESSAGING_ERROR_MESSAGE_TOO_LONG,
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_PROFILE_CHANNEL_REQUIRED_FOR_TABSYNC,
		CHIME_MESSAGING_ERROR_JSON_PARSING_FAILED,
		CHIME_MESSAGING_ERROR_SSL_VERIFICATION_REQUIRED,
		CHIME_MESSAGING_ERROR_INVALID_ATTACHMENT_NAME,
		/// <summary>
		/// The trailing comma is legal C# and adds no member.
		/// </summary>
		CHIME_MESSAGING_ERROR_INVALID_ARGUMENT_INSTRUMENTATION_CLIENT_REQUIRED,
	}

	/// <summary>
	/// Implicit values 0, 1 and 2.
	/// </summary>
	public enum filter_t : int
	{
		all_conversations,
		recent_conversations,
		favorite_conversations
	}

	/// <summary>
	/// Numbering starts at 1, so 0, which is also default for this enum, matches no named member.
	/// </summary>
	public enum room_invite_preference_t : int
	{
		administrators_invite_only = 1,
		all_members_invite = 2
	}

	/// <summary>
	/// Values run from 0 (UNKNOWN) to 9 (CALENDAR). profile_t stores this as a uint rather than as
	/// this enum, so a cast is needed to compare.
	/// </summary>
	public enum profile_type_t : int
	{
		PROFILE_TYPE_UNKNOWN,
		PROFILE_TYPE_IDP,
		PROFILE_TYPE_POTS,
		PROFILE_TYPE_PIN,
		PROFILE_TYPE_WEB_VIEWER,
		PROFILE_TYPE_RECORDER,
		PROFILE_TYPE_CONTACTS,
		PROFILE_TYPE_MEETING_BOT,
		PROFILE_TYPE_BOT,
		PROFILE_TYPE_CALENDAR
	}

	/// <summary>
	/// Implicit values 0 to 2.
	/// </summary>
	public enum resource_type_t : int
	{
		message_resource_type,
		room_resource_type,
		conversation_resource_type
	}

	/// <summary>
	/// Used by notification_preferences_t and the preference setters, once for mobile and once for
	/// desktop. The values are 0, 1 and 2.
	/// </summary>
	public enum notification_preferences_options_t : int
	{
		never_notify,
		always_notify,
		direct_only_notify
	}

	/// <summary>
	/// Values run from 0 (UNKNOWN) to 4 (CONNECTED).
	/// </summary>
	public enum push_connection_status_t : int
	{
		PUSH_STATUS_UNKNOWN,
		PUSH_STATUS_DISCONNECTING,
		PUSH_STATUS_DISCONNECTED,
		PUSH_STATUS_CONNECTING,
		PUSH_STATUS_CONNECTED
	}

	/// <summary>
	/// Each delegate type here is marked Cdecl so the runtime can turn it into a native function
	/// pointer. A managed delegate given to native code must stay referenced for as long as native
	/// code may call it, otherwise the garbage collector can reclaim it.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void conversation_typing_indicator_t(IntPtr typing_indicator, IntPtr context);

	/// <summary>
	/// Result callbacks share one shape: a pointer to the payload, a MESSAGING_RESULT, an error
	/// text marshaled as LPStr, and the caller's context pointer last.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void notification_preferences_callback_t(IntPtr preferences, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]string error_message, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void room_list_callback_t(IntPtr rooms, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]string error_message, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void log_callback_t(int verbosity, [MarshalAs(UnmanagedType.LPStr)] string message);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void conversation_messages_list_callback_t(IntPtr conversation_messages_list, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]string error_message, IntPtr context);

	/// <summary>
	/// Delivers three lists in one callback: rooms, favorite conversations and recent
	/// conversations, each as its own pointer.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void conversations_rooms_list_callback_t(IntPtr rooms, IntPtr favorite_conversations, IntPtr recent_conversations, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]string error_message, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void room_callback_t(IntPtr room, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]string error_message, IntPtr context);

	/// <summary>
	/// Event handlers get a payload pointer, a metadata pointer and the context. Unlike result
	/// callbacks, they carry no result code.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void conversation_messages_list_event_handler_t(IntPtr message_list, IntPtr metadata, IntPtr context);

	/// <summary>
	/// Progress arrives as a 64-bit value, and the handler answers with an int.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int attachment_progress_callback_t(long progress, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void conversation_callback_t(IntPtr conversation, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]string error_message, IntPtr context);

	/// <summary>
	/// This callback has an extra request_token pointer between the message and the result code,
	/// unlike the other result callbacks.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void conversation_message_callback_t(IntPtr conversation_message, IntPtr request_token, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]string error_message, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void conversations_list_callback_t(IntPtr conversation_list, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]string error_message, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void customer_feedback_callback_t(IntPtr feedback, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]string error_message, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void messaging_callback_t(MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]string error_message, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void messaging_status_event_handler_t(MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]string status_message, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void parse_mobile_payload_callback_t(IntPtr results, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]string error_message, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void parse_resource_identifier_callback_t(IntPtr identifier, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]string error_message, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void room_delete_event_Handler_t(IntPtr room, IntPtr metaData, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void room_event_callback_t(IntPtr room, IntPtr metaData, IntPtr context);

	/// <summary>
	/// Takes a handle and the raw payload string, with no context parameter.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void OnMobilePushMessage(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)]string payload);

	/// <summary>
	/// Native entry points take the client pointer first and return an int status. The asynchronous
	/// ones take the callback and context last. Profile ids go as a count plus one pointer, so the
	/// array they point to must stay valid for the call.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int ChatClientStartConversation(IntPtr peer, uint profile_count, IntPtr profile_ids, conversation_callback_t callback, IntPtr context);

	/// <summary>
	/// position here is a signed int, while ChatClientSetVisibileRoomPositionAsync takes a uint.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int ChatClientSetConversationPositionInFavorites(IntPtr peer, string conversation_id, int position, messaging_callback_t callback, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int ChatClientSetTypingIndicatorOn(IntPtr peer, string conversation_id);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int ChatClientSetTypingIndicatorOff(IntPtr peer, string conversation_id);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int ChatClientUpdateRoomMembershipAsync(IntPtr peer, [MarshalAs(UnmanagedType.LPStr)]string room_id, [MarshalAs(UnmanagedType.LPStr)]string profile_id, room_membership_role_t role, messaging_callback_t callback, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int ChatClientUpdateRoomAsync(IntPtr peer, IntPtr room, room_callback_t callback, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int ChatClientSetRoomVisibiltyAsync(IntPtr peer, [MarshalAs(UnmanagedType.LPStr)]string room_id, visibility_t visibility, messaging_callback_t callback, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int ChatClientSetVisibileRoomPositionAsync(IntPtr peer, string room_id, uint position, messaging_callback_t callback, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int ChatClientSetConversationVisibilityAsync(IntPtr peer, [MarshalAs(UnmanagedType.LPStr)]string conversation_id, visibility_t visibility, messaging_callback_t callback, IntPtr context);

	/// <summary>
	/// Returns nothing, so setting the token gives no status back.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void ChatClientSetSessionToken(IntPtr peer, [MarshalAs(UnmanagedType.LPStr)]string token);

	/// <summary>
	/// The notification setters name their first parameter handle rather than peer but sit in the
	/// same entry-point table.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int ChatClientSetConversationNotificationPreferencesAsync(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)]string conversation_id, notification_preferences_options_t mobile_preferences, notification_preferences_options_t desktop_preferences, messaging_callback_t callback, IntPtr context);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate int ChatClientSetRoomNotificationPreferencesAsync(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)]string room_id, notification_preferences_options_t mobile_preferences, notification_preferences_options_t desktop_preferences, messaging_callback_t callback, IntPtr context);

// Structs

	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct mobile_payload_t
	{
		/// <summary>
		/// Same two LPStr fields in the same order as parse_mobile_payload_results_t. With Pack=1,
		/// the two layouts are identical.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string conversation_id;
		[MarshalAs(UnmanagedType.LPStr)]
		public string room_id;
	};

	/// <summary>
	/// With Pack=1 there is no padding, so each struct here must match its native record byte for
	/// byte. Adding, removing or reordering a field shifts every later offset.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct mention_t
	{
		/// <summary>
		/// A span inside the message text, given as a start position and a length.
		/// </summary>
		public uint start_index;
		public uint length;
		/// <summary>
		/// room_member_t is embedded by value, so its size is part of this struct's size and of
		/// every later offset. replacement is a raw pointer the reader must convert itself.
		/// </summary>
		public room_member_t member;
		public IntPtr replacement;
	};

	/// <summary>
	/// A count paired with a pointer. The count tells how many mention_t entries to read from
	/// mentions.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct mentions_list_t
	{
		public uint mentions_count;
		public IntPtr mentions;
	};

	 /// <summary>
	 /// file_name is left as a raw pointer, while content_type is marshaled as an LPStr, so only
	 /// file_name needs manual conversion.
	 /// </summary>
	 [StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct attachment_t
	{
		public IntPtr file_name;
		[MarshalAs(UnmanagedType.LPStr)]
		public string content_type;
		/// <summary>
		/// A 32-bit unsigned length. thumbnail_t is embedded by value right after it.
		/// </summary>
		public uint content_length;
		public thumbnail_t thumbnail;
	};

	 [StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct resource_metadata_t
	{
		/// <summary>
		/// A flag carried as a uint, not a bool, which keeps it four bytes wide.
		/// </summary>
		public uint is_noisy;
	};

	 [StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct customer_feedback_t
	{
		/// <summary>
		/// Raw pointer, converted by the reader.
		/// </summary>
		public IntPtr reference_id;
	};

	/// <summary>
	/// profile_t is embedded by value before presence_channel, so its field sizes decide where
	/// presence_channel sits.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct conversation_member_t
	{
		public profile_t profile;
		[MarshalAs(UnmanagedType.LPStr)]
		public string presence_channel;
	}

	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct conversation_message_t
	{	
		[MarshalAs(UnmanagedType.LPStr)]
		public string conversation_id;
		[MarshalAs(UnmanagedType.LPStr)]
		public string message_id;
		/// <summary>
		/// content is a raw pointer, not an LPStr string, so the message body must be read
		/// manually.
		/// </summary>
		public IntPtr content;
		[MarshalAs(UnmanagedType.LPStr)]
		public string created_on_date;
		[MarshalAs(UnmanagedType.LPStr)]
		public string updated_on_date;
		/// <summary>
		/// The four uint fields from is_edited to is_system_message are carried as 32-bit unsigned
		/// values.
		/// </summary>
		public uint is_edited;
		public uint delivery_count;
		public uint read_count;
		public uint is_system_message;
		/// <summary>
		/// sender and attachment are embedded whole, so this struct's size includes a full
		/// profile_t and a full attachment_t.
		/// </summary>
		public profile_t sender;
		public attachment_t attachment;
	}

	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct conversation_t
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string conversation_id;
		/// <summary>
		/// The flags here are signed ints, unlike the uint flags in conversation_message_t.
		/// </summary>
		public int is_favorite;
		public int is_visible;
		/// <summary>
		/// members_count gives how many entries to read from members.
		/// </summary>
		public uint members_count;
		public IntPtr members;
		public int unread_count;
		/// <summary>
		/// A whole conversation_message_t is embedded by value, so any change to that struct also
		/// moves conversation_preferences.
		/// </summary>
		public conversation_message_t last_message;
		public IntPtr conversation_preferences;
	}

	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct conversation_messages_list_t
	{
		/// <summary>
		/// next is a raw pointer here, while room_members_list_t marshals its next as an LPStr
		/// string.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string conversation_id;
		public uint messages_count;
		public IntPtr messages;
		public IntPtr next;
	}

	 [StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct conversation_preferences_t
	{
		/// <summary>
		/// Raw pointer. notification_preferences_t is the two-field record of mobile and desktop
		/// options.
		/// </summary>
		public IntPtr notification_preferences;
	};

	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct conversations_list_t
	{
		/// <summary>
		/// A count plus a pointer, read the same way as the other list records.
		/// </summary>
		public uint conversations_count;
		public IntPtr conversations;
	}

	/// <summary>
	/// Handlers are stored as delegate fields, so each one assigned here must stay referenced while
	/// native code can raise events. context comes first in the layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct event_callbacks_t
	{
		public IntPtr context;
		public messaging_status_event_handler_t message_status_event_handler;
		public ChatClientConversationHandler new_conversation_handler;
		public ChatClientConversationMessageHandler conversation_message_receipt_handler;
		public ChatClientConversationMessageHandler conversation_message_handler;
		public ChatClientConversationListHandler favorite_conversations_change_handler;
		public ChatClientConversationListHandler recent_conversations_change_handler;
		public room_membership_delete_event_handler_t room_membership_delete_event_handler;
		public room_delete_event_Handler_t room_deleted_event_handler;
		public room_message_event_callback_t room_message_event_handler;
		public room_event_callback_t room_update_event_handler;
		public room_list_event_handler_t visible_rooms_change_handler;
		public conversation_typing_indicator_t conversation_typing_indicator_on_handler;
		public conversation_typing_indicator_t conversation_typing_indicator_off_handler;
		/// <summary>
		/// Destroy sits between the typing handlers and the message-list handler. Its position in
		/// the layout is what the native side relies on, not its name.
		/// </summary>
		public ChatClientEventCallbacksDestroy Destroy;
		public conversation_messages_list_event_handler_t conversation_messages_list_event_handler;
	}

	 [StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct notification_preferences_t
	{
		public notification_preferences_options_t mobile_preferences;
		public notification_preferences_options_t desktop_preferences;
	};

	/// <summary>
	/// A table of native entry points held as delegates. Field order must match the native table
	/// exactly, because each field is located by its offset, not by its name.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct messaging_client_t
	{
		public ChatClientStartConversation StartConversationAsync;
		public ChatClientGetConversationsAsync GetConversationsAsync;
		public ChatClientSetConversationPositionInFavorites SetConversationPositionInFavorites;
		public ChatClientMarkConversationFavorite MarkConversationFavorite;
		public ChatClientGetConversationMessages GetConversationMessagesAsync;
		public ChatClientSendConversationMessage SendConversationMessageAsync;
		public ChatClientMarkLastMessageRead MarkLastMessageReadAsync;
		public ChatClientSetTypingIndicatorOn SetTypingIndicatorOn;
		public ChatClientSetTypingIndicatorOff SetTypingIndicatorOff;
		public ChatClientCreateRoomAsync CreateRoomAsync;
		public ChatClientGetRoomsAsync GetRoomsAsync;
		public ChatClientOpenRoomAsync OpenRoomAsync;
		public ChatClientCloseRoom CloseRoom;
		public ChatClientSendRoomMessageAsync SendRoomMessageAsync;
		public ChatClientGetRoomMessagesAsync GetRoomMessagesAsync;
		public ChatClientAddMemberToRoomAsync AddMemberToRoomAsync;
		public ChatClientUpdateRoomMembershipAsync UpdateRoomMembershipAsync;
		public ChatClientRemoveMembershipInRoomAsync RemoveMembershipInRoomAsync;
		public ChatClientUpdateRoomAsync UpdateRoomAsync;
		public ChatClientSetRoomVisibiltyAsync SetRoomVisibilityAsync;
		public ChatClientSetVisibileRoomPositionAsync SetVisibleRoomPositionAsync;
		public ChatClientMarkLastRoomMessageReadAsync MarkLastRoomMessageReadAsync;
		public ChatClientOpenConversation OpenConversation;
		public ChatClientCloseConversation CloseConversation;
		public ChatClientDeleteRoomAsync DeleteRoomAsync;
		public ChatClientGetConversationAsync GetConversationAsync;
		public ChatClientSetConversationVisibilityAsync SetConversationVisibilityAsync;
		public ChatClientCalculateMentions CalculateMentions;
		public ChatClientGetRoomAsync GetRoomAsync;
		public ChatClientDownloadConversationAttachment DownloadConversationAttachmentAsync;
		public ChatClientDownloadRoomAttachment DownloadRoomAttachmentAsync;
		/// <summary>
		/// Unlike its neighbours, this one takes no callback and returns nothing.
		/// </summary>
		public ChatClientSetSessionToken SetSessionToken;
		public ChatClientSearchAsync SearchAsync;
		public OnMobilePushMessage MobilePushMessage;
		public ChatClientParseMobilePayload ParseMobilePayload;
		public ChatClientParseResourceIdentifier ParseResourceIdentifier;
		public ChatClientSendCustomerFeedback SendCustomerFeedback;
		public ChatClientGetVersion GetVersion;
		public ChatClientGetMaxMessageLength GetMaxMessageLength;
		/// <summary>
		/// Destroy is not last: the notification preference and bootstrap entries follow it, so new
		/// fields cannot simply be appended before it.
		/// </summary>
		public ChatClientDestroy Destroy;
		public ChatClientGetConversationNotificationPreferencesAsync GetConversationNotificationPreferencesAsync;
		public ChatClientSetConversationNotificationPreferencesAsync SetConversationNotificationPreferencesAsync;
		public ChatClientGetRoomNotificationPreferencesAsync GetRoomNotificationPreferencesAsync;
		public ChatClientSetRoomNotificationPreferencesAsync SetRoomNotificationPreferencesAsync;
		public ChatClientBootstrapAsync BootstrapAsync;
	};

	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct room_members_list_t
	{
		public uint member_count;
		public IntPtr members;
		/// <summary>
		/// next is marshaled as an LPStr string here, unlike the pointer-typed next in
		/// conversation_messages_list_t.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string next;
	}

	/// <summary>
	/// Two LPStr fields, laid out the same way as mobile_payload_t.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct parse_mobile_payload_results_t
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string conversation_id;
		[MarshalAs(UnmanagedType.LPStr)]
		public string room_id;
	}

	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct profile_t
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string profile_id;
		/// <summary>
		/// The three name and address fields are raw pointers that the reader converts itself,
		/// while profile_id is marshaled directly.
		/// </summary>
		public IntPtr display_name;
		public IntPtr full_name;
		public IntPtr email;
		/// <summary>
		/// Stored as a uint rather than profile_type_t. Cast it to profile_type_t to compare, for
		/// example 0 for UNKNOWN.
		/// </summary>
		public uint profile_type;
	}
}
