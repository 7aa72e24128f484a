/*
 * Chat room autocomplete result from "/chat_rooms?autocomplete=true" with no ServiceEndpoint set;
 * only the name is deserialized, beside two UI flags.
 */
using RenveDex.Managers;
using RenveDex.Models.Attributes;
using RenveDex.Models.Serialization;

namespace RenveDex.Models
{
    [ResourceInfo("/chat_rooms?autocomplete=true")]
    public class ChatSearchAutoCompleteRoom : EvmevoModel
    {
        /// <summary>
        /// Starts as true, so a new room counts as visible before any filtering.
        /// </summary>
        private bool _isVisible = true;
        private bool _isFirstItem;

        [DeserializeFrom("name")]
        public string Name { get; set; }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if(_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged(() => IsVisible);
                }
            }
        }

        public bool IsFirstItem
        {
            get
            {
                return _isFirstItem;
            }
            set
            {
                // Raises a notification on every set, including one that keeps the same value.
                _isFirstItem = value;
                RaisePropertyChanged(() => IsFirstItem);
            }
        }
    }
}
