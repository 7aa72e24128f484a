using CalnoVel.Models.Serialization;
using Newtonsoft.Json;
using RenveDex.Helpers;

namespace CalnoVel.Models
{
	/// <summary>
	/// This computer as a device of the session; it goes out with the session request.
	/// </summary>
	public class WindowsDevice : EvmevoModel
	{
		public WindowsDevice()
		{
			DeviceToken = SystemHelper.Instance.GetDeviceToken();
			Platform = "windows";
		}

		[SerializeTo("Platform"), DeserializeFrom("Platform")]
		public string Platform { get; set; }

		[SerializeTo("DeviceToken"), DeserializeFrom("DeviceToken")]
		public string DeviceToken { get; set; }

		// Alias for the model Id, so a deserialized DeviceId becomes this model's identity.
		[DeserializeFrom("DeviceId")]
		public string DeviceId
		{
			get { return Id; }
			set { Id = value; }
		}

		[JsonIgnore]
		public Profile Profile { get; set; }
	}
}
