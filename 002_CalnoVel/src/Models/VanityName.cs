using CalnoVel.Models.Attributes;
using CalnoVel.Models.Serialization;
using Endpoint = RenveDex.Managers.Endpoint;

namespace CalnoVel.Models
{
	/// <summary>
	/// A profile's personalized meeting name and the passcode that goes with it.
	/// </summary>
	[ResourceInfo("/vanity_names", ServiceEndpoint = Endpoint.CCP, RemoteType = "vanity_name")]
	public class VanityName : EvmevoModel
	{
		[DeserializeFrom("name")]
		public string Name { get; set; }

		[DeserializeFrom("profile_id")]
		public string ProfileId { get; set; }

		[DeserializeFrom("passcode")]
		public string Passcode { get; set; }
	}
}
