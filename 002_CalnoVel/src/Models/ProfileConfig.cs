/*
 * Holds the REST address read from the response's top-level RestUrl entry.
 */
using CalnoVel.Models.Attributes;
using CalnoVel.Models.Serialization;

namespace CalnoVel.Models {
	public class ProfileConfig : EvmevoModel {
		[DeserializeFrom("/RestUrl")]
		public string RestUrl { get; set; }
	}
}
