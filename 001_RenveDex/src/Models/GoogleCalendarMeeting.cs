/*
 * A Meeting subtype whose IsEvmevoEnabled check unconditionally returns true.
 */
namespace RenveDex.Models
{
	public class GoogleCalendarMeeting:Meeting
	{
		public bool IsEvmevoEnabled()
		{
			return true;
		}
	}
}
