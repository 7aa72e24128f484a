/*
 * Fetches chat room messages that come before a given one. ParentId names the room, and this
 * object's Id is used as the before point.
 */
using System.Windows;

using RenveDex.Managers;
using RenveDex.ViewModels;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    [ResourceInfo("/chat_rooms/{parent_id}/chat_room_messages?before={message_id}", RemoteType = "chat_room_message", URLParameterBindings = new string[] { "parent_id", "ParentId", "message_id", "Id" })]
    public class MessageSearchRoomBefore : ChatRoomMessage
    {
    }
}
