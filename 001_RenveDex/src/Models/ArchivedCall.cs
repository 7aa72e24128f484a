using System;
using System.Globalization;

namespace RenveDex.Managers
{
    /// <summary>
    /// What was last seen of an invited call, stored in the settings as "CallId,RunningLateCount".
    /// </summary>
    public class ArchivedCall
    {
        public ArchivedCall()
        {
        }

        public ArchivedCall(string data)
        {
            var parts = data.Split(',');
            CallId = parts[0];
            int count;
            RunningLateCount = parts.Length > 1 && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out count) ? count : 0;
        }

        public string CallId { get; set; }

        public int RunningLateCount { get; set; }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0},{1}", CallId, RunningLateCount);
        }
    }
}
