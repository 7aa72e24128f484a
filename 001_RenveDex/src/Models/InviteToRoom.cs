/*
 * Obsolete request that invites profiles into a chat room. The room Id is bound into the path, and
 * the whole reply is read back as the ChatRoom.
 */
using System;
using System.Collections.Generic;

using RenveDex.Models.Serialization;
using RenveDex.Models.Attributes;

namespace RenveDex.Models
{
    [Obsolete("Use Membership instead")]
    [ResourceInfo("/chat_rooms/{room_id}/invite", 
        RemoteType = "chat_room",
            URLParameterBindings = new String[] {"room_id", "ChatRoom.Id"})]
	public class InviteToRoom: EvmevoModel
	{
        // A string view over IntProfileIds. Getting converts each int to text and setting parses
        // each string, so "42" becomes 42 and a non-numeric entry throws FormatException.
        public List<String> ProfileIds
        {
            get
            {
                return IntProfileIds.ConvertAll<String>(x => x.ToString());
            }

            set
            {
                IntProfileIds = value.ConvertAll<Int32>(x => Int32.Parse(x));
            }
        }

        [SerializeTo("profile_ids")]
        public List<Int32> IntProfileIds { get; set; }

        [DeserializeFrom("/")]
        public ChatRoom ChatRoom { get; set; }
    }
}
