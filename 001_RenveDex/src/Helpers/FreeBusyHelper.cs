/*
 * Turns an optional free-at or busy-at time into a short localized label relative to the current
 * local time, and logs which time the profile had. A free time takes precedence, and the busy time
 * is used only when no free time is given. A time in the past, or beyond the windows below, yields
 * an empty string.
 */
using System;
using RenveDex.Managers;

namespace RenveDex.Helpers
{
    public static class FreeBusyHelper
    {
        /// <summary>
        /// Get the busy/free trail text for the profile
        /// </summary>
        /// <param name="force"> set true to always get free/busy text even the time is scheduled for today next few days</param>
        public static string GetFreeBusyDescription(string profileId,
            DateTime? freeAtTime, DateTime? busyAtTime, bool force = false)
        {
            string fbmsg = string.Empty;
            if (freeAtTime.HasValue)
            {
                LogManager.Instance.LogInfo(string.Format("Profile({0}) has FreeAt time: {1}", profileId, freeAtTime.Value.ToString()));
                TimeSpan timeSpan = freeAtTime.Value - DateTime.Now;
                double minuteDif = timeSpan.TotalMinutes;
                // Within the next hour the label counts minutes, rounded: a free time 29.6 minutes
                // from now fills the resource format with 30.
                if (minuteDif > 0 && minuteDif <= 60)
                    fbmsg = string.Format(Properties.Resources.FreeBusyHelper_GetFreeBusyDescription_Free_in__0__min, Math.Round(minuteDif, 0));
                // This check runs after the minute label and overwrites it. From 60 to 240 minutes
                // ahead, or for any future time when force is set, the label shows the short clock
                // time. With force, a time 30 minutes ahead gets the at-time form; a time 300
                // minutes ahead without force stays empty.
                if ((force && minuteDif > 0) || (minuteDif > 60 && minuteDif <= 240))
                    fbmsg = string.Format(Properties.Resources.FreeBusyHelper_GetFreeBusyDescription_Free_at__0_, freeAtTime.Value.ToString("t"));
            }
            else if (busyAtTime.HasValue)
            {
                LogManager.Instance.LogInfo(string.Format("Profile({0}) has BusyAt time: {1}", profileId, busyAtTime.Value.ToString()));
                TimeSpan timeSpan = busyAtTime.Value - DateTime.Now;
                double minuteDif = timeSpan.TotalMinutes;
                if (minuteDif > 0 && minuteDif <= 60)
                    fbmsg = string.Format(Properties.Resources.FreeBusyHelper_GetFreeBusyDescription_Busy_in__0__min, Math.Round(minuteDif, 0));
                if ((force && minuteDif > 0) || (minuteDif > 60 && minuteDif <= 240))
                    fbmsg = string.Format(Properties.Resources.FreeBusyHelper_GetFreeBusyDescription_Busy_at__0_, busyAtTime.Value.ToString("t"));
            }
            return fbmsg;
        }
    }
}
