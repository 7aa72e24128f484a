/*
 * Models a delegator account listed by the CCP endpoint at /delegators. Its snake_case properties
 * are filled from the response keys of the same name. It also derives display text and feature
 * flags from those values.
 */
using CalnoVel.Managers;
using CalnoVel.Models.Attributes;
using CalnoVel.Models.Serialization;
using System.Collections.Generic;
using Endpoint = RenveDex.Managers.Endpoint;

namespace CalnoVel.Models {
	[ResourceInfo("/delegators", ServiceEndpoint = Endpoint.CCP)]
	public class Delegator : EvmevoModel {
		[DeserializeFrom("bridge_passcode")]
		public string bridge_passcode { get; set; }
		[DeserializeFrom("display_name")]
		public string display_name { get; set; }
		[DeserializeFrom("full_name")]
		public string full_name { get; set; }
		[DeserializeFrom("delegate_scheduling_email")]
		public string delegate_scheduling_email { get; set; }
		[DeserializeFrom("email")]
		public string email { get; set; }
		[DeserializeFrom("meeting_join_url")]
		public string meeting_join_url { get; set; }
		[DeserializeFrom("toll_dialin")]
		public string toll_dialin { get; set; }
		[DeserializeFrom("toll_free_dialin")]
		public string toll_free_dialin { get; set; }
		[DeserializeFrom("international_dialin_info_url")]
		public string international_dialin_info_url { get; set; }
		[DeserializeFrom("vanity_url")]
		public string vanity_url { get; set; }
		[DeserializeFrom("vanity_name")]
		public string vanity_name { get; set; }
		/// <summary>
		/// self and features carry no DeserializeFrom attribute, so the attribute mapping does not
		/// fill them. HasWebinarEnabled reads features and returns false while it is null.
		/// </summary>
		public bool self { get; set; }

		public List<string> features { get; set; }

		[DeserializeFrom("id")]
		public string id { get; set; }

		/// <summary>
		/// Joins the full name and the email as "name (email)". string.Format turns a null part
		/// into empty text.
		/// </summary>
		public string display_formatted_string { get { return string.Format( "{0} ({1})", this.full_name, this.email); } }


		public bool HasPremiumPotsEnabled
		{
			// Reports true for every delegator, whatever features holds.
			get { return true; }
		}

		public bool HasWebinarEnabled
		{
			get
			{
				return features != null && features.Contains("webinar_feature");
			}
		}
	}
}
