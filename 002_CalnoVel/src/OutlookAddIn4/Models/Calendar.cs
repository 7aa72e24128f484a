/*
 * Collects Outlook appointments that fall within the seven days from now, from the default
 * calendar of every store in the current session. Load walks the stores.
 * RetrieveAppointmentsForFolder sets the time window and copies the matching items into a list.
 * GetAppointmentsInRange restricts a recurrence-expanded, start-sorted item collection, and
 * returns null when nothing matches or an error is thrown.
 */
using CalnoVel;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;

namespace OutlookAddIn4.Models
{
    public class Calendar
    {
        public static List<AppointmentItem> Load()
        {
            List<AppointmentItem> eventList = new List<AppointmentItem>();

            foreach (Store store in Globals.ThisAddIn.Application.Session.Stores)
            {
				// If the cast gives null, folder.Items throws inside the try, and that store adds
				// nothing.
				Folder rootFolder = store.GetDefaultFolder(OlDefaultFolders.olFolderCalendar) as Folder;
                eventList.AddRange(RetrieveAppointmentsForFolder(rootFolder));
            }
            return eventList;

        }

        private static List<AppointmentItem> RetrieveAppointmentsForFolder(Folder calFolder)
        {
            DateTime startTime = DateTime.Now;
            DateTime endTime = startTime.AddDays(7);

            Items calTimeList = GetAppointmentsInRange(calFolder, startTime, endTime);
            List<AppointmentItem> eventList = new List<AppointmentItem>();

            if (calTimeList != null)
            {
                foreach (AppointmentItem appointmentItem in calTimeList)
                {
                    eventList.Add(appointmentItem);
                }
            }
            return eventList;
        }

        private static Items GetAppointmentsInRange(Folder folder, DateTime startTime, DateTime endTime)
        {
            // Times use the current culture's "g" short pattern. An item matches only if it starts
            // at or after now and ends by now plus seven days, so an appointment already under way
            // is left out.
            string filter = "[Start] >= '" + startTime.ToString("g") + "' AND [End] <= '" + endTime.ToString("g") + "'";

            try
            {
                Items calItems = folder.Items;
                // IncludeRecurrences is set and the items are sorted by Start before Restrict, so
                // that each occurrence of a recurring series inside the window is returned.
                calItems.IncludeRecurrences = true;
                calItems.Sort("[Start]");
                Items restrictItems = calItems.Restrict(filter);
                if (restrictItems.Count > 0)
                {
                    return restrictItems;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        private static int CompareAppointments(AppointmentItem x, AppointmentItem y)
        {
            return x.Start.CompareTo(y.Start);
        }

    }
}
