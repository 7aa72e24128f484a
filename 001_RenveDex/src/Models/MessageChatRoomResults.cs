/*
 * Loads chat room messages around a target message. parent_id comes from ParentId and jump comes
 * from TargetId, and each result also reads a system_message flag.
 */
using System.Windows;

using Microsoft.VisualBasic;

using RenveDex.Managers;
using RenveDex.ViewModels;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    [ResourceInfo("/chat_rooms/{parent_id}/chat_room_messages?jump={target_id}", URLParameterBindings = new string[] { "parent_id", "ParentId", "target_id", "TargetId" })]
    public class MessageChatRoomResults : ChatRoomMessage
    {
        [DeserializeFrom("system_message")]
        public bool SystemMessage { get; set; }
    }
}
