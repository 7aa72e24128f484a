/*
 * Plain data holder for a room match, with no resource mapping or notifications.
 */
using System;

namespace RenveDex.Models
{
    public class MatchedRoom
    {
        public bool IsChatRoom { get; set; }

        public bool IsFirstItem { get; set; }

        public String Id { get; set; }

        public String Name { get; set; }
    }
}
