/*
 * The request model MarkState posts to change a message's state, with the URL built from the
 * message's conversation, its Id and the chosen action. The response is read back into Message.
 */
using System;
using RenveDex.Managers;
using RenveDex.Models.Serialization;
using RenveDex.Models.Attributes;

namespace RenveDex.Models
{
    /// <summary>
    /// The URL needs Message.TextConversation.Id, Message.Id and Action, so all three must be set
    /// before Create.
    /// </summary>
    [ResourceInfo("/text_conversations/{text_conversation_id}/text_messages/{text_message_id}/{action}", RemoteType="text_message", URLParameterBindings=new string[]{ "text_conversation_id", "Message.TextConversation.Id", "text_message_id", "Message.Id", "action", "Action" })]
    public class TextMessageAction : EvmevoModel
    {
        public enum MessageAction
        {
            delivered,
            read
        }

        // The key path "/" splits into two empty components; MarkState reads the updated receipts
        // and LockVersion from this property.
        [DeserializeFrom("/")]
        public TextMessage Message {get; set;}

        public MessageAction Action {get; set;}

        public TextMessageAction ()
        {
        }

        // Used by MarkState, which passes the message itself and the requested action.
        public TextMessageAction (TextMessage message, MessageAction action)
        {
            this.Message = message;
            this.Action = action;
        }
    }
}
