/*
 * Wraps a DialIn for a checkbox list, holding a checked flag and using the dial-in's display
 * string as the country label. Ordering, equality and hashing all look only at DisplayString, so
 * wrappers of different DialIn objects with the same display text count as equal.
 */
using CalnoVel.Models;

namespace CalnoVel.ViewModels
{
	public class DialInViewModel : System.IComparable<DialInViewModel>,System.IEquatable<DialInViewModel>
	{
		public const string UsDialinDisplay = "United States";
		public const string UsTollFreeDisplay = "United States Toll-Free";

		public DialInViewModel(DialIn dialin)
		{
			DialIn = dialin;
		}

		public bool IsDialInChecked { get; set; }
		public string DisplayCountryName { get { return DialIn.DisplayString; } }
		public DialIn DialIn { get; set; }

		public int  CompareTo(DialInViewModel other)
		{
			// A missing DialIn on either side makes this instance sort first.
			if (DialIn == null || other == null || other.DialIn == null)
			{
				return -1;
			}
			// Ordinal comparison, so ordering follows character codes rather than culture rules.
			return string.CompareOrdinal(DialIn.DisplayString, other.DialIn.DisplayString);
		}

		public bool Equals(DialInViewModel other)
		{
			if (DialIn == null || other == null || other.DialIn == null)
			{
				return false;
			}
			return DialIn.DisplayString == other.DialIn.DisplayString;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as DialInViewModel);
		}

		public override int GetHashCode()
		{
			// equality only checks the DisplayString,
			// so only it is used to generate a hashcode
			if (DialIn == null)
			{
				return 0;
			}
			return DialIn.DisplayString.GetHashCode();
		}
	}
}
