/*
 * Describes the conference invite template resource that is read from and sent to the CCP endpoint
 * at /templates/conference_invite. The attributes on each property set which way it travels.
 * SerializeTo alone marks request-only fields such as OrganizerProfileId and PreferredDialins.
 * DeserializeFrom alone marks response-only fields such as Dialins and InviteText.
 * ConferencePinInfo travels both ways, and the nested pin and dial-in types map their fields in
 * both directions.
 */
using CalnoVel.Managers;
using CalnoVel.Models.Attributes;
using CalnoVel.Models.Serialization;
using System.Collections.Generic;
using Endpoint = RenveDex.Managers.Endpoint;

namespace CalnoVel.Models {
	[ResourceInfo("/templates/conference_invite", ServiceEndpoint = Endpoint.CCP)]
	public class ConferenceInvite : EvmevoModel {
		[SerializeTo("OrganizerProfileId")]
		public string OrganizerProfileId { get; set; }
		[SerializeTo("ConferencePinType")]
		public string ConferencePinType { get; set; }
		[DeserializeFrom("ConferencePinInfo")]
		[SerializeTo("ConferencePinInfo")]
		public ConferenceInvitePinInfo ConferencePinInfo { get; set; }
		/// <summary>
		/// Uses the same element type that Dialins receives, so dial-ins taken from a response can
		/// be sent back as preferred ones.
		/// </summary>
		[SerializeTo("PreferredDialins")]
		public List<ConferenceInviteDialin> PreferredDialins { get; set; }
		[DeserializeFrom("Dialins")]
		public List<ConferenceInviteDialin> Dialins { get; set; }
		[SerializeTo("ShowVTCInfo")]
		public bool ShowVTCInfo { get; set; }
		[DeserializeFrom("InviteText")]
		public string InviteText { get; set; }
		[DeserializeFrom("SchedulingEmailAddresses")]
		public List<string> SchedulingEmailAddresses { get; set; }
	}

	public class ConferenceInvitePinInfo : EvmevoModel
	{
		[DeserializeFrom("ConferenceId")]
		[SerializeTo("ConferenceId")]
		public string ConferenceId { get; set; }
		[SerializeTo("ConferencePin")]
		[DeserializeFrom("ConferencePin")]
		public string ConferencePin { get; set; }


	}

	public class ConferenceInviteDialin : EvmevoModel
	{
		[SerializeTo("Description")]
		[DeserializeFrom("Description")]
		public string Description { get; set; }
		[DeserializeFrom("Number")]
		[SerializeTo("Number")]
		public string Number { get; set; }
		[SerializeTo("ISOCode")]
		[DeserializeFrom("ISOCode")]
		public string ISOCode { get; set; }
		[DeserializeFrom("OneClick")]
		[SerializeTo("OneClick")]
		public bool OneClick { get; set; }

		[DeserializeFrom("TollModel")]
		[SerializeTo("TollModel")]
		public string TollModel { get; set; }


		public const string TollModelLocal = "Local";


		/// <summary>
		/// Selection state with no SerializeTo or DeserializeFrom attribute, so the attribute
		/// mapping neither sends nor fills it.
		/// </summary>
		private bool _isDialInChecked;

		public bool IsDialInChecked
		{
			get { return _isDialInChecked; }
			set
			{
				if(value != _isDialInChecked)
				{
					_isDialInChecked = value;
				}
			}
		}
		public override bool Equals(object obj)
		{
			return Equals(obj as ConferenceInviteDialin);
		}

		/// <summary>
		/// Two dial-ins match when their descriptions are equal ignoring case and their numbers are
		/// equal exactly. ISOCode, TollModel, OneClick and the checked state are not compared. For
		/// example, "Main" with 555 equals "MAIN" with 555 but not "Main" with 556.
		/// </summary>
		public bool Equals(ConferenceInviteDialin other)
		{
			return other != null &&
				string.Equals(Description, other.Description, System.StringComparison.OrdinalIgnoreCase) &&
				string.Equals(Number, other.Number, System.StringComparison.Ordinal);
		}
	}
}
