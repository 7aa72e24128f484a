/*
 * Marks a chat room as read by posting this action to "/chat_rooms/{room_id}/read", with room_id
 * bound to ChatRoom.Id. ChatRoom must therefore be set, either through the constructor or the
 * property, before Do is called. On success Do logs and calls ok. On failure it logs and shows the
 * general error dialog, and ok is not called.
 */
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Managers;
using System;

namespace RenveDex.Models
{
    [ResourceInfo("/chat_rooms/{room_id}/read", RemoteType = "chat_room", URLParameterBindings = new string[] { "room_id", "ChatRoom.Id" })]
    public class ChatRoomReadAction : EvmevoModel
    {
        public ChatRoomReadAction()
        {

        }
        public ChatRoomReadAction(ChatRoom room)
        {
            this.ChatRoom = room;
        }

        public void Do(Action ok = null)
        {
            EvmevoRepository<ChatRoomReadAction>.Instance.Create(this,
            (ChatRoomReadAction result) =>
            {
                // this.Id is the action's own Id, not the room's.
                LogManager.Instance.LogInfo("Mark chat room ", this.Id, " read successfully");
                if (ok != null)
                {
                    ok();
                }
            },
            (IEvmevoRepositoryError error) =>
            {
                LogManager.Instance.LogError("Error marking chat room read..." + error.Message);
                error.ShowGeneralError();
            }, true);
        }

        public ChatRoom ChatRoom { get; set; }
    }
}
