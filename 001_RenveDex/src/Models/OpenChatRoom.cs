using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    /// <summary>
    /// OpenChatRoom is the object defining the resource for activating the server-side flag for the given chat room
    /// </summary>
    [ResourceInfo("/open_chat_rooms")]
    public class OpenChatRoom : ChatRoom
    {
    }
}
