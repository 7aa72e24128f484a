/*
 * Keeps a process-wide map from call id to ArchivedCall. The map is loaded from the
 * AcknowledgedMeetings setting when the singleton is first built and is written back only by Save.
 * The setting holds entries separated by ';', and each entry is passed to ArchivedCall's string
 * constructor. Add, Get and Remove change only the in-memory map, so nothing persists until Save
 * runs. After ResetMock, the next Instance access rebuilds the map from the saved setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenveDex.Managers
{
    public class ArchivedCallManager : IArchivedCallManager
    {

        public static IArchivedCallManager Instance
        {
            get
            {

                // Double-checked lock: the outer test skips locking once the instance exists, and
                // the inner test stops two threads that both saw null from each constructing and
                // loading settings.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ArchivedCallManager();
                        }
                    }
                }
                return _instance;
            }
        }

        public static void SetMock(IArchivedCallManager manager)
        {
            _instance = manager;
        }

        public static void ResetMock()
        {
            _instance = null;
        }

    
        public Dictionary<string,ArchivedCall> ArchivedCalls { get { return archivedCalls; } }
        private Dictionary<string,ArchivedCall> archivedCalls = new Dictionary<string, ArchivedCall>();


        private ArchivedCallManager()
        {
            if (!string.IsNullOrEmpty(ConfigManager.AppSettings.AcknowledgedMeetings))
            {
                var meetings = ConfigManager.AppSettings.AcknowledgedMeetings.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if(meetings.Count() > 0)
                {

                    foreach (var am in meetings)
                    {
                        var archived = new ArchivedCall(am);
                        // Entries are keyed by the parsed CallId, so a repeated id in the setting
                        // makes Dictionary.Add throw, and that exception surfaces from the first
                        // Instance access.
                        archivedCalls.Add(archived.CallId,archived);
                    }

                }
              
            }
        }

        public void Add(string callId, ArchivedCall am)
        {
            archivedCalls.Add(callId, am);
        }

        public ArchivedCall Get(string callId)
        {
            // An unknown id returns null instead of throwing.
            if (!archivedCalls.ContainsKey(callId))
            {
                return null;
            }
            return archivedCalls.First(m => m.Key == callId).Value;
        }

        public void Remove(string callId)
        {
            archivedCalls.Remove(callId);
        }

        public void Save()
        {
            string attData = String.Empty;
            foreach (var meeting in archivedCalls.Values)
            {
                // Two calls give "a;b;", and on load RemoveEmptyEntries drops the trailing empty
                // piece.
                attData = attData + meeting.ToString() + ";";
            }
            ConfigManager.AppSettings.AcknowledgedMeetings = attData;
            ConfigManager.Save();
        }

        public void Reset()
        {
            // Only the stored setting is cleared; entries already in ArchivedCalls remain, and a
            // later Save writes them back.
            ConfigManager.AppSettings.AcknowledgedMeetings = String.Empty;
            ConfigManager.Save();
        }



        private static object _lock = new object();
        private static IArchivedCallManager _instance;
    }
}
