using CalnoVel.Models.Serialization;
using Newtonsoft.Json;

namespace CalnoVel.Models
{
	/// <summary>
	/// The parts of the session's service config that the add-in reads: where the conference and
	/// profile services are.
	/// </summary>
	public class ServiceConfig : EvmevoModel
	{
		[JsonProperty("Conference")]
		[DeserializeFrom("/Conference")]
		public ConferenceConfig ConferenceConfig { get; set; }

		[JsonProperty("Profile")]
		[DeserializeFrom("/Profile")]
		public ProfileConfig ProfileConfig { get; set; }
	}
}
