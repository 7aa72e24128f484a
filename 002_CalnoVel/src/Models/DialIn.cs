/*
 * Models one entry of the international_dialin_info resource, read only from responses. Equality
 * uses DisplayString ignoring case and Number exactly, so entries that differ only in Iso,
 * OneClick, TollModel or checked state count as equal.
 */
using CalnoVel.Models.Attributes;
using CalnoVel.Models.Serialization;

namespace CalnoVel.Models {
	[ResourceInfo("international_dialin_info")]
	public class DialIn : EvmevoModel {

		[DeserializeFrom("display_string")]
		public string DisplayString { get; set; }
		[DeserializeFrom("number")]
		public string Number { get; set; }
		[DeserializeFrom("iso")]
		public string Iso { get; set; }

		[DeserializeFrom("OneClick")]
		public bool OneClick { get; set; }

		[DeserializeFrom("TollModel")]
		public string TollModel { get; set; }

		/// <summary>
		/// Local selection flag with no mapping attribute.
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
			return Equals(obj as DialIn);
		}

		public bool Equals(DialIn other)
		{
			return other != null &&
				string.Equals(DisplayString, other.DisplayString, System.StringComparison.OrdinalIgnoreCase) &&
				string.Equals(Number, other.Number, System.StringComparison.Ordinal);
		}
	}
}
