namespace RenveDex.ViewModels
{
	/// <summary>
	/// View model for the screen-share paused window; it holds no state of its own.
	/// </summary>
	public class ScreenSharePausedViewModel : BaseViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ScreenSharePausedViewModel" /> class.
		/// </summary>
		public ScreenSharePausedViewModel()
		{

		}
    }
}
