/*
 * Tells the server that a chat room tab was closed. It creates this object through the shared
 * repository at a URL built from the room, logs the outcome and then calls an optional success
 * callback.
 */
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using System;

namespace RenveDex.Models
{
    /// <summary>
    /// The room_id segment is filled from ChatRoom.Id, so ChatRoom must be set before Do is called.
    /// </summary>
    [ResourceInfo("/chat_rooms/{room_id}/close_tab", URLParameterBindings = new string[] { "room_id", "ChatRoom.Id" }, RemoteType = "chat_room")]
    public class ChatRoomCloseTabAction : EvmevoModel
    {
        public ChatRoomCloseTabAction() { }
        public ChatRoomCloseTabAction(ChatRoom room)
        {
            this.ChatRoom = room;
        }

        /// <summary>
        /// Sends the close tab request; the ok action is invoked when the request succeeds.
        /// </summary>
        /// <param name="ok"></param>
        public void Do(Action ok = null) {
            EvmevoRepository<ChatRoomCloseTabAction>.Instance.Create(this, x =>
            {
                LogManager.Instance.LogInfo("Sent Close Tab info for chat room ", this.Id);
                // ok is optional. On failure only the error is logged, and ok is not called.
                if (ok != null) ok();
            }, err => LogManager.Instance.LogError("Error sending Close Tab info..." + err.Message));
        }

        public ChatRoom ChatRoom { get; set; }
    }
}
