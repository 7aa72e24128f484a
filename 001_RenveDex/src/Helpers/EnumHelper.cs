/*
 * Maps a profile availability value to localized display text for the UI, collapsing several
 * states onto one label.
 */
using System;
using RenveDex.Models;
using RenveDex.Managers;

namespace RenveDex.Helpers
{
   public class EnumHelper
    {
        public static string AvailabilityToDisplaySting(Profile.AvailabilityEnum availability)
        {
            // The empty default is what an availability value without a case below returns; no
            // exception is raised.
            var ret = String.Empty;
            // Offline, None and Unknown all resolve to the offline text, MayBeAway to the idle
            // text, and Phone to the mobile text.
            switch (availability)
            {
                case Profile.AvailabilityEnum.Available:
                    ret = Properties.Resources.EnumHelper_AvailabilityToDisplaySting_Available;
                    break;
                case Profile.AvailabilityEnum.Busy:
                    ret = Properties.Resources.EnumHelper_AvailabilityToDisplaySting_Busy;
                    break;
                case Profile.AvailabilityEnum.MayBeAway:
                    ret = Properties.Resources.EnumHelper_AvailabilityToDisplaySting_Idle;
                    break;
                case Profile.AvailabilityEnum.Offline:
                case Profile.AvailabilityEnum.None:
                    ret = Properties.Resources.EnumHelper_AvailabilityToDisplaySting_Offline;
                    break;
                case Profile.AvailabilityEnum.Phone:
                    ret = Properties.Resources.EnumHelper_AvailabilityToDisplaySting_Mobile;
                    break;
                case Profile.AvailabilityEnum.Unknown:
                    ret = Properties.Resources.EnumHelper_AvailabilityToDisplaySting_Offline;
                    break;
                case Profile.AvailabilityEnum.Private:
                    ret = Properties.Resources.EnumHelper_AvailabilityToDisplaySting_Private;
                    break;
            }
            return ret;
        }
    }
}
