/*
 * Fetches text conversation messages that come before a given one. ParentId names the
 * conversation, and this object's Id is used as the before point.
 */
using System.Windows;

using RenveDex.Managers;
using RenveDex.ViewModels;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    [ResourceInfo("/text_conversations/{parent_id}/text_messages?before={message_id}", RemoteType = "text_message", URLParameterBindings = new string[] { "parent_id", "ParentId", "message_id", "Id" })]
    public class MessageSearchConversationBefore : TextMessage
    {
    }
}
