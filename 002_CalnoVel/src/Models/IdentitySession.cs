/*
 * Models the identity session looked up on the ID endpoint by token, with URLParameterBindings
 * pairing the {token} path placeholder with Token. Device, Profile, ServiceConfig, SessionId and
 * SessionToken are read from under the response's Session object. SessionJson and GetSession
 * round-trip the object through Newtonsoft JSON. JsonIgnore keeps Token, SessionToken and
 * SessionJson out of that text.
 */
using CalnoVel.Models.Attributes;
using CalnoVel.Models.Serialization;
using CalnoVel.Managers;
using Newtonsoft.Json;
using Endpoint = RenveDex.Managers.Endpoint;

namespace CalnoVel.Models
{
	[ResourceInfo("/sessions?Token={token}", ServiceEndpoint = Endpoint.ID, URLParameterBindings = new string[] {"token","Token"})]
	public class IdentitySession : EvmevoModel
	{
		[JsonIgnore]
		public string Token { get; set; }


		[DeserializeFrom("/Session/Device")]
		[SerializeTo("Device")]
		public WindowsDevice Device { get; set; }

		[DeserializeFrom("/Session/Profile")]
		public Profile Profile { get; set; }

		[DeserializeFrom("/Session/ServiceConfig")]
		public ServiceConfig ServiceConfig { get; set; }

		[DeserializeFrom("/Session/SessionId")]
		public string SessionId { get{ return Id; } set { Id = value; } }

		public static IdentitySession GetSession(string sessionJson)
		{
			return JsonConvert.DeserializeObject<IdentitySession>(sessionJson);
		}

		[DeserializeFrom("/Session/SessionToken")]
		[JsonIgnore]
		public string SessionToken { get; set; }

		[JsonIgnore]
		public string SessionJson { get { return JsonConvert.SerializeObject(this); } }
	}
}
