/*
 * Declares Cdecl delegate types for calling into, and being called back from, a native chat
 * client. Most operation delegates take a peer or handle pointer first, then ids as managed
 * strings and larger text, paths and tokens as raw pointers, then a callback and an IntPtr
 * context, and return an int. The context pointer comes back through the callback, so one
 * caller-chosen value links a request to its reply. The handler delegates instead receive native
 * pointers and a context from the native side.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Chat
{
    /// <summary>
    /// Takes the payload as a raw pointer and returns void, so any result arrives only through the
    /// callback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ChatClientParseMobilePayload(IntPtr handle, IntPtr payload, parse_mobile_payload_callback_t callback, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ChatClientParseResourceIdentifier(IntPtr handle, IntPtr payload, parse_resource_identifier_callback_t callback, IntPtr context);

    /// <summary>
    /// Handler delegates invoked by native code: each gets native pointers plus the context it was
    /// registered with. The delegate instance must stay referenced from managed code while native
    /// code can still call it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ChatClientConversationListHandler(IntPtr conversations,
        IntPtr metadata,
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ChatClientConversationHandler(IntPtr conversation,
        IntPtr metadata,
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ChatClientConversationMessageHandler(IntPtr message,
        IntPtr metadata,
        IntPtr context);

    /// <summary>
    /// Open and close take only the peer and an id, with no callback, so their int return is the
    /// whole answer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientOpenConversation(IntPtr peer, string conversation_id);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientCloseConversation(IntPtr peer, string conversation_id);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ChatClientDestroy(IntPtr peer);

    /// <summary>
    /// Takes no handle, so the limit it returns does not depend on any client instance.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate uint ChatClientGetMaxMessageLength();

    /// <summary>
    /// is_favorite is an int, so the flag crosses the boundary as a number rather than as a
    /// marshalled bool.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientMarkConversationFavorite(IntPtr peer,
        string conversation_id,
        int is_favorite,
        messaging_callback_t callback,
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientGetConversation(IntPtr peer,
        filter_t filter,
        string profile_ids,
        conversations_list_callback_t callback,
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientGetConversationsAsync(IntPtr peer,
        filter_t filter,
        conversations_list_callback_t callback,
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientGetConversationAsync(IntPtr peer,
        string conversation_id,
        conversation_callback_t callback,
        IntPtr context);

    /// <summary>
    /// Paging takes two date strings, a uint limit and a raw next pointer;
    /// ChatClientGetRoomMessagesAsync uses the same shape.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientGetConversationMessages(IntPtr peer,
        string conversation_id,
        string created_after_date,
        string created_before_date,
        uint limit,
        IntPtr next,
        conversation_messages_list_callback_t callback,
        IntPtr context);

    /// <summary>
    /// Content, file path and request token travel as raw pointers, so the caller fills native
    /// memory for them and keeps it valid for the call. Both callbacks receive the same context
    /// pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientSendConversationMessage(IntPtr peer,
        string conversation_id,
        IntPtr content,
        IntPtr filePath,
        string contentType,
        IntPtr request_token,
        conversation_message_callback_t callback,
        attachment_progress_callback_t uploadProgressCallback,
        IntPtr context);

    /// <summary>
    /// The text fields are raw pointers while the two ratings are uint, so each text value needs
    /// its own native allocation.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientSendCustomerFeedback(IntPtr handle,
        IntPtr email, IntPtr comments,
        uint audio_quality_rating,
        IntPtr audio_problems,
        uint video_quality_rating,
        IntPtr video_problems,
        IntPtr log_file_path,
        IntPtr log_file_content_type,
        IntPtr client_request_token,
        customer_feedback_callback_t callback,
        IntPtr context);

    /// <summary>
    /// Conversation and room downloads share one shape: two string ids, a raw destination path
    /// pointer, a completion callback and a progress callback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientDownloadConversationAttachment(IntPtr handle,
        string conversation_id,
        string message_id,
        IntPtr file_path,
        messaging_callback_t callback,
        attachment_progress_callback_t download_progress_callback,
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientDownloadRoomAttachment(IntPtr handle,
        string room_id,
        string message_id,
        IntPtr file_path,
        messaging_callback_t callback,
        attachment_progress_callback_t download_progress_callback,
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientGetRoomAsync(IntPtr peer, string room_id,
        room_callback_t callback, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientGetRoomMessagesAsync(IntPtr peer,
        string room_id,
        string created_after_date,
        string created_before_date,
        uint limit,
        IntPtr next,
        room_messages_list_callback_t callback,
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientCreateRoomAsync(IntPtr peer,
        IntPtr room,
        room_callback_t callback,
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientDeleteRoomAsync(IntPtr peer,
        string room_id,
        messaging_callback_t callback,
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientOpenRoomAsync(IntPtr peer, string room_id,
        room_callback_t callback, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientCloseRoom(IntPtr peer, string room_id);

    /// <summary>
    /// Unlike most operations here, the callback comes before limit and next, so arguments must
    /// follow this order exactly.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientGetRoomsAsync(IntPtr peer,
        visibility_query_states visibility,
        room_list_callback_t callback,
        uint limit,
        IntPtr next,
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientAddMemberToRoomAsync(IntPtr peer, string room_id, string profile_id,
        messaging_callback_t callback, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientRemoveMembershipInRoomAsync(IntPtr peer, string room_id, string profile_id,
        messaging_callback_t callback, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientMarkLastMessageRead(IntPtr peer, string conversation_id, string message_id,
        messaging_callback_t callback, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientMarkLastRoomMessageReadAsync(IntPtr peer, string room_id, string message_id,
        messaging_callback_t callback, IntPtr context);

    /// <summary>
    /// Has no callback or context, so content and mentions are both raw pointers handed over with
    /// the call, and only the int comes back.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientCalculateMentions(IntPtr peer, string room_id, IntPtr content, IntPtr mentions);

    /// <summary>
    /// Takes the query as a raw pointer, the filters as strings plus a resource_type_t, a uint cap
    /// on results and a raw next token.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientSearchAsync
    (
        IntPtr peer,
        IntPtr query,
        string profile_id,
        string after,
        string before,
        string type_id,
        resource_type_t type,
        uint max_results,
        IntPtr next_token,
        search_results_callback_t callback,
        IntPtr context
    );

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientSendRoomMessageAsync(IntPtr peer,
        string room_id,
        IntPtr content,
        IntPtr filePath,
        string contentType,
        IntPtr request_token,
        room_message_callback_t callback,
        attachment_progress_callback_t uploadProgressCallback,
        IntPtr context);

    /// <summary>
    /// Takes a room visibility and a uint room limit, and reports through a single callback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientBootstrapAsync(IntPtr handle,
        visibility_t room_visibility,
        uint room_limit,
        conversations_rooms_list_callback_t callback,
        IntPtr context);

    /// <summary>
    /// Returns a raw pointer rather than a string, so the caller converts it to text itself.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr ChatClientGetVersion();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientGetConversationNotificationPreferencesAsync(IntPtr handle,
        string conversation_id,
        notification_preferences_callback_t callback,
        IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ChatClientGetRoomNotificationPreferencesAsync(IntPtr handle,
        string room_id,
        notification_preferences_callback_t callback,
        IntPtr context);

    /// <summary>
    /// Like ChatClientDestroy, it takes one pointer and returns nothing, so it has no way to report
    /// a failure.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ChatClientEventCallbacksDestroy(IntPtr handle);
}
