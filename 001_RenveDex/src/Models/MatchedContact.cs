/*
 * Plain data holder for a contact match; it has no resource mapping and no change notifications.
 */
using System;

namespace RenveDex.Models
{
    public class MatchedContact
    {
        public Boolean IsContact { get; set; }

        public bool IsFirstItem { get; set; }

        public String Email { get; set; }

        public String Id { get; set; }

        public String FullName { get; set; }
    }
}
