/*
 * A chat text message model, filled from server JSON, native library structs, push notifications,
 * search results, or created locally for sending. Per-recipient receipts determine both the
 * current user's state and a display string for the sender. MarkState posts a TextMessageAction
 * through the repository and copies the returned receipts, LockVersion and UpdatedAt back onto
 * this instance. Equality uses the server Id when both sides have one, and falls back to the
 * client-generated ClientUUID when either side lacks one.
 */
using RenveDex.Chat;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;
using RenveDex.Models.Repositories;
using RenveDex.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// The URL bindings fill the {text_conversation_id} placeholder from TextConversation.Id, so
    /// TextConversation must be set before repository calls.
    /// </summary>
    [KnownType(typeof(MessageTextConversationResults))]
    [ResourceInfo("/text_conversations/{text_conversation_id}/text_messages", RemoteType = "text_message", URLParameterBindings = new string[] { "text_conversation_id", "TextConversation.Id" })]
    public class TextMessage : AbstractMessage, IEquatable<TextMessage>
    {
        // Backing field for State, so the setter can skip notifications when the value does not
        // change.
        private MessageState _state;

        // ============== INSTANCE PROPERTIES ==============
        [DeserializeFrom("text_conversation")]
        public TextConversation TextConversation { get; set; }

        [DeserializeFrom("noisy?")]
        public bool IsNoisy { get; set; }

        [DeserializeFrom("state")]
        [Obsolete("Use StateForCurrentUser instead")]
        public MessageState State
        {
            get { return _state; }
            set
            {
                // Assigning an equal value does nothing; a real change raises notifications for
                // State and for both derived state properties.
                if (_state != value)
                {
                    _state = value;
                    RaisePropertyChanged(() => State);
                    RaisePropertyChanged(() => StateForCurrentUser);
                    RaisePropertyChanged(() => StateForDisplay);
                }
            }
        }

        [DeserializeFrom("text_message_receipts")]
        [Obsolete("use the VM DisplayState property instead")]
        public List<TextMessageReceipt> TextMessageReceipts { get; set; }

        // With no receipts this returns Sent. With receipts but no current user it returns Error.
        // If the user has a receipt its State is returned, and otherwise Sent.
        public MessageState StateForCurrentUser
        {
            get
            {
                if (TextMessageReceipts != null)
                {
                    var me = UserManager.Instance.GetUser();
                    if (me != null)
                    {
                        // Matches on the receipt's string ProfileId; if several match, Find
                        // returns the first.
                        var me_receipt = TextMessageReceipts.Find(profile => profile.ProfileId == me.Id);
                        if (me_receipt != null)
                        {
                            return me_receipt.State;
                        }
                    }
                    else
                    {
                        return MessageState.Error;
                    }
                }

                return MessageState.Sent;
            }
        }


        // Set only by the factory methods, because it has no deserialization attribute.
        public string ConversationId { get; private set; }

        public uint DeliveryCount { get; private set; }

        public uint ReadCount { get; private set; }

        // Messages not sent by the current user get null. With one receipt, its state maps to a
        // resource string, and any other state gives null. With several receipts the Read ones are
        // counted: 1 of 3 gives "Read by 1 of 3.", 0 gives "Sent." and 3 gives "Read by All.".
        [Obsolete("use the VM DisplayState property instead")]
        public string StateForDisplay
        {
            get
            {
                if(!this.IsOwnMessage)
                    return null;
                if (TextMessageReceipts == null)
                {
                    return Resources.TextMessage_Sending;
                }
                else if (TextMessageReceipts.Count == 1)
                {
                    switch (TextMessageReceipts.Single().State)
                    {
                        case MessageState.Delivered:
                            return Resources.TextMessage_Delivered;
                        case MessageState.Read:
                            return Resources.TextMessage_Read;
                        case MessageState.Sending:
                            return Resources.TextMessage_Sending;
                        case MessageState.Sent:
                            return Resources.TextMessage_Sent;
                        default:
                            return null;
                    }
                }
                else
                {
                    // An empty receipt list also reaches this branch, with a count of 0, so it
                    // shows "Sent.".
                    var read_index = TextMessageReceipts.Count(x => x.State == MessageState.Read);
                    if (read_index == 0)
                    {
                        return "Sent.";
                    }
                    else if (read_index == TextMessageReceipts.Count)
                    {
                        return "Read by All.";
                    }
                    else
                    {
                        return String.Format("Read by {0} of {1}.", read_index, TextMessageReceipts.Count);
                    }
                }
            }
        }

        // Allowed moves are delivered only from Sent, and read only from Sent or Delivered;
        // anything else returns false without a request. For example, read on a Delivered message
        // proceeds, and delivered on a Read message is refused. True means the request was issued,
        // not that it succeeded.
        public bool MarkState(TextMessageAction.MessageAction newState)
        {
            var currState = StateForCurrentUser;
            if ((newState == TextMessageAction.MessageAction.delivered && currState != MessageState.Sent) || (newState == TextMessageAction.MessageAction.read && currState != MessageState.Sent && currState != MessageState.Delivered))
            {
                return false;
            }

            var repo = EvmevoRepository<TextMessageAction>.Instance;

            // The success callback replaces receipts, LockVersion and UpdatedAt from the response,
            // which keeps later updates in line with the server's lock version.
            repo.Create(new TextMessageAction(this, newState), (action) =>
            {
                TextMessageReceipts = action.Message.TextMessageReceipts;
                LockVersion = action.Message.LockVersion;
                UpdatedAt = action.UpdatedAt;
            },
            (err) =>
            {
                // On failure local state is left as it was; the error is logged and a general
                // error is shown.
                LogManager.Instance.LogError(String.Format("Error setting message {0}'s state as {1}", Id, newState));
                err.ShowGeneralError(true);
            },
            true);

            return true;
        }

        // ============== INSTANCE METHODS ==============

        public TextMessage()
        {
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TextMessage);
        }

        // Two messages with Ids compare by ordinal Id only. If either Id is null or empty, the
        // ClientUUIDs are compared, and two null ClientUUIDs never match.
        public bool Equals(TextMessage other)
        {
            if (other == null)
                return false;

            if (!String.IsNullOrEmpty(Id) && !String.IsNullOrEmpty(other.Id))
            {
                return String.Equals(Id, other.Id, StringComparison.Ordinal);
            }
            else
            {
                // This lets a locally created message, which has no Id, equal the server copy that
                // carries the same ClientUUID.
                return ClientUUID != null && other.ClientUUID != null && String.Equals(ClientUUID, other.ClientUUID, StringComparison.Ordinal);
            }
        }

        // ============== CLASS METHODS ==============

        public static TextMessage CreateInstance(ExpressNotification notification)
        {
            // Returns null when the notification, its LibNotification or its Data is missing.
            if (notification == null || notification.LibNotification == null || notification.LibNotification.Data == null)
            { 
                return null;
            }

            var libNotification = notification.LibNotification;

            // ClientUUID is an empty string, not null, so two such messages without Ids would
            // compare equal through the ClientUUID fallback.
            return new TextMessage {
                 Id = libNotification.Id,
                 ClientUUID = String.Empty,
                 Content = notification.FormattedContent,
                 ConversationId = libNotification.Data.ConversationId,
                 ProfileId = libNotification.Data.Sender,
                 IsSystemMessage = libNotification.Data.IsSystemMessage,
                 Profile = new Profile { Id = libNotification.Data.Sender, FullName = libNotification.Title }
             };
        }

        // Maps a native conversation message, decoding UTF-8 content and keeping the caller's
        // ClientUUID so the result can match its local pending copy.
        public static TextMessage CreateInstance(conversation_message_t textMessage, string clientUUID)
        {
            var result = new TextMessage();

            result.Id = textMessage.message_id;
            result.ClientUUID = clientUUID;
            result.Content = NativeHelper.StringFromNativeUtf8(textMessage.content);
            result.ConversationId = textMessage.conversation_id;

            result.ProfileId = textMessage.sender.profile_id;
            result.ReadCount = textMessage.read_count;
            result.DeliveryCount = textMessage.delivery_count;

            // Only the value 1 counts as a system message; any other value is false.
            result.IsSystemMessage = textMessage.is_system_message == 1;
            result.Profile = Profile.CreateInstance(textMessage.sender);

            var attachment = textMessage.attachment;
            // An attachment is built only when the native struct's file name decodes to a
            // non-empty string.
            if (!String.IsNullOrEmpty(NativeHelper.StringFromNativeUtf8(attachment.file_name)))
            {
                result.Attachment = Attachment.CreateInstance(attachment, textMessage.message_id, textMessage.conversation_id, false);
            }

            DateTime tempDate;
            // Dates that fail to parse become DateTime.MinValue instead of throwing.
            result.CreatedAt = DateTime.TryParse(textMessage.created_on_date, out tempDate) ? tempDate : DateTime.MinValue;
            result.UpdatedAt = DateTime.TryParse(textMessage.updated_on_date, out tempDate) ? tempDate : DateTime.MinValue;

            return result;
        }

        // Builds an unsent local message with a fresh GUID ClientUUID, so Equals can pair it with
        // the server copy before it has an Id. Content is blanked whenever HasAttachmentOnly
        // reports true for the content and attachment.
        public static TextMessage CreateInstance(string conversationId, string profileId, string content, Attachment attachment = null)
        {
            return new TextMessage
            {
                ClientUUID = Guid.NewGuid().ToString(),
                ConversationId = conversationId,
                ProfileId = profileId,
                CreatedAt = DateTime.Now,
                Content = HasAttachmentOnly(content, attachment) ? string.Empty : content,
                Attachment = attachment
            };
        }

        // A search hit has no ClientUUID or UpdatedAt, and IsResult is set to true.
        public static TextMessage CreateInstance(search_message_result_t searchMessage)
        {
            var result = new TextMessage();

            result.Id = searchMessage.message_id;
            result.Content = NativeHelper.StringFromNativeUtf8(searchMessage.content);
            result.ConversationId = searchMessage.parent_id;
            result.ProfileId = searchMessage.sender.profile_id;
            result.IsResult = true;

            var attachment = searchMessage.attachment;
            if (!String.IsNullOrEmpty(NativeHelper.StringFromNativeUtf8(attachment.file_name)))
            {
                result.Attachment = Attachment.CreateInstance(attachment, searchMessage.message_id, searchMessage.parent_id, false);
            }

            DateTime tempDate;
            result.CreatedAt = DateTime.TryParse(searchMessage.created_on_date, out tempDate) ? tempDate : DateTime.MinValue;
            result.Profile = Profile.CreateInstance(searchMessage.sender);

            // The single placeholder receipt has State Unknown and no ProfileId. StateForDisplay
            // therefore returns null for the sender, and StateForCurrentUser finds no match for a
            // logged-in user and returns Sent.
            result.TextMessageReceipts = new List<TextMessageReceipt> { new TextMessageReceipt { State = MessageState.Unknown } };

            return result;
        }
    }
}
