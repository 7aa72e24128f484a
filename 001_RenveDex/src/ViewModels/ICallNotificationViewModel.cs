using RenveDex.Models;

namespace RenveDex.ViewModels
{
    /// <summary>
    /// DataContext of a call popup; the window manager finds a popup by the meeting it shows.
    /// </summary>
    public interface ICallNotificationViewModel
    {
        Meeting Meeting { get; }
    }
}
