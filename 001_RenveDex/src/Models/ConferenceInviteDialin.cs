/*
 * Dial-in entry of a conference invite whose five data fields map to identical keys in both
 * directions, plus an unmapped checked flag for the UI. Equality compares only the description,
 * ignoring case, and the number exactly.
 */
using System;
using RenveDex.Models.Serialization;
using RenveDex.Models.Repositories;
using RenveDex.Managers;

namespace RenveDex.Models
{
    public class ConferenceInviteDialin : EvmevoModel
    {
        public const string TollModelLocal = "Local";

        private bool _isDialInChecked;

        [SerializeTo("Description"), DeserializeFrom("Description")]
        public string Description { get; set; }

        [SerializeTo("Number"), DeserializeFrom("Number")]
        public string Number { get; set; }

        [SerializeTo("ISOCode"), DeserializeFrom("ISOCode")]
        public string ISOCode { get; set; }

        [SerializeTo("OneClick"), DeserializeFrom("OneClick")]
        public bool OneClick { get; set; }

        [SerializeTo("TollModel"), DeserializeFrom("TollModel")]
        public string TollModel { get; set; }

        public override bool Equals(object obj)
        {
            // Any object that is not a dialin becomes null through the as cast, so the typed
            // overload returns false.
            return Equals(obj as ConferenceInviteDialin);
        }

        /// <summary>
        /// Indicate that user already selected this dialin.
        /// </summary>
        public bool IsDialInChecked
        {
            get
            {
                return _isDialInChecked;
            }
            set
            {
                // Only an actual change raises the notification.
                if (value != _isDialInChecked)
                {
                    _isDialInChecked = value;
                    RaisePropertyChanged(() => IsDialInChecked);
                }
            }
        }

        /// <summary>
        /// Whether equals to another dialin.
        /// </summary>
        public bool Equals(ConferenceInviteDialin other)
        {
            // ISO code, one-click and toll model are ignored. Example: "Local" and "local" with
            // number "555" on both are equal. Numbers "555" and "555 " are not.
            return other != null
                   && String.Equals(Description, other.Description, StringComparison.OrdinalIgnoreCase)
                   && String.Equals(Number, other.Number, StringComparison.Ordinal);
        }
    }
}
