/*
 * Holds one dial-in number read from the server, plus a local checked flag that raises change
 * notification only when its value actually changes.
 */
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;
using System;

namespace RenveDex.Models
{
    [ResourceInfo("international_dialin_info")]
    public class DialIn : EvmevoModel
    {
        [DeserializeFrom("display_string")]
        public String DisplayString { get; set; }

        [DeserializeFrom("number")]
        public String Number { get; set; }

        [DeserializeFrom("iso")]
        public string Iso { get; set; }

        [DeserializeFrom("OneClick")]
        public bool OneClick { get; set; }

        [DeserializeFrom("TollModel")]
        public string TollModel { get; set; }

        private bool _isDialInChecked;

        public bool IsDialInChecked
        {
            get { return _isDialInChecked; }
            set { if (value != _isDialInChecked) { _isDialInChecked = value; RaisePropertyChanged(() => IsDialInChecked); } }
        }

        /// <summary>
        /// A null or non-DialIn argument becomes null and compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as DialIn);
        }

        /// <summary>
        /// Matches DisplayString ignoring case and Number exactly, so "US Toll" with number N
        /// equals "us toll" with N. Every other field, IsDialInChecked included, is ignored.
        /// </summary>
        public bool Equals(DialIn other)
        {
            return other != null &&
                   string.Equals(DisplayString, other.DisplayString, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(Number, other.Number);
        }
    }
}
