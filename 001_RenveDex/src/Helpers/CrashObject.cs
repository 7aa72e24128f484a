/*
 * Holds the crash data that HockeyAppHelper writes to JSON and reads back. The DataMember names
 * set the lowercase JSON keys.
 */
using System.Runtime.Serialization;

namespace RenveDex.Helpers
{
	[DataContractAttribute]
	public class CrashObject
	{
		[DataMember(Name = "log")]
		public string Log { get; set; }
		[DataMember(Name = "description")]
		public string Description { get; set; }
		[DataMember(Name = "userID")]
		public string UserID { get; set; }
		[DataMember(Name = "contact")]
		public string Contact { get; set; }
	}
}
