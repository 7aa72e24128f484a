using System.Collections.Generic;

namespace CalnoVel.Models
{
	/// <summary>
	/// Plain holder with no mapping attributes and not a EvmevoModel, so it is never loaded from
	/// the service.
	/// </summary>
	public class MeetingInfo
	{
		public bool IsProvidedDialinChecked { get; set; }
		public bool UsingOneTimePIN { get; set; }
		public string MeetingJoinUrl { get; set; }
		public bool IsWebinar { get; set; }
		public bool IsFromApp { get; set; }
		public string DelegateSchedulingEmail { get; set; }
		public List<string> SchedulingEmailAddresses { get; set; }
		public string InternationalDialinInfoUrl { get; set; }
		public bool IsMeetingInfoAdded { get; set; }
		public string Message { get; set; }
		public string InviteText { get; set; }
	}
}
