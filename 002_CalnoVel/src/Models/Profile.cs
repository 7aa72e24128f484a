/*
 * Models a user profile returned by the CCP endpoint as remote type "profile", mapped from
 * snake_case keys. The profile is also written by Newtonsoft JSON, where most derived and
 * service-only members carry JsonIgnore. Computed members derive display text, the email domain,
 * whether the profile counts as created, and whether it is the current user.
 */
using CalnoVel.Managers;
using CalnoVel.Models.Attributes;
using CalnoVel.Models.Serialization;
using Newtonsoft.Json;
using System.Collections.Generic;
using Endpoint = RenveDex.Managers.Endpoint;

namespace CalnoVel.Models
{
	[ResourceInfo("/", ServiceEndpoint = Endpoint.CCP, RemoteType = "profile")]
	public class Profile : EvmevoModel {

		[StringDeserializeFrom("id")]
		public string Id { get; set; }

		[JsonIgnore]
		private string _emailDomain;

		[SerializeTo("email")]
		[JsonProperty(PropertyName = "email")]
		[DeserializeFrom("email")]
		public string Email { get; set; }

		[DeserializeFrom("display_name")]
		public string DisplayName { get; set; }

		[DeserializeFrom("full_name")]
		public string FullName { get; set; }

		/// <summary>
		/// The name the delegator picker shows.
		/// </summary>
		[JsonIgnore]
		public string Name { get { return FullName; } }

		[DeserializeFrom("presence_channel")]
		public string PresenceChannel { get; set; }

		[DeserializeFrom("profile_channel")]
		public string ProfileChannel { get; set; }

		[JsonIgnore]
		public VanityName VanityName { get; set; }

		/// <summary>
		/// HasWebinarEnabled does not read this lowercase list. Features, which is filled from the
		/// "features" key, is a separate property.
		/// </summary>
		[JsonIgnore]
		public List<string> features { get; set; }
		[JsonIgnore]
		public bool HasWebinarEnabled
		{
			get
			{
				return Features != null && Features.Contains("webinar_feature");
			}
		}

		[JsonIgnore]
		public string display_formatted_string { get { return string.Format( "{0} ({1})", this.FullName, this.Email); } }

		public string EmailDomain {
			get {
				_emailDomain = _emailDomain ?? this.Email.Substring(this.Email.LastIndexOf('@') + 1);
				return _emailDomain;
			}
		}

		[DeserializeFrom("first_name")]
		public string FirstName { get; set; }

		[DeserializeFrom("last_name")]
		public string LastName { get; set; }

		/// <summary>
		/// Starts as true until the mapped "registered?" value is assigned.
		/// </summary>
		private bool _isRegistered = true;
		[DeserializeFrom("registered?")]
		[JsonIgnore]
		public bool IsRegistered {
			get {
				return _isRegistered;
			}
			set {
				_isRegistered = value;
			}
		}
		
		[JsonIgnore]
		[DeserializeFrom("features")]
		public List<string> Features { get; set; }

		/// <summary>
		/// Self has neither a mapping attribute nor JsonIgnore, so only Newtonsoft JSON carries it.
		/// </summary>
		public bool Self { get; set; }

		[JsonIgnore]
		public ScheduleMeetingInfo ScheduleMeetingInfo { get; set; }
		
		[JsonIgnore]
		public bool IsCreated {
			get {
				// True when the profile is registered or either name part is non-empty. Only an
				// explicit false with both names empty gives false.
				return IsRegistered || !string.IsNullOrEmpty(FirstName) || !string.IsNullOrEmpty(LastName);
			}
		}

		[JsonIgnore]
		public bool HasPremiumPotsEnabled
		{
			get { return true; }
		}
		
		[JsonIgnore]
		public bool IsCurrentUser
		{
			// Compares with the user from UserManager through the Equals this class inherits.
			get { return this.Equals(UserManager.Instance.GetUser()); }
		}
		
		public override string ToString()
		{
			return this.FullName;
		}

		[JsonIgnore]
		public bool IsRealProfile
		{
			get
			{
				return !string.IsNullOrEmpty(Email);
			}
		}
	}
}
