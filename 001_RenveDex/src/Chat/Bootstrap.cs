/*
 * Plain data holder with settable lists of recent text conversations, favorite text conversations
 * and chat rooms.
 */
using System.Collections.Generic;
using RenveDex.Helpers;
using RenveDex.Managers;
using RenveDex.Models;

namespace RenveDex.Chat
{
    public class Bootstrap
    {
        public List<TextConversation> Recent { get; set; }
        public List<TextConversation> Favorites { get; set; }
        public List<ChatRoom> Rooms { get; set; }
    }
}
