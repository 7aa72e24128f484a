using RenveDex.Managers;
using RenveDex.ViewModels;
using RenveDex.Models.Attributes;
using RenveDex.Models.Repositories;
using RenveDex.Models.Serialization;
using RenveDex.Views;
using System.Windows;

namespace RenveDex.Models
{
    /// <summary>
    /// ConferenceBridgeMeeting has some unique properties versus a primary meeting
    /// </summary>
    public class ConferenceBridgeMeeting : Meeting
    {
        /// <summary>
        /// Returns true on every call, whatever the meeting.
        /// </summary>
        public bool IsEvmevoEnabled()
        {
            return true;
        }
    }
}
